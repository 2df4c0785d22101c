/*
 * Copies a folder tree from one drive to another and keeps a saved history of finished backups.
 * CreateBackup finds both drives by name and builds a timestamped destination folder.
 * PrepareBackupData then walks the source, creating destination folders and pairing each source
 * file with its destination path. The pairs are copied one by one while Progress, TotalSize,
 * Folders and Files report the work; these are reset at the start of each run, which ends by
 * recording the backup and saving the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jalveren;

namespace Jalveren
{
    public class BackupService
    {
        private ScanningService ScanningService { get; set; }

        private StringFileRepository<List<BackupItem>> BackupsRepository { get; }

        public List<BackupItem> Backups { get; }

        /// <summary>
        /// Percentage for the current CreateBackup run, reset to 0 at its start. It follows the
        /// source drive's scan progress, is set to 50 for some cloud source types, and rises for
        /// each copied or skipped file.
        /// </summary>
        public double Progress { get; set; }

        public long TotalSize { get; set; }

        public int Folders { get; set; }

        public int Files { get; set; }

        public BackupService(ScanningService scanningService)
        {
            ScanningService = scanningService;
            Backups = new List<BackupItem>();
            BackupsRepository = new StringFileRepository<List<BackupItem>>("backups.dat", true);

            // Loads the saved backup history; when Load returns null the service starts with an
            // empty history.
            Backups = BackupsRepository.Load() ?? new List<BackupItem>();
        }

        /// <summary>
        /// Walks the source tree depth-first, creating each destination folder as it goes, and
        /// returns every source file paired with its destination path under folder. Only the root
        /// call adds the files of path itself. Every call adds each subdirectory's files before
        /// recursing into it, so the recursive call only handles that subdirectory's own
        /// subdirectories. Example: folder "backup-C-1700000000" with subdirectory "Docs" holding
        /// "a.txt" gives "backup-C-1700000000/Docs/a.txt".
        /// </summary>
        private List<PreparedBackupItem> PrepareBackupData(
            DriveSystem from,
            DriveSystem to,
            string folder,
            string path,
            bool isRoot = false
        )
        {
            var preparedBackupData = new List<PreparedBackupItem>();
            try
            {
                var directories = from.GetDirectories(path, false);
                if (isRoot)
                {
                    to.CreateFolder(folder);
                    var files = from.GetFiles(path);
                    foreach (var file in files)
                    {
                        preparedBackupData.Add(new PreparedBackupItem()
                        {
                            File = file,
                            Path = folder + "/" + file.File.Name
                        });
                    }
                }

                // A failure inside one subdirectory is written to the console and only that
                // subtree is skipped; files gathered for other directories stay in the list.
                foreach (var directory in directories)
                {
                    try
                    {
                        to.CreateFolder(folder + "/" + directory.DirectoryInfo.Name);
                        // Counts only subdirectories whose destination folder was created; the
                        // root folder is not counted.
                        Folders += 1;
                        var files = from.GetFiles(directory.DirectoryInfo.FullName);

                        foreach (var file in files)
                        {
                            preparedBackupData.Add(new PreparedBackupItem()
                            {
                                File = file,
                                Path = folder + "/" + directory.DirectoryInfo.Name + "/" + file.File.Name
                            });
                        }

                        preparedBackupData.AddRange(PrepareBackupData(from, to,
                            folder + "/" + directory.DirectoryInfo.Name,
                            path + "/" + directory.DirectoryInfo.Name));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure listing path or creating the root folder ends this call with whatever
                // was gathered so far, possibly nothing.
                Console.WriteLine(e);
            }

            return preparedBackupData;
        }

        public void CreateBackup(string from, string to, string fromPath, string toPath, CancellationToken ct)
        {
            var drives = ScanningService.GetDrives(false);
            var networkDrives = ScanningService.GetNetworkDrives(false);

            // Local drives are searched first; a network drive is used only when no local drive
            // has the name. SingleOrDefault throws if two drives in one list share the name.
            DriveInfoData fromDrive = drives.SingleOrDefault(item => item.Name == from);
            DriveInfoData toDrive = drives.SingleOrDefault(item => item.Name == to);

            if (fromDrive == null) fromDrive = networkDrives.SingleOrDefault(item => item.Name == from);
            if (toDrive == null) toDrive = networkDrives.SingleOrDefault(item => item.Name == to);

            if (fromDrive == null || toDrive == null) return;

            Progress = 0;
            TotalSize = 0;
            Folders = 0;
            Files = 0;

            // Maps the source drive's scan progress into the first half of the range; for example,
            // 60% scanned gives Progress 30.
            fromDrive.DriveSystem.OnUpdateScanProgress += (double percent) => { Progress = percent / 2; };

            // The folder name is made from the source drive name without slashes, backslashes or colons
            // plus Unix seconds, for example "C:\" at 1700000000 gives "backup-C-1700000000".
            var dirName = (!string.IsNullOrEmpty(toPath) ? toPath + "/" : "") + "backup-" +
                          from.Replace("\\", "").Replace(":", "").Replace("/", "") + "-" +
                          new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();

            if (toDrive.NetworkDriveInfo is {Type: NetworkDriveDataType.NetworkDrive} && string.IsNullOrEmpty(toPath))
            {
                dirName = toDrive.Path + "/" + dirName;
            }

            // Source path is fromPath when given, else the drive's Path for a NetworkDrive-type
            // drive, else an empty string.
            var preparedData = this.PrepareBackupData(fromDrive.DriveSystem, toDrive.DriveSystem, dirName,
                !string.IsNullOrEmpty(fromPath)
                    ? fromPath
                    : fromDrive.NetworkDriveInfo is {Type: NetworkDriveDataType.NetworkDrive}
                        ? fromDrive.Path
                        : "", true);

            // For these four source types, preparation counts as finished at 50 and each file
            // below adds 50 / count. So 4 files take Progress from 50 to 100 in steps of 12.5.
            if (fromDrive.DriveSystem.GetType() == typeof(GoogleDriveSystem) ||
                fromDrive.DriveSystem.GetType() == typeof(GooglePhotosSystem) ||
                fromDrive.DriveSystem.GetType() == typeof(GmailSystem) ||
                fromDrive.DriveSystem.GetType() == typeof(OneDriveSystem))
            {
                Progress = 50;
            }

            Files = preparedData.Count;

            foreach (var preparedDatum in preparedData)
            {
                TotalSize += preparedDatum.File.File.Length;
            }

            foreach (var preparedDatum in preparedData)
            {
                try
                {
                    // On cancel, Progress drops to 0 and copying stops, but the run still reaches
                    // the history record below.
                    if (ct.IsCancellationRequested)
                    {
                        Progress = 0;
                        break;
                    }

                    var data = fromDrive.DriveSystem.GetFile(preparedDatum.File);
                    // A file that returns no data is skipped but still moves Progress, so the
                    // per-file steps cover the whole list.
                    if (data == null)
                    {
                        Progress +=
                            (fromDrive.DriveSystem.GetType() == typeof(GoogleDriveSystem) ||
                            fromDrive.DriveSystem.GetType() == typeof(GooglePhotosSystem) ||
                            fromDrive.DriveSystem.GetType() == typeof(GmailSystem) ||
                            fromDrive.DriveSystem.GetType() == typeof(OneDriveSystem)
                                ? 50d
                                : 100d) / preparedData.Count;
                        continue;
                    }

                    toDrive.DriveSystem.CreateFile(preparedDatum.Path, data);
                    Progress +=
                        (fromDrive.DriveSystem.GetType() == typeof(GoogleDriveSystem) ||
                        fromDrive.DriveSystem.GetType() == typeof(GooglePhotosSystem) ||
                        fromDrive.DriveSystem.GetType() == typeof(GmailSystem) ||
                        fromDrive.DriveSystem.GetType() == typeof(OneDriveSystem)
                            ? 50d
                            : 100d) / preparedData.Count;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            Backups.Add(new BackupItem() { From = from, To = to, Name = dirName, Date = DateTime.Now });
            BackupsRepository.Save(Backups);
        }
    }
}
