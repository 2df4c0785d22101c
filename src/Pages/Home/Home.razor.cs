using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalveren.Components.RowActions;
using Jalveren.Components.Table;
using Jalveren.Components.TableWrapper;
using Microsoft.AspNetCore.Components;

namespace Jalveren.Pages.Home
{
    /// <summary>
    /// Scan and analyse: the drive cards, folder mode, recently scanned and bookmarks, network
    /// drives, and the result of a scan (segment bars and a table of the open folder). Every view of
    /// a result is a ScanningState in NavigationService's history, so Header's crumbs and arrows
    /// lead back to it.
    /// </summary>
    [Route("/")]
    public partial class Home : IDisposable
    {
        [Inject]
        private ScanningService ScanningService { get; set; }
        [Inject]
        private NavigationService NavigationService { get; set; }
        [Inject]
        private FileTypesService FileTypesService { get; set; }
        [Inject]
        private BookmarksService BookmarksService { get; set; }
        [Inject]
        private SettingsService SettingsService { get; set; }
        [Inject]
        private ImportantService ImportantService { get; set; }
        [Inject]
        private TrashService TrashService { get; set; }

        private TrashHelper TrashHelper;
        private readonly List<object> CheckOptions = new List<object>();

        /// <summary>
        /// The view shown; its DriveInfo is null on the drive cards.
        /// </summary>
        private ScanningState State { get; set; }
        private bool IsScanning { get; set; }
        private bool IsNetworkDriveModalOpen { get; set; }
        private DriveInfoData EditableDrive { get; set; }
        /// <summary>
        /// The type of cloud account being added; null while none is.
        /// </summary>
        private NetworkDriveDataType? CloudAccountType { get; set; }
        private TableOptions<TableWrapperData> Options { get; set; }
        private TableSort Sort { get; set; }
        private readonly CancellationTokenSource Cancellation = new CancellationTokenSource();

        protected override void OnInitialized()
        {
            TrashHelper = new TrashHelper(ScanningService, ImportantService, TrashService, TrashHelperType.Add)
            {
                OnStateHasChanged = () => InvokeAsync(StateHasChanged)
            };
            NavigationService.ScannedRouteChange += OpenFolder;
            NavigationService.ToDriveRoute += ShowRoot;
            NavigationService.ToHomeRoute += ShowHome;
            NavigationService.HistoryScannedStep += ShowStep;

            Options = new TableOptions<TableWrapperData>
            {
                TableRowOptions = new List<TableRowOption>
                {
                    new TableRowOption { Field = "IconPath", Label = TranslateService.GetTranslate("tableType"), Width = "60px", Template = TableHelper.Icon },
                    new TableRowOption { Field = "Name", Label = TranslateService.GetTranslate("tableName"), Search = true, Sort = true, Template = TableHelper.Name },
                    new TableRowOption { Field = "Size", Label = TranslateService.GetTranslate("tableSize"), Sort = true, Template = TableHelper.Size },
                    new TableRowOption { Field = "Date", Label = TranslateService.GetTranslate("tableDate"), Sort = true },
                    RowActions.Column(TrashHelper)
                }
            };
            // Largest first: Direction false sorts descending.
            Sort = new TableSort { Option = Options.TableRowOptions[2] };

            // Coming back from another page shows the view the history stands at.
            if (NavigationService.HistoryScannedDirectoryUnits.Count == 0)
            {
                ShowHome();
            }
            else
            {
                ShowStep(NavigationService.HistoryScannedDirectoryUnits[NavigationService.CurrentScannedHistoryStep]);
            }
        }

        /// <summary>
        /// Shows the result kept in ScannedDataDrives, or scans first. A drive without a size (a
        /// network share) is shown in folder mode, since drive mode measures against the size.
        /// </summary>
        private async Task Scan(DriveInfoData drive, bool isFolder)
        {
            NavigationService.IsFolderMode = isFolder || drive.TotalSize == 0;
            if (!ScanningService.ScannedDataDrives.TryGetValue(ScanRunner.Key(drive, isFolder), out var scanned))
            {
                IsScanning = true;
                try
                {
                    scanned = await ScanRunner.ScanDrive(ScanningService, NavigationService, drive, isFolder, StateHasChanged, Cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                    // Cancelled only when the page is disposed; nothing is kept.
                }
                finally
                {
                    IsScanning = false;
                }

                if (scanned == null)
                {
                    return;
                }

                BookmarksService.AddRecentlyScanned(new RecentlyScannedData { Name = drive.Path, Path = drive.Path, IsFolder = isFolder });
            }

            ShowRoot(drive, scanned);
        }

        private Task ReScan(DriveInfoData drive, bool isFolder)
        {
            ScanningService.ScannedDataDrives.Remove(ScanRunner.Key(drive, isFolder));
            return Scan(drive, isFolder);
        }

        private static DriveInfoData FolderDrive(string path) => new DriveInfoData
        {
            Name = new DirectoryInfo(path).Name,
            Path = path,
            DriveSystem = DriveSystem.Initialize(path)
        };

        private void ShowRoot(DriveInfoData drive) => ShowRoot(drive, State.ScannedData);

        /// <summary>
        /// In folder mode the crumbs start at the folder itself, so it is the first entry.
        /// </summary>
        private void ShowRoot(DriveInfoData drive, ScannedData scanned)
        {
            NavigationService.ScannedDirectoryUnits = new List<Tuple<ScannedDirectoryUnit, int>>();
            if (NavigationService.IsFolderMode)
            {
                var folder = new ScannedDirectoryUnit
                {
                    DirectoryInfo = new DirectoryInfoData { Name = drive.Name, FullName = drive.Path },
                    Directories = scanned.Directories,
                    Files = scanned.Files,
                    TotalSize = scanned.Directories.Sum(d => d.TotalSize) + scanned.Files.Sum(f => f.File.Length),
                    TypesInfoData = scanned.TypesInfoData
                };
                NavigationService.ScannedDirectoryUnits.Add(new Tuple<ScannedDirectoryUnit, int>(folder, 0));
            }

            Show(NewState(drive, scanned));
        }

        private void ShowHome()
        {
            Show(new ScanningState
            {
                NavigationScannedDirectoryUnits = new List<Tuple<ScannedDirectoryUnit, int>>(),
                TableData = new List<TableWrapperData>()
            });
        }

        private void ShowStep(ScanningState state) => Show(state, false);

        private void OpenFolder(Tuple<ScannedDirectoryUnit, int> folder)
        {
            NavigationService.ScannedDirectoryUnits.Add(folder);
            Show(NewState(State.DriveInfo, State.ScannedData));
        }

        /// <summary>
        /// A folder row opens with the colour its segment has; one inside "more" gets -10, which
        /// GeneralSegmentBar draws as "more".
        /// </summary>
        private void OpenRow(TableWrapperData row)
        {
            if (row.Data != null)
            {
                var segment = NavigationService.ShownScannedDirectoryUnits.FirstOrDefault(s => s.Item1 == row.Path);
                OpenFolder(new Tuple<ScannedDirectoryUnit, int>(row.Data, segment?.Item2 ?? -10));
            }
        }

        /// <summary>
        /// The files of that category anywhere below the open folder.
        /// </summary>
        private void ShowFileType(FileTypesCategory category)
        {
            var folder = State.DirectoryUnit;
            var files = AllFiles(folder?.Directories ?? State.ScannedData.Directories, folder?.Files ?? State.ScannedData.Files)
                .Where(file => !file.IsDeleted && FileTypesService.GetCategory(file.File.Extension) == category);
            Show(NewState(State.DriveInfo, State.ScannedData, files.Select(file => new TableWrapperData(FileTypesService, State.DriveInfo.Name, file)).ToList()));
        }

        private static IEnumerable<ScannedFileUnit> AllFiles(List<ScannedDirectoryUnit> directories, List<ScannedFileUnit> files)
        {
            return files.Concat(directories.SelectMany(directory => AllFiles(directory.Directories, directory.Files)));
        }

        /// <summary>
        /// The view of the folder NavigationService.ScannedDirectoryUnits ends at (the drive when it
        /// is empty). The general bar always shows the top level, with the first folder entered
        /// selected.
        /// </summary>
        private ScanningState NewState(DriveInfoData drive, ScannedData scanned, List<TableWrapperData> tableData = null)
        {
            var folders = NavigationService.ScannedDirectoryUnits;
            var folder = folders.LastOrDefault();
            var top = folders.ElementAtOrDefault(NavigationService.IsFolderMode ? 1 : 0);
            var directories = folder?.Item1.Directories ?? scanned.Directories;
            var files = folder?.Item1.Files ?? scanned.Files;
            return new ScanningState
            {
                IsFolderMode = NavigationService.IsFolderMode,
                DriveInfo = drive,
                ScannedData = scanned,
                ScannedDirectoryUnits = scanned.Directories,
                ScannedFileUnits = scanned.Files,
                NavigationScannedDirectoryUnits = new List<Tuple<ScannedDirectoryUnit, int>>(folders),
                DirectoryUnit = folder?.Item1,
                TypesInfoData = folder?.Item1.TypesInfoData ?? scanned.TypesInfoData,
                // SegmentBar indexes its colours from this one, so "more" (-10) starts at the first.
                LastSegmentColor = folder == null ? -1 : Math.Max(folder.Item2, 0),
                GeneralDirectoryColor = top?.Item2 ?? -1,
                TableData = tableData ?? directories.Where(directory => !directory.IsDeleted).Select(directory => Row(drive, directory))
                    .Concat(files.Where(file => !file.IsDeleted).Select(file => new TableWrapperData(FileTypesService, drive.Name, file))).ToList()
            };
        }

        /// <summary>
        /// Puts the view in NavigationService for Header, which redraws on the route event.
        /// </summary>
        private void Show(ScanningState state, bool isNewStep = true)
        {
            State = state;
            NavigationService.IsFolderMode = state.IsFolderMode;
            NavigationService.DriveInfo = state.DriveInfo;
            NavigationService.ScannedData = state.ScannedData;
            NavigationService.ScannedDirectoryUnits = new List<Tuple<ScannedDirectoryUnit, int>>(state.NavigationScannedDirectoryUnits);
            Options.Data = Sorted(state.TableData);
            CheckOptions.Clear();
            if (isNewStep)
            {
                NavigationService.AddScannedHistoryItem(state);
            }

            NavigationService.ChangeCurrentRoute();
            InvokeAsync(StateHasChanged);
        }

        private List<TableWrapperData> Sorted(List<TableWrapperData> rows)
        {
            var field = typeof(TableWrapperData).GetProperty(Sort.Option.Field);
            return Sort.Direction ? rows.OrderBy(field.GetValue).ToList() : rows.OrderByDescending(field.GetValue).ToList();
        }

        private TableWrapperData Row(DriveInfoData drive, ScannedDirectoryUnit directory) => new TableWrapperData
        {
            Drive = drive.Name,
            Path = directory.DirectoryInfo.FullName,
            IconPath = FileTypesService.FileIconsPath[FileTypesCategory.Folder],
            Name = directory.DirectoryInfo.Name,
            Extension = FileTypesService.TypeNames[FileTypesCategory.Folder],
            Size = directory.TotalSize,
            Date = directory.DirectoryInfo.LastWriteTime,
            Link = directory.DirectoryInfo.Link,
            Data = directory
        };

        private bool IsBookmarked(string path) => BookmarksService.GetBookmarks().Exists(bookmark => bookmark.Path == path);

        /// <summary>
        /// DriveInfoData is not saved with the entries: a folder gets a new one, a drive the listed
        /// drive with that path; entries whose drive is not listed are left out.
        /// </summary>
        private IEnumerable<(string, List<RecentlyScannedData>)> RecentSections()
        {
            var drives = ScanningService.GetDrives().Concat(ScanningService.GetNetworkDrives()).ToList();
            foreach (var (title, items) in new[] { ("homeRecentlyScanned", BookmarksService.GetRecentlyScanned()), ("homeBookmarks", BookmarksService.GetBookmarks()) })
            {
                foreach (var item in items)
                {
                    item.DriveInfoData ??= item.IsFolder ? FolderDrive(item.Path) : drives.FirstOrDefault(drive => drive.Path == item.Path);
                }

                var shown = items.Where(item => item.DriveInfoData != null).ToList();
                if (shown.Count > 0)
                {
                    yield return (title, shown);
                }
            }
        }

        private void OpenNetworkDriveModal(DriveInfoData drive)
        {
            EditableDrive = drive;
            IsNetworkDriveModalOpen = true;
        }

        private void OnAddNetworkDrive(NetworkDriveData networkDrive)
        {
            ScanningService.GetNetworkDrives(true);
        }

        private void RemoveNetworkDrive(DriveInfoData drive)
        {
            SettingsService.Settings.NetworkDrivesData.Remove(drive.NetworkDriveInfo);
            SettingsService.SaveSettings(SettingsService.Settings);
            ScanningService.GetNetworkDrives(true);
        }

        public void Dispose()
        {
            Cancellation.Cancel();
            NavigationService.ScannedRouteChange -= OpenFolder;
            NavigationService.ToDriveRoute -= ShowRoot;
            NavigationService.ToHomeRoute -= ShowHome;
            NavigationService.HistoryScannedStep -= ShowStep;
        }
    }
}
