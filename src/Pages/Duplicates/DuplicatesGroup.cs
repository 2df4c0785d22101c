using System.Collections.Generic;

namespace Jalveren.Pages.Duplicates
{
    /// <summary>
    /// One row of the duplicates table: files of one size and content. Name, Size and Extension
    /// are the first file's; Items are the rows the group opens to.
    /// </summary>
    public class DuplicatesGroup
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public long Size { get; set; }
        public string Extension { get; set; }
        public List<DuplicatesTableDataListItem> Items { get; set; }
    }
}
