using System.Collections.Generic;

namespace Jalveren
{
    /// <summary>
    /// The extensions (with their dot) of each category, stored in fileTypes.dat.
    /// </summary>
    public class FileTypesData
    {
        public Dictionary<FileTypesCategory, List<string>> TypeInfos { get; set; } = new Dictionary<FileTypesCategory, List<string>>();
    }
}
