using System.Collections.Generic;

namespace Jalveren
{
    /// <summary>
    /// The small folders and files that a segment bar gathers under one "more" segment.
    /// </summary>
    public class MoreDropdownData
    {
        public List<ScannedBaseUnit> ScannedBaseUnits { get; set; } = new List<ScannedBaseUnit>();
        public long Size { get; set; }
        public int CountFolders { get; set; }
        public int CountFiles { get; set; }
    }
}
