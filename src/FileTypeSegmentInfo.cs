using System;
using System.Collections.Generic;

namespace Jalveren
{
    /// <summary>
    /// Size and file count of one file-type category within a drive or folder.
    /// </summary>
    public class FileTypeSegmentInfo
    {
        public string Title { get; set; }
        public long Size { get; set; }
        public int CountFiles { get; set; }

        /// <summary>
        /// One empty entry for every category, titled with the category's translated name.
        /// </summary>
        public static Dictionary<FileTypesCategory, FileTypeSegmentInfo> CreateForAllCategories()
        {
            var typesInfoData = new Dictionary<FileTypesCategory, FileTypeSegmentInfo>();
            foreach (FileTypesCategory category in Enum.GetValues(typeof(FileTypesCategory)))
            {
                typesInfoData[category] = new FileTypeSegmentInfo { Title = TranslateService.GetTranslate(category.ToString()) };
            }
            return typesInfoData;
        }
    }
}
