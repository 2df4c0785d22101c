global using TableWrapper = Jalveren.Components.TableWrapper;

using System;
using System.Linq;

namespace Jalveren.Components.TableWrapper
{
    /// <summary>
    /// One table row: a scanned folder (Data) or file (FileData), a duplicate or an important
    /// item. Path is the full path and the row's key.
    /// </summary>
    public class TableWrapperData
    {
        public string Drive { get; set; }
        public string Path { get; set; }
        public string IconPath { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public long Size { get; set; }
        public DateTime Date { get; set; }
        public string Link { get; set; }
        public ScannedDirectoryUnit Data { get; set; }
        public ScannedFileUnit FileData { get; set; }

        public TableWrapperData()
        {
        }

        /// <summary>
        /// Extension holds the translated category name, which gives the icon.
        /// </summary>
        public TableWrapperData(FileTypesService fileTypesService, DuplicatesTableDataListItem data)
        {
            Drive = data.Drive;
            Path = data.Path;
            IconPath = fileTypesService.FileIconsPath[
                fileTypesService.TypeNames.FirstOrDefault(type => type.Value == data.Extension).Key
            ];
            Name = data.Name;
            Extension = data.Extension;
            Size = data.Size;
            Date = data.Date;
            Link = data.Link;
        }

        /// <summary>
        /// A scanned file of the named drive. Its category is the one whose extensions hold the
        /// file's, else Other; Extension holds its translated name, as for duplicates.
        /// </summary>
        public TableWrapperData(FileTypesService fileTypesService, string drive, ScannedFileUnit file)
        {
            var category = fileTypesService.GetCategory(file.File.Extension);
            Drive = drive;
            Path = file.File.FullName;
            IconPath = fileTypesService.FileIconsPath[category];
            Name = file.File.Name;
            Extension = fileTypesService.TypeNames[category];
            Size = file.File.Length;
            Date = file.File.LastWriteTime;
            Link = file.File.Link;
            FileData = file;
        }

        public TableWrapperData(ImportantItem data)
        {
            Drive = data.Drive;
            Path = data.Path;
            IconPath = data.IconPath;
            Name = data.Name;
            Extension = data.Extension;
            Size = data.Size;
            Date = data.Date;
            Link = data.Link;
        }
    }
}
