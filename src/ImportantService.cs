/*
 * Keeps the set of items the user marked important, saved as a list in important.dat. Rows from
 * the main table or the duplicates table are copied into ImportantItem and held in a HashSet whose
 * comparer matches drive and path ignoring case, so an item already present is not added again.
 * Each change that takes effect saves the whole set, then raises OnUpdateTableData so listeners
 * can refresh.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Jalveren.Components;

#endregion

namespace Jalveren
{
  public class ImportantItem
  {
    public string Drive { get; set; }
    public string Path { get; set; }
    public string IconPath { get; set; }
    public string Name { get; set; }
    public string Extension { get; set; }
    public long Size { get; set; }
    public string Link { get; set; }
    public DateTime Date { get; set; }

    public ImportantItem()
    {
    }

    public ImportantItem(TableWrapper.TableWrapperData data)
    {
      Drive = data.Drive;
      Path = data.Path;
      IconPath = data.IconPath;
      Name = data.Name;
      Extension = data.Extension;
      Size = data.Size;
      Link = data.Link;
      Date = data.Date;
    }

    /// <summary>
    /// IconPath is left unset here; the service's duplicates overloads of Add and AddRange fill it
    /// in afterwards.
    /// </summary>
    public ImportantItem(DuplicatesTableDataListItem data)
    {
      Drive = data.Drive;
      Path = data.Path;
      Name = data.Name;
      Extension = data.Extension;
      Size = data.Size;
      Link = data.Link;
      Date = data.Date;
    }
  }

  public class ImportantItemComparer : IEqualityComparer<ImportantItem>
  {
    /// <summary>
    /// Only Path and Drive decide equality, compared with the invariant culture ignoring case;
    /// name, size, date and the rest play no part.
    /// </summary>
    public bool Equals(ImportantItem x, ImportantItem y)
    {
      return x.Path.Equals(y.Path, StringComparison.InvariantCultureIgnoreCase) &&
             x.Drive.Equals(y.Drive, StringComparison.InvariantCultureIgnoreCase);
    }

    public int GetHashCode(ImportantItem obj)
    {
      return (obj.Drive + obj.Path).GetHashCode();
    }
  }

  public class ImportantService
  {
    public delegate void OnUpdateTableDataDelegate();

    private ScanningService ScanningService { get; set; }
    private FileTypesService FileTypesService { get; set; }

    private StringFileRepository<List<ImportantItem>> ImportantDataRepository { get; set; }
    public HashSet<ImportantItem> ImportantData { get; set; }
    public event OnUpdateTableDataDelegate OnUpdateTableData;

    public ImportantService(ScanningService scanningService, FileTypesService fileTypesService)
    {
      ScanningService = scanningService;
      FileTypesService = fileTypesService;

      ImportantDataRepository = new StringFileRepository<List<ImportantItem>>("important.dat", true);

      // The comparer is set before loading, so entries in the file that equal an earlier one are
      // dropped on load.
      ImportantData = new HashSet<ImportantItem>(new ImportantItemComparer());

      var importantData = ImportantDataRepository.Load() ?? new List<ImportantItem>();

      foreach (var importantItem in importantData)
      {
        ImportantData.Add(importantItem);
      }
    }

    public void Add(TableWrapper.TableWrapperData data)
    {
      // HashSet.Add returns false for an equal item; then nothing is saved and no event is raised.
      if (!ImportantData.Add(new ImportantItem(data)))
      {
        return;
      }

      ImportantDataRepository.Save(ImportantData.ToList());
      OnUpdateTableData?.Invoke();
    }

    public void Add(DuplicatesTableDataListItem data)
    {
      var importantItem = new ImportantItem(data);
      // The category is found by matching data.Extension against the TypeNames values, and that
      // category's key picks the path from FileIconsPath.
      importantItem.IconPath = FileTypesService.FileIconsPath[
        FileTypesService.TypeNames.FirstOrDefault(type => type.Value == data.Extension).Key];

      if (!ImportantData.Add(importantItem))
      {
        return;
      }

      ImportantDataRepository.Save(ImportantData.ToList());
      OnUpdateTableData?.Invoke();
    }

    /// <summary>
    /// Saves and raises the event once for the whole batch, even when every item was already
    /// present.
    /// </summary>
    public void AddRange(List<TableWrapper.TableWrapperData> data)
    {
      for (int i = 0; i < data.Count; i++)
      {
        ImportantData.Add(new ImportantItem(data[i]));
      }

      ImportantDataRepository.Save(ImportantData.ToList());
      OnUpdateTableData?.Invoke();
    }

    public void AddRange(List<DuplicatesTableDataListItem> data)
    {
      for (int i = 0; i < data.Count; i++)
      {
        var importantItem = new ImportantItem(data[i]);
        importantItem.IconPath = FileTypesService.FileIconsPath[
          FileTypesService.TypeNames.FirstOrDefault(type => type.Value == data[i].Extension).Key];
        ImportantData.Add(importantItem);
      }

      ImportantDataRepository.Save(ImportantData.ToList());
      OnUpdateTableData?.Invoke();
    }

    public void RemoveRange(List<TableWrapper.TableWrapperData> data)
    {
      var removeData = new List<ImportantItem>();

      data.ForEach(item => { removeData.Add(new ImportantItem(item)); });

      // Except keeps the items that have no equal in removeData, judged by drive and path only.
      // The property gets a new set, so a caller holding the old set object still sees its old
      // contents.
      ImportantData = ImportantData.Except(removeData, new ImportantItemComparer()).ToHashSet(new ImportantItemComparer());

      ImportantDataRepository.Save(ImportantData.ToList());
      OnUpdateTableData?.Invoke();
    }

    public void RemoveRange(List<DuplicatesTableDataListItem> data)
    {
      var removeData = new List<TableWrapper.TableWrapperData>();

      // Each duplicates row becomes a TableWrapperData built with FileTypesService, so removal,
      // save and event go through the other overload exactly once.
      data.ForEach(item => { removeData.Add(new TableWrapper.TableWrapperData(FileTypesService, item)); });

      RemoveRange(removeData);
    }
  }
}
