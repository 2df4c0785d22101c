#region

using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Jalveren
{
  /// <summary>
  /// Keeps the largest files seen, up to FilesCount, sorted smallest first so Files[0] is the one
  /// to replace.
  /// </summary>
  public class LargeFiles : IDisposable
  {
    public List<ScannedFileUnit> Files { get; set; }
    private int FilesCount = 500;
    private long SmallestSize; 
    private object locker = new object();

    public LargeFiles()
    {
      Files = new List<ScannedFileUnit>();
    }

    public void AddFile(ScannedFileUnit fileUnit)
    {
      try
      {
        // One lock for the count check, the change and the cached smallest size, so threads adding
        // at once neither pass the limit nor compare with a stale size.
        lock (locker)
        {
          if (Files.Count < FilesCount)
          {
            Files.Add(fileUnit);
            Files = Files.OrderBy(x => x.File.Length).ToList();
          }
          else
          {
            // A new file only gets in if bigger than the current smallest; it replaces Files[0]
            // and the list is re-sorted.
            if (fileUnit.File.Length > SmallestSize)
            {
              Files[0] = fileUnit;

              Files = Files.OrderBy(x => x.File.Length).ToList();
            }
          }

          // Cached so the next call can compare without searching; on the first file it becomes
          // that file's length.
          SmallestSize = Files[0].File.Length;
        }
      }
      catch (Exception e)
      {
        // Failures are reported to Sentry and that file is skipped, so a scan keeps going.
        SentrySdk.CaptureException(e);
      }
    }

    public void Dispose()
    {
      Files.Clear();
    }
  }
}
