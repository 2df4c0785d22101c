/*
 * Presents the attachments of a Gmail account as a flat, read-only drive. GetData builds one list
 * on first use: it pages through messages matching has:attachment and reads their parts in
 * parallel. It reuses bodies saved in a local data file when a record matches, downloads the rest,
 * numbers duplicate names, saves the list and caches it on the instance. GetFiles, GetFile,
 * Remove, ShowInFolder and GetAttachmentsByMessageId all read that cache, and identify a file by
 * message id and attachment id joined with '|'. Initialize authorizes with OAuth, keeps the token
 * under a per-user application data folder, and sets DriveName to gmail:<address>.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Sentry;
using Standart.Hash.xxHash;
using Action = System.Action;

namespace Jalveren {
  /// <summary>
  /// One attachment as cached and saved: Data is the body as Gmail returns it (base64url text),
  /// Checksum the xxHash64 of that text's ASCII bytes, and Date the message's internal date in
  /// milliseconds since 1970.
  /// </summary>
  public class GmailAttachment {
    public string Drive { get; set; }
    public string MessageId { get; set; }
    public string AttachmentId { get; set; }
    public string Name { get; set; }
    public string Data { get; set; }
    public long Size { get; set; }
    public string MimeType { get; set; }
    public long Date { get; set; }
    public string Checksum { get; set; }

    public GmailAttachment() {
    }

    /// <summary>
    /// Copies every field; GetData sets Data and Checksum anew when it refetches Data.
    /// </summary>
    public GmailAttachment(GmailAttachment item) {
      Drive = item.Drive;
      MessageId = item.MessageId;
      AttachmentId = item.AttachmentId;
      Name = item.Name;
      Data = item.Data;
      Size = item.Size;
      MimeType = item.MimeType;
      Date = item.Date;
      Checksum = item.Checksum;
    }
  }

  public class GmailSystem : DriveSystem {
    public string Folder { get; set; }

    private GmailService GmailService { get; set; }

    private StringFileRepository<System.Collections.Generic.List<GmailAttachment>> DataRepository { get; set; }
    /// <summary>
    /// Cached result of GetData; null means the list is not built yet or the last build failed.
    /// </summary>
    private System.Collections.Generic.List<GmailAttachment> Data { get; set; }

    private System.Collections.Generic.List<GmailAttachment> GetData() {
      try {
        if (Data != null)
          return Data;

        // The saved list is at Folder/data.dat, built from Folder alone, so a relative Folder
        // resolves against the working directory rather than the token folder. Its records are
        // used only for reuse, because the list itself is rebuilt from the mailbox below.
        DataRepository = new StringFileRepository<System.Collections.Generic.List<GmailAttachment>>(Folder + "/data.dat", true);
        Data = DataRepository.Load();

        var request = GmailService.Users.Messages.List("me");
        // Up to 1000 ids per page; the loop follows NextPageToken until a page is empty or has no
        // token.
        request.MaxResults = 1000;
        request.Q = "has:attachment";

        var messagesResponse = new System.Collections.Generic.List<Message>();

        do {
          var listResponse = request.Execute();

          if (listResponse.Messages == null || listResponse.Messages.Count == 0)
            break;

          messagesResponse.AddRange(listResponse.Messages);

          if (listResponse.NextPageToken is null)
            break;

          request.PageToken = listResponse.NextPageToken;
        } while (true);

        var messagesScanIndex = 0;
        var attachments = new System.Collections.Generic.List<GmailAttachment>();

        // Progress runs 0 to 50 over this loop and 50 to 100 over the next; with 200 messages,
        // message 100 reports 100*50/200 = 25, in integer division.
        Parallel.ForEach(messagesResponse, new ParallelOptions {MaxDegreeOfParallelism = 10}, message => {
          try {
            var scanIndex = Interlocked.Increment(ref messagesScanIndex);

            var messageResponse = GmailService.Users.Messages.Get("me", message.Id).Execute();

            // Only top-level payload parts are examined. A part counts when it has a file name and
            // its body holds an attachment id. A message whose Parts is null throws, is skipped
            // and reports no progress.
            foreach (var part in messageResponse.Payload.Parts) {
              // === attachments ===
              if (!string.IsNullOrEmpty(part.Filename))
                if (part.Body?.AttachmentId != null)
                  lock (attachments)
                    attachments.Add(new GmailAttachment {
                      Drive = DriveName, MessageId = messageResponse.Id, AttachmentId = part.Body.AttachmentId,
                      Name = part.Filename, Size = part.Body.Size ?? 0, MimeType = part.MimeType,
                      Date = messageResponse.InternalDate ?? 0
                    });
            }

            OnUpdateScanProgress?.Invoke(scanIndex * 50 / messagesResponse.Count);
          }
          catch (Exception ex) {
            Console.WriteLine("Select messages attachments.");
            SentrySdk.CaptureException(ex);
            Console.WriteLine(ex);
          }
        });

        // A saved body is reused when message id, MIME type, size and date all match, so unchanged
        // attachments are not downloaded again; name and attachment id take no part in the match.
        if (Data != null)
          for (var i = 0; i < attachments.Count; i++)
            try {
              var item = Data.FirstOrDefault(item => attachments[i].MessageId == item.MessageId &&
                                                     attachments[i].MimeType == item.MimeType &&
                                                     attachments[i].Size == item.Size &&
                                                     attachments[i].Date == item.Date);

              if (item == null)
                continue;

              attachments[i].Data = item.Data;
              attachments[i].Checksum = item.Checksum;
            }
            catch (Exception ex) {
              SentrySdk.CaptureException(ex);
              Console.WriteLine("Update attachments items with saved data.");
              Console.WriteLine(ex);
            }

        var attachmentsScanIndex = 0;
        var response = new System.Collections.Generic.List<GmailAttachment>();

        // Each record is copied before Data is filled, and only records still without Data are
        // downloaded; a failed download drops the record from the result. With 20 attachments the
        // 10th reports 10*50/20+50 = 75, and an empty list never enters the body, so the count is
        // never zero there.
        Parallel.ForEach(attachments, new ParallelOptions {MaxDegreeOfParallelism = 10}, attachment => {
          try {
            var scanIndex = Interlocked.Increment(ref attachmentsScanIndex);

            var current = new GmailAttachment(attachment);

            if (current.Data == null) {
              var attachmentResponse = GmailService.Users.Messages.Attachments
                .Get("me", current.MessageId, current.AttachmentId)
                .Execute();

              current.Data = attachmentResponse.Data;
              current.Checksum = xxHash64.ComputeHash(Encoding.ASCII.GetBytes(attachmentResponse.Data)).ToString();
            }

            lock (response)
              response.Add(current);
            OnUpdateScanProgress?.Invoke(scanIndex * 50 / attachments.Count + 50);
          }
          catch (Exception ex) {
            Console.WriteLine("Select attachments data.");
            SentrySdk.CaptureException(ex);
            Console.WriteLine(ex);
          }
        });

        Data = response;

        // Data follows parallel completion order, so which of several same-named attachments keeps
        // the bare name can vary between builds. Later duplicates of Data[i] are numbered from 2:
        // three a.pdf become a.pdf, a(2).pdf, a(3).pdf, while a name without exactly one dot gets
        // a spaced suffix, as in report (2).
        for (var i = 0; i < Data.Count; i++)
          try {
            var number = 1;

            if (i + 1 > Data.Count)
              continue;

            for (var j = i + 1; j < Data.Count; j++)
              if (Data[i].Name == Data[j].Name) {
                var parts = Data[j].Name.Split('.');

                if (parts.Length == 2)
                  Data[j].Name = $"{parts[0]}({++number}).{parts[1]}";
                else
                  Data[j].Name = $"{Data[j].Name} ({++number})";
              }
          }
          catch (Exception ex) {
            Console.WriteLine("Update duplicates name.");
            SentrySdk.CaptureException(ex);
            Console.WriteLine(ex);
          }

        // Saved after numbering, so the file holds the numbered names too.
        DataRepository.Save(Data);
      }
      catch (Exception ex) {
        Console.WriteLine("Total catch.");
        SentrySdk.CaptureException(ex);
        Console.WriteLine(ex);
        // On any failure callers get an empty list, and nothing is kept: the next call lists again.
        Data = null;
        return new System.Collections.Generic.List<GmailAttachment>();
      }

      return Data;
    }

    private GmailSystem() {
    }

    /// <summary>
    /// Any failure is printed and gives null instead of an exception.
    /// </summary>
    public new static GmailSystem Initialize(string folder = null) {
      try {
        var driveSystem = new GmailSystem();

        var scopes = new[] {GmailService.Scope.GmailModify};

        // OAuth client secrets are read from wwwroot/credentials.json relative to the working
        // directory.
        using var fileStream = new FileStream("./wwwroot/credentials.json",
          FileMode.Open, FileAccess.Read);

        // Without a folder, a new one is named gmail-<Unix seconds at this call>.
        driveSystem.Folder = folder ?? $"gmail-{((long) (DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds)}";

        var driveRoot = driveSystem.Folder;

        // The drive root is in local application data on Windows and Linux, and in
        // Library/Application Support under the documents folder on macOS; elsewhere it stays the
        // bare Folder.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
          driveRoot = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}/Jalveren/{driveSystem.Folder}";
        } else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
          driveRoot = $"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)}/Library/Application Support/Jalveren/{driveSystem.Folder}";
        }

        // Blocks until authorization completes; FileDataStore with fullPath true keeps the token
        // under driveRoot, where a later Initialize with the same folder finds it.
        var credential = GoogleWebAuthorizationBroker
          .AuthorizeAsync(fileStream, scopes, "user",
            CancellationToken.None, new FileDataStore(driveRoot, true)).Result;

        fileStream.Close();
        fileStream.Dispose();

        driveSystem.GmailService = new GmailService(new BaseClientService.Initializer {
          HttpClientInitializer = credential,
          ApplicationName = "Jalveren"
        });

        var profile = driveSystem.GmailService.Users.GetProfile("me").Execute();

        driveSystem.DriveName = $"gmail:{profile.EmailAddress}";

        // Clears attachment copies that ShowInFolder wrote in an earlier session.
        if (Directory.Exists($"{driveRoot}/Files"))
          Directory.Delete($"{driveRoot}/Files", true);

        return driveSystem;
      }
      catch (Exception ex) {
        Console.WriteLine(ex);
      }

      return null;
    }

    /// <summary>
    /// Attachments form one flat level, so there are no subfolders.
    /// </summary>
    public override List<ScannedDirectoryUnit> GetDirectories(string path, bool isRootDirectory = false) {
      return new List<ScannedDirectoryUnit>();
    }

    public override List<ScannedFileUnit> GetFiles(string path) {
      var response = new List<ScannedFileUnit>();

      var attachments = GetData();

      foreach (var attachment in attachments)
        try {
          // FullName is the numbered display name, which Remove matches on; the date is taken as
          // milliseconds after 1970, so 86,400,000 lands one day after the epoch.
          response.Add(new ScannedFileUnit {
            File = new FileInfoData {
              Name = attachment.Name, FullName = attachment.Name,
              Extension = Path.GetExtension(attachment.Name), Length = attachment.Size,
              Attributes = FileAttributes.Normal,
              LastWriteTime = new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds(attachment.Date),
              ExternalId = $"{attachment.MessageId}|{attachment.AttachmentId}",
              Checksum = attachment.Checksum
            }
          });
        } catch (Exception ex) {
          Console.WriteLine("Get files.");
          Console.WriteLine(ex);
        }

      return response;
    }

    public override void Remove(string path) {
      var attachments = GetData();

      // Matches the display name and trashes the whole message that carries the attachment, not
      // the attachment alone; the call is synchronous and the cached list is left unchanged.
      var attachment = attachments.SingleOrDefault(item => item?.Name != null && item.Name == path);

      if (attachment == null)
        return;

      GmailService.Users.Messages.Trash("me", attachment.MessageId).Execute();
    }

    /// <summary>
    /// The drive is read-only: creating folders or files reports false.
    /// </summary>
    public override bool CreateFolder(string path) {
      return false;
    }

    public override byte[] GetFile(ScannedFileUnit file) {
      var parts = file.File.ExternalId.Split('|');

      var messageId = parts[0];
      var attachmentId = parts[1];

      var attachments = GetData();

      var attachment =
        attachments.SingleOrDefault(item => item.MessageId == messageId && item.AttachmentId == attachmentId);

      if (attachment == null)
        return null;

      // Gmail returns URL-safe base64, so '-' and '_' are mapped back to '+' and '/' before
      // standard decoding.
      return Convert.FromBase64String(attachment.Data.Replace('-', '+').Replace('_', '/'));
    }

    public override bool CreateFile(string path, byte[] data) {
      return false;
    }

    public void ShowInFolder(string id) {
      var parts = id.Split('|');

      var messageId = parts[0];
      var attachmentId = parts[1];

      var attachments = GetData();

      var attachment =
        attachments.SingleOrDefault(item => item.MessageId == messageId && item.AttachmentId == attachmentId);

      if (attachment == null)
        return;

      var data = attachment.Data.Replace('-', '+').Replace('_', '/');

      var driveRoot = "";

      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
        driveRoot = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}/Jalveren/{Folder}";
      } else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
        driveRoot = $"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)}/Library/Application Support/Jalveren/{Folder}";
      }

      // The copy goes to Files/<messageId>-<name>; GetFileName drops any directory part of the
      // name, and the prefix check returns without writing if the resolved path would leave the
      // Files folder.
      var filesFolder = Path.GetFullPath($"{driveRoot}/Files");
      var filePath = Path.GetFullPath(Path.Combine(filesFolder,
        $"{attachment.MessageId}-{Path.GetFileName(attachment.Name)}"));

      if (!filePath.StartsWith(filesFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
        return;

      Directory.CreateDirectory($"{driveRoot}/Files");
      File.WriteAllBytes(filePath, Convert.FromBase64String(data));

      // macOS previews the file with Quick Look; other platforms open the Files folder through
      // Electron.
      if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        Helper.Bash("qlmanage -p " + QuoteForShell(filePath));
      else
        ElectronNET.API.Electron.Shell.OpenPathAsync($"{driveRoot}/Files");
    }

    /// <summary>
    /// Filters the cached list, so a first call runs the whole GetData build.
    /// </summary>
    public System.Collections.Generic.List<GmailAttachment> GetAttachmentsByMessageId(string messageId) {
      var attachments = GetData();

      return attachments.FindAll(item => item.MessageId == messageId);
    }
  }
}
