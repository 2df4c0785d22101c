using System;
using System.IO;

namespace Jalveren
{
    /// <summary>
    /// What the scan keeps of a file; cloud drives fill it by initializer with their id, checksum,
    /// link and MIME type.
    /// </summary>
    public class FileInfoData
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Extension { get; set; }
        public long Length { get; set; }
        public FileAttributes Attributes { get; set; }
        public DateTime LastWriteTime { get; set; }
        public string ExternalId { get; set; }
        public string Checksum { get; set; }
        public string Link { get; set; }
        public string MimeType { get; set; }

        public FileInfoData()
        {
        }

        public FileInfoData(FileInfo fileInfo)
        {
            Name = fileInfo.Name;
            FullName = fileInfo.FullName;
            Extension = fileInfo.Extension;
            Length = fileInfo.Length;
            Attributes = fileInfo.Attributes;
            LastWriteTime = fileInfo.LastWriteTime;
        }
    }
}
