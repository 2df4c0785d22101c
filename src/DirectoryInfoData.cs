using System;
using System.IO;

namespace Jalveren
{
    /// <summary>
    /// What the scan keeps of a folder; cloud drives fill it by initializer with their own id and link.
    /// </summary>
    public class DirectoryInfoData
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public FileAttributes Attributes { get; set; }
        public DateTime LastWriteTime { get; set; }
        public string ExternalId { get; set; }
        public string Link { get; set; }

        public DirectoryInfoData()
        {
        }

        public DirectoryInfoData(DirectoryInfo directoryInfo)
        {
            Name = directoryInfo.Name;
            FullName = directoryInfo.FullName;
            Attributes = directoryInfo.Attributes;
            LastWriteTime = directoryInfo.LastWriteTime;
        }
    }
}
