/*
 * Backs the DriveSystem operations with a Dropbox account, using the blocking Begin/End call pairs
 * of the Dropbox client. Listing paths may carry the DriveName prefix (dropbox:<email>), which is
 * stripped to get the API path, while the FullName values returned are bare Dropbox paths that
 * GetFile downloads directly. StartOAuth2 opens the authorize page, EndOAuth2 exchanges the
 * resulting code for an access token, and Initialize takes that token and reads the account email
 * to set DriveName.
 */
using System;
using System.Net.Http;
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Stone;
using Dropbox.Api.Users;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Sentry;
using Action = System.Action;
using FileAttributes = System.IO.FileAttributes;

namespace Jalveren {
  public class DropboxSystem : DriveSystem {
    private static string AppKey { get; set; } = "YOUR_DROPBOX_APP_KEY";
    private static string AppSecret { get; set; } = "YOUR_DROPBOX_APP_SECRET";

    public static string ExternalLink { get; set; } = "https://www.dropbox.com/home";
    private DropboxClient Client { get; set; }

    private DropboxSystem() {
    }

    public new static DropboxSystem Initialize(string accessToken = null) {
      var driveSystem = new DropboxSystem {
        Client = new DropboxClient(accessToken)
      };

      // Blocks on the account call, so a rejected token throws out of Initialize instead of
      // returning an unnamed instance.
      var task = driveSystem.Client.Users.BeginGetCurrentAccount(null, null);
      var fullAccount = driveSystem.Client.Users.EndGetCurrentAccount(task);
      driveSystem.DriveName = $"dropbox:{fullAccount.Email}";

      return driveSystem;
    }

    /// <summary>
    /// The entries of a listing and of the pages after it: list_folder/continue while it has more.
    /// </summary>
    private System.Collections.Generic.List<Metadata> AllEntries(ListFolderResult data) {
      // The first page's entries are copied, then each continue call replaces data so that its
      // cursor and HasMore drive the next round.
      var entries = new System.Collections.Generic.List<Metadata>(data.Entries);
      while (data.HasMore) {
        data = Client.Files.EndListFolderContinue(Client.Files.BeginListFolderContinue(data.Cursor, null, null));
        entries.AddRange(data.Entries);
      }
      return entries;
    }

    public override System.Collections.Generic.List<ScannedDirectoryUnit> GetDirectories(string path, bool isRootDirectory = false) {
      var response = new System.Collections.Generic.List<ScannedDirectoryUnit>();

      var task = Client.Files.BeginListFolder(path == DriveName ? "" : path.Replace(DriveName, ""), false,
        false,
        false, false, true, null, null, null, true, null, null);
      var data = Client.Files.EndListFolder(task);

      foreach (var entry in AllEntries(data)) {
        // A failing entry is reported and skipped, so the rest of the listing still comes back.
        try {
          if (!entry.IsFolder)
            continue;

          // LastWriteTime is set to the scan time rather than read from the entry, and the link is
          // the web home URL plus the display path.
          response.Add(new ScannedDirectoryUnit {
            DirectoryInfo = new DirectoryInfoData {
              Name = entry.Name, FullName = entry.PathDisplay, Attributes = FileAttributes.Normal,
              LastWriteTime = DateTime.Now, ExternalId = entry.AsFolder.Id,
              Link = "https://www.dropbox.com/home" + entry.PathDisplay
            }
          });
        }
        catch (Exception ex) {
          SentrySdk.CaptureException(ex);
          Console.WriteLine(ex);
        }
      }

      return response;
    }

    public override System.Collections.Generic.List<ScannedFileUnit> GetFiles(string path) {
      var response = new System.Collections.Generic.List<ScannedFileUnit>();

      // As in GetDirectories, the drive name is stripped before the call.
      var task = Client.Files.BeginListFolder(path == DriveName ? "" : path.Replace(DriveName, ""), false,
        false,
        false, false, true, null, null, null, true, null, null);
      var data = Client.Files.EndListFolder(task);

      foreach (var entry in AllEntries(data)) {
        try {
          if (!entry.IsFile)
            continue;

          // The extension is the text after the last dot: a.tar.gz gives .gz, .bashrc gives
          // .bashrc, README gives the empty string.
          var extensions = entry.Name.Split('.');
          var extension = extensions.Length >= 2 ? $".{extensions[^1]}" : "";

          // Checksum is the entry's Dropbox content hash; the link points at the listed folder
          // with the file name as its preview parameter.
          response.Add(new ScannedFileUnit {
            File = new FileInfoData {
              Name = entry.Name, FullName = entry.PathDisplay, Extension = extension, Length = (long) entry.AsFile.Size,
              Attributes = FileAttributes.Normal, LastWriteTime = entry.AsFile.ServerModified,
              ExternalId = entry.AsFile.Id, Checksum = entry.AsFile.ContentHash,
              Link = $"https://www.dropbox.com/home{(path == DriveName ? "" : path.Replace(DriveName, ""))}?preview={entry.Name}"
            }
          });
        }
        catch (Exception ex) {
          SentrySdk.CaptureException(ex);
          Console.WriteLine(ex);
        }
      }

      return response;
    }

    public override void Remove(string path) {
      // Fire-and-forget: the path goes to the API unchanged, with no DriveName stripping, and
      // failures are only logged.
      System.Threading.Tasks.Task.Run(() => {
        try {
          var task = Client.Files.BeginDeleteV2(path);
          Client.Files.EndDeleteV2(task);
        }
        catch (Exception ex) {
          SentrySdk.CaptureException(ex);
          Console.WriteLine(ex);
        }
      });
    }

    public override bool CreateFolder(string path) {
      try {
        // A leading slash is added, so callers pass a path relative to the Dropbox root; any
        // exception gives false.
        var task = Client.Files.BeginCreateFolderV2($"/{path}");
        var response = Client.Files.EndCreateFolderV2(task);

        return response.Metadata.Id != null;
      }
      catch (Exception ex) {
        Console.WriteLine(ex);
        return false;
      }
    }

    public override byte[] GetFile(ScannedFileUnit file) {
      // Downloads by FullName, the display path set in GetFiles, and blocks while the whole body
      // is read into memory; errors here reach the caller.
      var task = Client.Files.BeginDownload(file.File.FullName);
      using var response = Client.Files.EndDownload(task);

      return response.GetContentAsByteArrayAsync().Result;
    }

    public override bool CreateFile(string path, byte[] data) {
      try {
        // Uploads the whole array in one request under /path; true means the returned metadata has
        // an id, and any exception gives false.
        var task = Client.Files.BeginUpload($"/{path}", null, false, null, false, null, false,
          new System.IO.MemoryStream(data));
        var response = Client.Files.EndUpload(task);

        return response.Id != null;
      }
      catch (Exception ex) {
        Console.WriteLine(ex);
        return false;
      }
    }

    public static void StartOAuth2() {
      // Opens the authorize page in the external browser through Electron and returns without
      // waiting for the user.
      var authorizeUri = DropboxOAuth2Helper.GetAuthorizeUri(AppKey, true);
      Electron.Shell.OpenExternalAsync(authorizeUri.ToString());
    }

    public static string EndOAuth2(string code) {
      // Blocks on the code exchange; the returned access token is what Initialize takes.
      var response = DropboxOAuth2Helper.ProcessCodeFlowAsync(code, AppKey, AppSecret).Result;
      return response.AccessToken;
    }
  }
}
