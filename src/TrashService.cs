/*
 * Holds the items a user has moved to the trash and carries out what happens to them. Add and
 * AddRange put items into both TrashData and CheckOptions. Restore and RestoreRange take them out
 * again and clear their IsDeleted flags. Remove and RemoveRange take them out without clearing the
 * flags and delete each path through the drive that owns it. Both sets compare items with
 * TableWrapperDataComparer, and each change that goes through raises OnChange.
 */
namespace Jalveren;

using System.Collections.Generic;
using System.Linq;
using Jalveren.Components.TableWrapper;

public class TrashService {
	private ScanningService ScanningService { get; set; }
	private FileTypesService FileTypesService { get; set; }
	public HashSet<TableWrapperData> TrashData { get; set; }
	/// <summary>
	/// Kept in step with TrashData: each method here adds to or removes from both sets together.
	/// </summary>
	public HashSet<TableWrapperData> CheckOptions { get; set; }
	public event OnChangeDelegate OnChange;

	public TrashService(ScanningService scanningService, FileTypesService fileTypesService) {
		this.ScanningService = scanningService;
		this.FileTypesService = fileTypesService;

		this.TrashData = new HashSet<TableWrapperData>(new TableWrapperDataComparer());
		this.CheckOptions = new HashSet<TableWrapperData>(new TableWrapperDataComparer());
	}

	public bool Add(TableWrapperData data) {
		// An item whose Path is already in the trash is rejected with false, and nothing changes
		// or fires.
		if (this.TrashData.FirstOrDefault(item => item.Path == data.Path) != null) {
			return false;
		}
		else {
			this.TrashData.Add(data);
			this.CheckOptions.Add(data);
			this.OnChange?.Invoke();
			return true;
		}
	}

	public bool Add(DuplicatesTableDataListItem data) {
		if (this.TrashData.FirstOrDefault(item => item.Path == data.Path) != null) {
			return false;
		}
		else {
			TableWrapperData wrapperData = new TableWrapperData(this.FileTypesService, data);

			this.TrashData.Add(wrapperData);
			this.CheckOptions.Add(wrapperData);
			this.OnChange?.Invoke();
			return true;
		}
	}

	/// <summary>
	/// There is no path check; the sets ignore any item the comparer deems equal to one already
	/// present, and OnChange fires once for the whole batch.
	/// </summary>
	public void AddRange(List<TableWrapperData> data) {
		for (var i = 0; i < data.Count; i++) {
			this.TrashData.Add(data[i]);
			this.CheckOptions.Add(data[i]);
		}
		this.OnChange?.Invoke();
	}

	public void AddRange(List<DuplicatesTableDataListItem> data) {
		for (var i = 0; i < data.Count; i++) {
			// The icon is found by locating the type name whose value equals the extension and
			// indexing FileIconsPath with its key.
			TableWrapperData wrapperData = new TableWrapperData {
				Drive = data[i].Drive,
				Path = data[i].Path,
				IconPath =
					this.FileTypesService.FileIconsPath[
						this.FileTypesService.TypeNames.FirstOrDefault(type => type.Value == data[i].Extension).Key
					],
				Name = data[i].Name,
				Extension = data[i].Extension,
				Size = data[i].Size,
				Date = data[i].Date,
				Link = data[i].Link
			};

			this.TrashData.Add(wrapperData);
			this.CheckOptions.Add(wrapperData);
		}
		this.OnChange?.Invoke();
	}

	/// <summary>
	/// Recover data from trash
	/// </summary>
	public bool Restore(TableWrapperData data, bool isRemove = false) {
		// Presence is checked by Path; an item not in the trash returns false without raising
		// OnChange.
		if (this.TrashData.FirstOrDefault(item => item.Path == data.Path) == null) {
			return false;
		}

		// With isRemove the IsDeleted flags stay set, because the item is about to be deleted.
		if (!isRemove && data.Data != null) {
			data.Data.IsDeleted = false;
		}

		if (!isRemove && data.FileData != null) {
			data.FileData.IsDeleted = false;
		}

		this.TrashData.Remove(data);
		this.CheckOptions.Remove(data);
		this.OnChange?.Invoke();
		return true;
	}

	/// <summary>
	/// Recover data from trash
	/// </summary>
	public void RestoreRange(List<TableWrapperData> data, bool isRemove = false) {
		if (data == null || data.Count == 0) {
			return;
		}

		for (var i = 0; i < data.Count; i++) {
			if (!isRemove && data[i].Data != null) {
				data[i].Data.IsDeleted = false;
			}

			if (!isRemove && data[i].FileData != null) {
				data[i].FileData.IsDeleted = false;
			}
		}

		// Except rebuilds both sets without the given items; any item that is not in the trash is
		// simply skipped.
		this.TrashData = this.TrashData
			.Except(data, new TableWrapperDataComparer()).ToHashSet(new TableWrapperDataComparer());
		this.CheckOptions = this.CheckOptions
			.Except(data, new TableWrapperDataComparer()).ToHashSet(new TableWrapperDataComparer());
		this.OnChange?.Invoke();
	}

	/// <summary>
	/// Remove data
	/// </summary>
	public void Remove(TableWrapperData data) {
		// The owning drive is looked up by name among local drives first, then among network
		// drives, and otherwise falls back to DriveSystem.Initialize(null).
		IEnumerable<DriveInfoData> drives = this.ScanningService.GetDrives(false);
		IEnumerable<DriveInfoData> networkDrives = this.ScanningService.GetNetworkDrives(false);

		DriveInfoData drive = drives.SingleOrDefault(item => item.Name == data.Drive);

		if (drive == null) {
			drive = networkDrives.SingleOrDefault(item => item.Name == data.Drive);
		}

		if (drive == null) {
			drive = new DriveInfoData {
				DriveSystem = DriveSystem.Initialize(null)
			};
		}

		// Deletion on the drive happens only if the item was actually in the trash.
		if (!this.Restore(data, true)) {
			return;
		}

		drive.DriveSystem.Remove(data.Path);
	}

	/// <summary>
	/// Remove data
	/// </summary>
	public void RemoveRange(List<TableWrapperData> data) {
		if (data == null || data.Count == 0) {
			return;
		}

		// The sets are updated first; each given path is then deleted through its drive, with both
		// drive lists fetched once before the loop.
		this.RestoreRange(data, true);

		IEnumerable<DriveInfoData> drives = this.ScanningService.GetDrives(false);
		IEnumerable<DriveInfoData> networkDrives = this.ScanningService.GetNetworkDrives(false);

		for (var i = 0; i < data.Count; i++) {
			DriveInfoData drive = drives.SingleOrDefault(item => item.Name == data[i].Drive);

			if (drive == null) {
				drive = networkDrives.SingleOrDefault(item => item.Name == data[i].Drive);
			}

			if (drive == null) {
				drive = new DriveInfoData {
					DriveSystem = DriveSystem.Initialize(null)
				};
			}

			drive.DriveSystem.Remove(data[i].Path);
		}
	}

	public delegate void OnChangeDelegate();
}
