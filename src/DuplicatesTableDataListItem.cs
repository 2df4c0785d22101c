using System;

namespace Jalveren
{
    /// <summary>
    /// One file of a duplicates group. Extension holds the translated category name.
    /// </summary>
    public class DuplicatesTableDataListItem
    {
        public string Drive { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public string ExternalId { get; set; }
        public string Checksum { get; set; }
        public string Link { get; set; }
        public long Size { get; set; }
        public DateTime Date { get; set; }
    }
}
