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
        /// Scans the drive (ScanningService.TotalScanningProcessPercent is its progress) and keeps
        /// the result in ScannedDataDrives under the drive's path. StartScanning does most of its
        /// work before its first await, hence the Task.Run in Run.
        /// </summary>
        public static async Task<ScannedData> ScanDrive(ScanningService scanningService, NavigationService navigationService,
            DriveInfoData drive, Action onProgress, CancellationToken ct = default)
        {
            var scannedData = await Run(navigationService, () => scanningService.StartScanning(drive, ct), onProgress);
            if (scannedData != null)
            {
                scanningService.ScannedDataDrives[drive.Path] = scannedData;
            }

            return scannedData;
        }
    }
}
