using System.Collections.Generic;

namespace Jalveren
{
    /// <summary>
    /// A scanned folder with its files and subfolders. TotalSize includes the subfolders, FilesSize
    /// only the folder's own files; TypesInfoData holds an entry for every category.
    /// </summary>
    public class ScannedDirectoryUnit : ScannedBaseUnit
    {
        public DirectoryInfoData DirectoryInfo { get; set; }
        public List<ScannedFileUnit> Files { get; set; } = new List<ScannedFileUnit>();
        public List<ScannedDirectoryUnit> Directories { get; set; } = new List<ScannedDirectoryUnit>();
        public long FilesSize { get; set; }
        public long TotalSize { get; set; }
        public bool IsOSXApp { get; set; }
        public Dictionary<FileTypesCategory, FileTypeSegmentInfo> TypesInfoData { get; set; } = FileTypeSegmentInfo.CreateForAllCategories();
    }
}
