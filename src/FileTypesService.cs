/*
 * Keeps the editable map from each file category to its extension list, saved in fileTypes.dat,
 * plus fixed per-category colours, translated names and icon paths. The constructor loads the
 * saved map and falls back to the defaults when nothing is saved or the map is empty. Each change
 * (reset, add, delete) writes the whole map back through the repository, so the file matches
 * FileTypesData after every call. GetCategory, IsExist and the scanner all search the lists in the
 * map's enumeration order and take the first hit.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Jalveren.Components;

#endregion

namespace Jalveren
{
  public class FileTypesService
  {
    private StringFileRepository<FileTypesData> FileTypesDataRepository { get; set; }
    public FileTypesData FileTypesData { get; set; }

    public Dictionary<FileTypesCategory, string> TypeSegmentColors = new()
    {
      {FileTypesCategory.Audio, "#EB756E"},
      {FileTypesCategory.Video, "#73CDB7"},
      {FileTypesCategory.Images, "#E1BB70"},
      {FileTypesCategory.Documents, "#77BAE0"},
      {FileTypesCategory.Applications, "#8E80E0"},
      {FileTypesCategory.Other, "#CBCBCB"},
      {FileTypesCategory.Archive, "#E1D7B1"},
      {FileTypesCategory.Folder, ""}
    };

    /// <summary>
    /// Each name is translated once, when the service is built, so a language chosen later is not
    /// reflected here.
    /// </summary>
    public Dictionary<FileTypesCategory, string> TypeNames = new()
    {
      {FileTypesCategory.Audio, TranslateService.GetTranslate("Audio")},
      {FileTypesCategory.Video, TranslateService.GetTranslate("Video")},
      {FileTypesCategory.Images, TranslateService.GetTranslate("Images")},
      {FileTypesCategory.Documents, TranslateService.GetTranslate("Documents")},
      {FileTypesCategory.Applications, TranslateService.GetTranslate("Applications")},
      {FileTypesCategory.Other, TranslateService.GetTranslate("Other")},
      {FileTypesCategory.Folder, TranslateService.GetTranslate("Folder")},
      {FileTypesCategory.Archive, TranslateService.GetTranslate("Archive")}
    };

    public Dictionary<FileTypesCategory, string> FileIconsPath = new()
    {
      {FileTypesCategory.Audio, "icons/fileTypes/audio.svg"},
      {FileTypesCategory.Video, "icons/fileTypes/video.svg"},
      {FileTypesCategory.Images, "icons/fileTypes/images.svg"},
      {FileTypesCategory.Documents, "icons/fileTypes/document.svg"},
      {FileTypesCategory.Applications, "icons/fileTypes/application.svg"},
      {FileTypesCategory.Other, "icons/fileTypes/other.svg"},
      {FileTypesCategory.Folder, "icons/fileTypes/folder.svg"},
      {FileTypesCategory.Archive, "icons/fileTypes/archive.svg"}
    };

    /// <summary>
    /// As the scan groups: the first category whose extensions hold this one, else Other.
    /// </summary>
    public FileTypesCategory GetCategory(string extension)
    {
      // Matching is exact string equality on the dotted extension: ".mp3" gives Audio, while
      // ".MP3" or "mp3" match no list and give Other.
      return FileTypesData.TypeInfos
        .Where(type => type.Value.Contains(extension))
        .Select(type => type.Key)
        .DefaultIfEmpty(FileTypesCategory.Other)
        .First();
    }

    public FileTypesService()
    {
      FileTypesDataRepository = new StringFileRepository<FileTypesData>("fileTypes.dat", true);
      // When Load returns null, a fresh FileTypesData stands in, and the check below fills it if
      // its map is empty.
      FileTypesData = FileTypesDataRepository.Load() ?? new FileTypesData();

      if (FileTypesData.TypeInfos.Count == 0)
      {
        SetDefaultData();
      }
    }

    /// <summary>
    /// With isAll true, every category with a branch here is reset and the map is saved once. With
    /// isAll false, only the named category's list is replaced, dropping any extensions the user
    /// added to it. Example: SetDefaultData(false, FileTypesCategory.Video) rebuilds Video, leaves
    /// the others alone, then saves. Folder has no branch, so passing it only re-saves.
    /// </summary>
    public void SetDefaultData(bool isAll = true, FileTypesCategory category = FileTypesCategory.Audio)
    {
      if (isAll || category == FileTypesCategory.Audio)
      {
        FileTypesData.TypeInfos[FileTypesCategory.Audio] = new List<string>
        {
          ".mp3", ".mva", ".wav", ".flac", ".ogg", ".oga", ".voc", ".cda", ".webm", ".vox", ".raw", ".aac", ".pcm",
          ".aiff"
        };
      }

      if (isAll || category == FileTypesCategory.Video)
      {
        FileTypesData.TypeInfos[FileTypesCategory.Video] = new List<string>
        {
          ".avi", ".wmv", ".mkv", ".flv", ".vob", ".ogv", ".gifv", ".mov", ".mp4", ".amv", ".mpg"
        };
      }

      if (isAll || category == FileTypesCategory.Images)
      {
        // ".raw" is also in the Audio list, so such files land in whichever of the two the lookups
        // reach first.
        FileTypesData.TypeInfos[FileTypesCategory.Images] = new List<string>
        {
          ".png", ".jpg", ".jpeg", ".tiff", ".gif", ".bmp", ".eps", ".raw", ".psd", ".cdr", ".ai"
        };
      }

      if (isAll || category == FileTypesCategory.Documents)
      {
        FileTypesData.TypeInfos[FileTypesCategory.Documents] = new List<string>
        {
          ".docx", ".doc", ".xls", ".xlsx", ".txt", ".rtf", ".pdf", ".pages", ".keynote", ".ppt", ".pptx", ".numbers",
          ".csv"
        };
      }

      if (isAll || category == FileTypesCategory.Applications)
      {
        FileTypesData.TypeInfos[FileTypesCategory.Applications] = new List<string>
        {
          ".exe", ".app", ".apk"
        };
      }

      if (isAll || category == FileTypesCategory.Archive)
      {
        FileTypesData.TypeInfos[FileTypesCategory.Archive] = new List<string>
        {
          ".jar", ".rar", ".zip"
        };
      }

      if (isAll || category == FileTypesCategory.Other)
      {
        FileTypesData.TypeInfos[FileTypesCategory.Other] = new List<string>();
      }

      FileTypesDataRepository.Save(FileTypesData);
    }

    /// <summary>
    /// Returns false and saves nothing when the extension sits in any category, so this path never
    /// puts one extension in two lists. The category must already have a list in the map.
    /// </summary>
    public bool AddFileExtension(FileTypesCategory category, string fileExtension)
    {
      if (IsExist(fileExtension))
      {
        return false;
      }

      FileTypesData.TypeInfos[category].Add(fileExtension);

      FileTypesDataRepository.Save(FileTypesData);

      return true;
    }

    public bool DeleteFileExtension(FileTypesCategory category, string fileExtension)
    {
      // Remove drops only the first equal entry and returns false when there is none; the map is
      // saved either way.
      var isRemoved = FileTypesData.TypeInfos[category].Remove(fileExtension);
      FileTypesDataRepository.Save(FileTypesData);

      return isRemoved;
    }

    private bool IsExist(string fileExtension)
    {
      foreach (var typeInfo in FileTypesData.TypeInfos)
      {
        var findExtension = typeInfo.Value.Find(i => i == fileExtension);

        if (findExtension != null)
        {
          return true;
        }
      }

      return false;
    }
  }
}
