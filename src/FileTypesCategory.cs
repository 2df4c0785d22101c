/*
 * Categorizes files, folders and archives; numbering starts at one, leaving zero unnamed.
 */
namespace Jalveren
{
    public enum FileTypesCategory
    {
        Audio = 1,

        Video = 2,

        Images = 3,

        Documents = 4,

        Applications = 5,

        Other = 6,

        Folder = 7,

        Archive = 8
    }
}
