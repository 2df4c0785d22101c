using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Jalveren.Pages.Backup
{
    [Route("/backup")]
    public partial class Backup
    {
        [Inject]
        private BackupService BackupService { get; set; }
        [Inject]
        private NavigationService NavigationService { get; set; }

        private readonly List<NetworkDriveDataType> FromExcludedDriveTypes = new List<NetworkDriveDataType>();

        // These accounts cannot be written to: their CreateFile returns false.
        private readonly List<NetworkDriveDataType> ToExcludedDriveTypes = new List<NetworkDriveDataType>
        {
            NetworkDriveDataType.Gmail,
            NetworkDriveDataType.GooglePhotos
        };

        private bool IsSelectFromOpen;
        private bool IsSelectToOpen;
        private bool IsRunning;

        private DriveInfoData FromDrive;
        private DriveInfoData ToDrive;
        private string FromPath;
        private string ToPath;

        private CancellationTokenSource Cancellation;

        /// <summary>
        /// CreateBackup reads and writes local drives through the paths it is given, so a local drive
        /// starts at its own path; for other drives no path means the account's root or the share's
        /// folder (its address on Windows, where it is mounted on macOS and Linux).
        /// </summary>
        private static string DrivePath(DriveInfoData drive) => drive.NetworkDriveInfo == null ? drive.Path : null;

        private void OnSelectFrom(DriveInfoData drive)
        {
            FromDrive = drive;
            FromPath = DrivePath(drive);
            IsSelectFromOpen = false;
        }

        private void OnSelectTo(DriveInfoData drive)
        {
            ToDrive = drive;
            ToPath = DrivePath(drive);
            IsSelectToOpen = false;
        }

        /// <summary>
        /// CreateBackup blocks until it ends, so it runs off the UI thread while the page redraws
        /// its counters and the menu stays blocked.
        /// </summary>
        private async Task StartBackup()
        {
            IsRunning = true;
            Cancellation = new CancellationTokenSource();
            await ScanRunner.Run(NavigationService, () =>
            {
                BackupService.CreateBackup(FromDrive.Name, ToDrive.Name, FromPath, ToPath, Cancellation.Token);
                return Task.FromResult(true);
            }, StateHasChanged);
            IsRunning = false;
        }
    }
}
