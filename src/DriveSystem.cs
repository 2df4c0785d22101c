/*
 * Local-disk storage backend that a scanner walks one folder at a time. GetDirectories and
 * GetFiles wrap a path's entries in ScannedDirectoryUnit and ScannedFileUnit, GetFile and
 * CreateFile move whole files as byte arrays, and Remove sends a path to the platform's trash.
 * Every operation is virtual and the constructor protected, so subclasses replace each operation
 * and keep DriveName and OnUpdateScanProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Sentry;
using Action = System.Action;

namespace Jalveren {
  public class DriveSystem {
    public string DriveName { get; set; }

    protected DriveSystem() {
    }

    public static DriveSystem Initialize(string folder = null) {
      return new DriveSystem {
        DriveName = folder
      };
    }

    public Action<double> OnUpdateScanProgress { get; set; }

    /// <summary>
    /// Wraps the value in single quotes for a POSIX shell and turns each embedded quote into '\''
    /// (close, escaped quote, reopen): it's becomes 'it'\''s', and null becomes ''.
    /// </summary>
    protected static string QuoteForShell(string value) {
      return "'" + (value ?? "").Replace("'", "'\\''") + "'";
    }

    public virtual List<ScannedDirectoryUnit> GetDirectories(string path, bool isRootDirectory = false) {
      var response = new List<ScannedDirectoryUnit>();

      var dir = new DirectoryInfo(path);

      // Reparse points such as links and junctions are not descended into, unless the caller marks
      // the path as the scan root, so a root that is itself a link still lists.
      if (!isRootDirectory && (dir.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
        return response;

      var data = dir.GetDirectories();

      foreach (var directoryInfo in data) {
        response.Add(new ScannedDirectoryUnit {
          DirectoryInfo = new DirectoryInfoData(directoryInfo)
        });
      }

      return response;
    }

    public virtual List<ScannedFileUnit> GetFiles(string path) {
      var response = new List<ScannedFileUnit>();

      var dir = new DirectoryInfo(path);

      // There is no root exception here, so a linked folder yields no files even when it is the
      // scan root.
      if ((dir.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
        return response;

      var data = dir.GetFiles();

      foreach (var file in data)
        response.Add(new ScannedFileUnit {
          File = new FileInfoData(file)
        });

      return response;
    }

    public virtual void Remove(string path) {
      // Runs on a background task, so it returns before anything is moved and callers see no
      // result or error. On Windows the path is first tried as a directory, and if that throws it
      // is reported and retried as a file. On any platform other than Windows, macOS and Linux
      // nothing is done.
      Task.Run(() => {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
          try {
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path,
              Microsoft.VisualBasic.FileIO.UIOption.AllDialogs,
              Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
          }
          catch (Exception ex) {
            SentrySdk.CaptureException(ex);
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path,
              Microsoft.VisualBasic.FileIO.UIOption.AllDialogs,
              Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
          }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
          Helper.Bash("mv -f -i " + QuoteForShell(path) + " ~/.Trash");
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
          Helper.Bash("gio trash " + QuoteForShell(path));
      });
    }

    public virtual bool CreateFolder(string path) {
      return Directory.CreateDirectory(path).Exists;
    }

    public virtual byte[] GetFile(ScannedFileUnit file) {
      var sr = File.OpenRead(file.File.FullName);

      // An empty file gives null rather than an empty array.
      if (sr.Length == 0) {
        sr.Close();
        sr.Dispose();
        return null;
      }

      var data = new byte[sr.Length];

      sr.Read(data);

      sr.Close();
      sr.Dispose();

      return data;
    }

    public virtual bool CreateFile(string path, byte[] data) {
      var sw = File.Create(path, data.Length);

      if (!sw.CanWrite)
        return false;

      sw.Write(data);
      sw.Close();

      return true;
    }
  }
}
