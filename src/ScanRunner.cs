using System;
using System.Threading;
using System.Threading.Tasks;

namespace Jalveren
{
    /// <summary>
    /// Runs a long scan off the UI thread the way the pages do: the route is blocked while it runs
    /// and the page is told every half second, so it can redraw its progress.
    /// </summary>
    public static class ScanRunner
    {
        /// <summary>
        /// Called on the page's context, so onProgress may be StateHasChanged itself. The block is
        /// lifted also when the work throws (e.g. when it is cancelled).
        /// </summary>
        public static async Task<T> Run<T>(NavigationService navigationService, Func<Task<T>> work, Action onProgress)
        {
            navigationService.SetRouteChangeBlock(true);
            try
            {
                var task = Task.Run(work);
                while (await Task.WhenAny(task, Task.Delay(500)) != task)
                {
                    onProgress();
                }

                return await task;
            }
            finally
            {
                navigationService.SetRouteChangeBlock(false);
            }
        }

        /// <summary>
        /// The key of a result in ScannedDataDrives: the drive's path, marked for a folder, so that a
        /// folder scanned at a drive's own path keeps a result of its own.
        /// </summary>
        public static string Key(DriveInfoData drive, bool isFolder) => (isFolder ? "folder:" : "") + drive.Path;

        /// <summary>
        /// Scans the drive (ScanningService.TotalScanningProcessPercent is its progress) and keeps
        /// the result in ScannedDataDrives under its Key. StartScanning does most of its work before
        /// its first await, hence the Task.Run in Run.
        /// </summary>
        public static async Task<ScannedData> ScanDrive(ScanningService scanningService, NavigationService navigationService,
            DriveInfoData drive, bool isFolder, Action onProgress, CancellationToken ct = default)
        {
            var scannedData = await Run(navigationService, () => scanningService.StartScanning(drive, ct), onProgress);
            if (scannedData != null)
            {
                scanningService.ScannedDataDrives[Key(drive, isFolder)] = scannedData;
            }

            return scannedData;
        }
    }
}
