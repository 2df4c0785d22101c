using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalveren.Components.RowActions;
using Jalveren.Components.Table;
using Jalveren.Components.TableWrapper;
using Microsoft.AspNetCore.Components;

namespace Jalveren.Pages.LargeFiles
{
    /// <summary>
    /// The drives and scanned folders to choose from, then the chosen one's largest files, largest
    /// first. The choice is NavigationService.LargeFileActiveDiskKey, shown while its
    /// LargeFileActiveDiskName is set; Header's first crumb sets the name back to "" (raising
    /// RouteChange).
    /// </summary>
    [Route("/largeFiles")]
    public partial class LargeFiles : IDisposable
    {
        [Inject]
        private NavigationService NavigationService { get; set; }
        [Inject]
        private ScanningService ScanningService { get; set; }
        [Inject]
        private FileTypesService FileTypesService { get; set; }
        [Inject]
        private ImportantService ImportantService { get; set; }
        [Inject]
        private TrashService TrashService { get; set; }

        private TrashHelper TrashHelper;

        private bool IsScanning;

        /// <summary>
        /// The scanned drive or folder shown, found by LargeFileActiveDiskKey; null shows the
        /// choice.
        /// </summary>
        private ScannedData ActiveData;

        private TableOptions<TableWrapperData> TableOptions;
        private readonly TableSort Sort = new();
        private readonly List<object> CheckOptions = new();

        private List<DriveInfoData> Drives => ScanningService.GetDrives().Concat(ScanningService.GetNetworkDrives()).ToList();

        /// <summary>
        /// Scanned results that are no drive's: the folders scanned in folder mode.
        /// </summary>
        private List<DriveInfoData> ScannedFolders => ScanningService.ScannedDataDrives
            .Where(pair => pair.Key == ScanRunner.Key(pair.Value.DriveInfoData, true))
            .Select(pair => pair.Value.DriveInfoData)
            .ToList();

        protected override void OnInitialized()
        {
            TrashHelper = new TrashHelper(ScanningService, ImportantService, TrashService, TrashHelperType.Add)
            {
                OnStateHasChanged = () => InvokeAsync(StateHasChanged)
            };
            TableOptions = new TableOptions<TableWrapperData>
            {
                TableRowOptions = new List<TableRowOption>
                {
                    new() { Field = "IconPath", Label = TranslateService.GetTranslate("tableType"), Width = "60px", Template = TableHelper.Icon },
                    new() { Field = "Name", Label = TranslateService.GetTranslate("tableName"), Search = true, Template = TableHelper.Name },
                    new() { Field = "Size", Label = TranslateService.GetTranslate("tableSize"), Width = "100px", Template = TableHelper.Size },
                    new() { Field = "Date", Label = TranslateService.GetTranslate("tableDate"), Width = "160px" },
                    new() { Field = "Path", Label = TranslateService.GetTranslate("tablePath"), Search = true },
                    RowActions.Column(TrashHelper)
                }
            };
            NavigationService.RouteChange += OnRouteChange;
            ShowActiveDrive();
        }

        private void OnRouteChange(string route)
        {
            InvokeAsync(() =>
            {
                ShowActiveDrive();
                StateHasChanged();
            });
        }

        private void ShowActiveDrive()
        {
            var activeData = NavigationService.LargeFileActiveDiskName == ""
                ? null
                : ScanningService.ScannedDataDrives.GetValueOrDefault(NavigationService.LargeFileActiveDiskKey);
            if (activeData == ActiveData)
            {
                return;
            }

            ActiveData = activeData;
            CheckOptions.Clear();
            // LargeFiles keeps its files smallest first.
            TableOptions.Data = activeData == null
                ? new List<TableWrapperData>()
                : Enumerable.Reverse(activeData.LargeFiles.Files)
                    .Select(file => new TableWrapperData(FileTypesService, activeData.DriveInfoData.Name, file))
                    .ToList();
        }

        /// <summary>
        /// StorageItem raises the same callback to scan and to view a result.
        /// </summary>
        private async Task OpenDrive(DriveInfoData drive, bool isFolder)
        {
            if (!ScanningService.ScannedDataDrives.ContainsKey(ScanRunner.Key(drive, isFolder)))
            {
                await ScanDrive(drive, isFolder);
                return;
            }

            NavigationService.LargeFileActiveDiskKey = ScanRunner.Key(drive, isFolder);
            NavigationService.SetLargeFileActiveDiskName(drive.Name);
        }

        private async Task ScanDrive(DriveInfoData drive, bool isFolder)
        {
            // A folder, like a drive without a size (a network share, some cloud accounts), has no
            // TotalBusySize, so its progress is counted in folder mode, as the home page does.
            NavigationService.IsFolderMode = isFolder || drive.TotalSize == 0;
            IsScanning = true;
            var scannedData = await ScanRunner.ScanDrive(ScanningService, NavigationService, drive, isFolder, StateHasChanged);
            IsScanning = false;
            if (scannedData != null)
            {
                NavigationService.LargeFileActiveDiskKey = ScanRunner.Key(drive, isFolder);
                NavigationService.SetLargeFileActiveDiskName(drive.Name);
            }
        }

        public void Dispose()
        {
            NavigationService.RouteChange -= OnRouteChange;
        }
    }
}
