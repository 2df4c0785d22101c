using System;
using System.Collections.Generic;

namespace Jalveren
{
    /// <summary>
    /// The result of scanning one drive or folder: its top-level files and folders, the totals per
    /// file type and the largest files.
    /// </summary>
    public class ScannedData : IDisposable
    {
        public DriveInfoData DriveInfoData { get; set; }
        public Dictionary<FileTypesCategory, FileTypeSegmentInfo> TypesInfoData { get; set; } = FileTypeSegmentInfo.CreateForAllCategories();
        public List<ScannedFileUnit> Files { get; set; } = new List<ScannedFileUnit>();
        public List<ScannedDirectoryUnit> Directories { get; set; } = new List<ScannedDirectoryUnit>();
        public LargeFiles LargeFiles { get; set; } = new LargeFiles();

        public void Dispose()
        {
            LargeFiles.Dispose();
            Files.Clear();
            Directories.Clear();
        }
    }
}
