/*
 * Finds the drives the app can scan, connects network and cloud sources, and walks a chosen drive
 * into a tree of ScannedDirectoryUnit with per-category file counts and sizes. InitDrivesInfo
 * builds the local drive list per operating system at construction and on refresh, while
 * GetNetworkDrives builds cloud and share entries from the saved settings. StartScanning reads the
 * root level itself, then runs Scanning on each top-level directory; Scanning recurses and hands
 * up to seven subdirectories per call to Task.Run. Only after every walk ends does CalculateSize
 * roll sizes and type totals up the tree into ScannedData. Progress lives in
 * TotalScanningProcessPercent, driven by bytes read, by folder shares in folder mode, or by the
 * drive system's own event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Sentry;

namespace Jalveren
{
    public class ScanningService
    {
        /// <summary>
        /// Caps how many subdirectories one Scanning call hands to Task.Run: the first seven it
        /// keeps each get a task, and the rest are walked inline on the current thread. The cap is
        /// per call, not global, so a folder with ten subfolders starts seven tasks, and each of
        /// those can start seven more.
        /// </summary>
        private const int MAX_THREAD_COUNT = 7;

        public delegate void TableScanningRowMouseEnterHandler(string path);

        public event TableScanningRowMouseEnterHandler TableScanningRowMouseEnter;

        public delegate void TableScanningRowMouseLeaveHandler(string path);

        public event TableScanningRowMouseLeaveHandler TableScanningRowMouseLeave;

        /// <summary>
        /// The drive of the scan in progress, set by StartScanning; Scanning uses its busy size for
        /// progress and its name for the macOS path skips.
        /// </summary>
        private DriveInfoData ActiveDrive { get; set; }

        private NavigationService NavigationService { get; set; }

        private FileTypesService FileTypesService { get; set; }

        private SettingsService SettingsService { get; set; }

        /// <summary>
        /// Null until GetNetworkDrives first runs; after that the cached list is returned unless a
        /// refresh is asked for.
        /// </summary>
        private List<DriveInfoData> NetworkDrivesInfo { get; set; }
        
        /// <summary>
        /// These three flags are set only at the start of StartScanning and read by Scanning, so
        /// they hold nothing useful before the first scan.
        /// </summary>
        private bool IsWindows { get; set; }

        private bool IsMacOs { get; set; }

        private bool IsLinux { get; set; }

        /// <summary>
        /// Sum of the direct file sizes of every directory walked so far in this scan;
        /// StartScanning resets it to 0, and it is divided by the drive's busy size for the
        /// percent.
        /// </summary>
        private long TotalScanningProcessSize { get; set; }

        public int TotalScanningProcessPercent { get; set; }

        public ScanningState ScanningState { get; set; }

        public Dictionary<string, ScannedData> ScannedDataDrives = new Dictionary<string, ScannedData>();

        private List<DriveInfoData> DrivesInfo = new List<DriveInfoData>();

        /// <summary>
        /// Mount roots of the Linux drives accepted by InitDrivesInfo. Scanning skips any directory
        /// whose full path equals one, so another drive mounted inside the tree being scanned is
        /// not walked as part of it.
        /// </summary>
        private List<string> LinuxBlackListPaths = new List<string>();
        
        public ScanningService(
            NavigationService navigationService,
            SettingsService settingsService,
            FileTypesService fileTypesService
            )
        {
            NavigationService = navigationService;
            SettingsService = settingsService;
            FileTypesService = fileTypesService;

            // The local list is built once here; GetDrives(true) rebuilds it, which on Linux also
            // refills LinuxBlackListPaths.
            DrivesInfo = InitDrivesInfo();
        }

        private List<DriveInfoData> InitDrivesInfo()
        {
            var drivesInfo = new List<DriveInfoData>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Windows keeps fixed and removable drives only; network, optical and other types
                // are left out.
                var driveInfos = System.IO.DriveInfo.GetDrives().Where(item => item.DriveType == System.IO.DriveType.Fixed || item.DriveType == System.IO.DriveType.Removable).ToList();

                foreach (var driveInfoItem in driveInfos)
                {
                    // A drive that is not ready, such as an empty removable slot, would throw on
                    // its size properties, so it is skipped.
                    if (driveInfoItem.IsReady == false)
                    {
                        continue;
                    }

                    // The drive name doubles as its path, for example "C:\".
                    var driveInfo = new DriveInfoData
                    {
                        Name = driveInfoItem.Name,
                        Path = driveInfoItem.Name,
                        DriveInfo = driveInfoItem,
                        TotalSize = driveInfoItem.TotalSize,
                        TotalFreeSize = driveInfoItem.TotalFreeSpace
                    };
                    // Busy size is total minus free, and it is the figure scan progress is
                    // measured against.
                    driveInfo.TotalBusySize = driveInfo.TotalSize - driveInfo.TotalFreeSize;
                    driveInfo.DriveSystem = DriveSystem.Initialize(driveInfo.Path);
                    
                    drivesInfo.Add(driveInfo);
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                var result = Helper.Bash("mount");
                var results = result.Split('\n').ToList();
                var diskIdentities = new List<string>();

                try
                {
                    foreach (var resultItem in results)
                    {
                        var resultData = resultItem.Split(' ');
                        // Keeps the first field of each mount line whose source starts with "/d",
                        // a device node such as /dev/disk1s1; other mount sources are not queried.
                        if (resultData.Length > 0 && resultData[0].Length > 0 && resultData[0].Substring(0, 1) == "/" && resultData[0].Substring(1, 1) == "d")
                        {
                            diskIdentities.Add(resultData[0]);
                        }
                    }

                    var volumeNames = new List<string>();

                    var totalSizes = new Dictionary<string,long>();
                    var totalFreeSizes = new Dictionary<string,long>();
                    foreach (var diskIdentity in diskIdentities)
                    {
                        // diskutil describes each device as "Key: Value" lines; the fields below
                        // are reset for each device before its lines are read.
                        var resultVolume = Helper.Bash($"diskutil info {diskIdentity}").Split('\n');
                        string volumeName = "";
                        string mounted = "";
                        string deviceLocation ="";
                        string removableMedia = "";
                        long totalSize = 0;
                        long totalFreeSize = 0;
                        foreach (var resultVolumeItem in resultVolume)
                        {
                            var valuePair = resultVolumeItem.Split(':');

                            // Sizes are filed under whatever volumeName holds when their line is
                            // read, so this relies on the Volume Name line coming before the size
                            // lines.
                            if (valuePair[0].Trim() == "Volume Name")
                            {
                                volumeName = valuePair[1].Trim();
                            }
                                
                            if (valuePair[0].Trim() == "Mounted")
                            {
                                mounted = valuePair[1].Trim();
                            }

                            if (valuePair[0].Trim() == "Device Location")
                            {
                                deviceLocation = valuePair[1].Trim();
                            }

                            if (valuePair[0].Trim() == "Removable Media")
                            {
                                removableMedia = valuePair[1].Trim();
                            }

                            if (valuePair[0].Trim() == "Volume Total Space")
                            {
                                var totalSpaceVoluem = valuePair[1].Trim().Split(' ');
                                // For a value such as "245.1 GB (245107195904 Bytes) (exactly
                                // ...)", Split(' ') puts "(245107195904" at index 2, and keeping
                                // only its digits gives 245107195904 bytes. When parsing fails,
                                // TryParse leaves 0.
                                long.TryParse(string.Join("", totalSpaceVoluem[2].Where(c => char.IsDigit(c))), out totalSize);
                                totalSizes.Add(volumeName, totalSize);
                            }

                            if (valuePair[0].Trim() == "Volume Free Space")
                            {
                                var totalFreeSpaceVoluem = valuePair[1].Trim().Split(' ');
                                long.TryParse(string.Join("", totalFreeSpaceVoluem[2].Where(c => char.IsDigit(c))), out totalFreeSize);
                                totalFreeSizes.Add(volumeName, totalFreeSize);
                            }
                            
                            // Container figures are added inside their own try. When the volume
                            // already has a size, Add throws on the duplicate key, the error is
                            // reported, and the figure stored first is kept.
                            try
                            {
                                if (valuePair[0].Trim() == "Container Total Space")
                                {
                                    var totalSpaceVoluem = valuePair[1].Trim().Split(' ');
                                    long.TryParse(string.Join("", totalSpaceVoluem[2].Where(c => char.IsDigit(c))), out totalSize);
                                    totalSizes.Add(volumeName, totalSize);
                                }

                                if (valuePair[0].Trim() == "Container Free Space")
                                {
                                    var totalFreeSpaceVoluem = valuePair[1].Trim().Split(' ');
                                    long.TryParse(string.Join("", totalFreeSpaceVoluem[2].Where(c => char.IsDigit(c))), out totalFreeSize);
                                    totalFreeSizes.Add(volumeName, totalFreeSize);
                                }
                            }
                            catch (Exception ex)
                            {
                                SentrySdk.CaptureException(ex);
                            }
                        }
                        
                        // Both branches add the name, so every device whose diskutil output was
                        // read goes on to the /Volumes match below.
                        if (mounted == "Yes" && deviceLocation == "Internal")
                        {
                            if (removableMedia == "Fixed" || removableMedia == "Removable")
                            {
                                volumeNames.Add(volumeName);
                                continue;
                            }
                        }
                        
                        volumeNames.Add(volumeName);
                    }
                    
                    // Only names that appear as a /Volumes entry become drives; a device whose
                    // volume is mounted elsewhere, or not at all, is not listed.
                    var driveInfos = Directory.GetFileSystemEntries("/Volumes").ToList();

                    foreach (var volumeName in volumeNames)
                    {
                        foreach (var driveInfoItem in driveInfos)
                        {
                            if (driveInfoItem != $"/Volumes/{volumeName}")
                            {
                                continue;
                            }
                            
                            // The size lookups throw when no size line was parsed for that volume;
                            // the outer catch then ends the listing, keeping the drives added so
                            // far.
                            var driveInfo = new DriveInfoData
                            {
                                Name = volumeName,
                                Path = $"/Volumes/{volumeName}",
                                DriveInfo = new DriveInfo(driveInfoItem),
                                TotalSize = totalSizes[volumeName],
                                TotalFreeSize = totalFreeSizes[volumeName]
                            };
                            driveInfo.TotalBusySize = driveInfo.TotalSize - driveInfo.TotalFreeSize;
                            driveInfo.DriveSystem = DriveSystem.Initialize(driveInfo.Path);
                            drivesInfo.Add(driveInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure on macOS is reported, and the drives gathered before it are
                    // still returned.
                    SentrySdk.CaptureException(ex);
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Reset before rebuilding, so a refresh does not keep the mount roots of drives
                // that are gone.
                LinuxBlackListPaths = new List<string>();

                var fixedDriveInfo = new List<DriveInfo>();
                var drives = System.IO.DriveInfo.GetDrives();
                foreach (var driveInfo in drives)
                {
                    // A drive passes when it is Fixed with an ext3 or msdos format and its name
                    // lacks "/boot/"; otherwise it is kept only as an isofs CD-ROM or a fuse
                    // network mount. A drive whose properties throw is left out.
                    try
                    {
                        if (driveInfo.DriveType != DriveType.Fixed || (driveInfo.DriveFormat != "ext3" && driveInfo.DriveFormat != "msdos") || driveInfo.Name.Contains("/boot/"))
                        {
                            if (driveInfo.DriveType == DriveType.CDRom && driveInfo.DriveFormat == "isofs")
                            {
                                
                            } 
                            else if (driveInfo.DriveType == DriveType.Network && driveInfo.DriveFormat == "fuse")
                            {
                                
                            } 
                            else 
                            {
                                continue;
                            }
                        }
                        
                        fixedDriveInfo.Add(driveInfo);
                        // Every accepted drive's mount root goes into the skip list, including the
                        // root of the drive later scanned. That root is never compared, since
                        // Scanning starts at its subdirectories.
                        LinuxBlackListPaths.Add(driveInfo.Name);
                    }
                    catch (Exception)
                    {
                    }
                }

                
                foreach (var driveInfoItem in fixedDriveInfo)
                {
                    // Not-ready drives are dropped after filtering, as on Windows.
                    if (driveInfoItem.IsReady == false)
                    {
                        continue;
                    }

                    var driveInfo = new DriveInfoData
                    {
                        Name = driveInfoItem.Name,
                        Path = driveInfoItem.Name,
                        DriveInfo = driveInfoItem,
                        TotalSize = driveInfoItem.TotalSize,
                        TotalFreeSize = driveInfoItem.TotalFreeSpace
                    };
                    driveInfo.TotalBusySize = driveInfo.TotalSize - driveInfo.TotalFreeSize;
                    driveInfo.DriveSystem = DriveSystem.Initialize(driveInfo.Path);
                    
                    drivesInfo.Add(driveInfo);
                }
            }
            
            return drivesInfo;
        }

        public void SetTableScanningRowMouseEnter(string path)
        {
            TableScanningRowMouseEnter?.Invoke(path);
        }

        public void SetTableScanningRowMouseLeave(string path)
        {
            TableScanningRowMouseLeave?.Invoke(path);
        }

        /// <summary>
        /// Returns the cached list unless asked to refresh. A refresh assigns a new list, so a
        /// caller holding the old one keeps the old drives.
        /// </summary>
        public List<DriveInfoData> GetDrives(bool isRefresh = false)
        {
            if (isRefresh)
            {
                DrivesInfo = InitDrivesInfo();
            }
            return DrivesInfo;
        }

        public List<DriveInfoData> GetNetworkDrives(bool isRefresh = false)
        {
            if (NetworkDrivesInfo != null && !isRefresh)
            {
                return NetworkDrivesInfo;
            }
            
            var networkDrivesInfo = new List<DriveInfoData>();

            // One DriveInfoData per saved source, with the branch picked by the saved type; a type
            // with no branch here gets no entry.
            foreach (var networkDrive in SettingsService.Settings.NetworkDrivesData)
            {
                if (networkDrive.Type == NetworkDriveDataType.NetworkDrive)
                {
                    // A plain share uses its address as the name and the Path set by
                    // InitNetworkDrive as the path.
                    var networkDriveDataItem = new DriveInfoData(
                        networkDrive.NetworkDriveAddress,
                        networkDrive.Path,
                        networkDrive,
                        DriveInfoType.NetworkDrive
                    );
                    networkDriveDataItem.DriveSystem = DriveSystem.Initialize(networkDriveDataItem.Path);
                    networkDrivesInfo.Add(networkDriveDataItem);
                }
                else if (networkDrive.Type == NetworkDriveDataType.GoogleDrive)
                {
                    var networkDriveDataItem = new DriveInfoData(
                        networkDrive.Name,
                        networkDrive.Folder,
                        networkDrive,
                        DriveInfoType.NetworkDrive
                    );
                    // Google Drive, Gmail and Google Photos sources are listed only when their
                    // system initializes; null leaves the source out.
                    var googleDriveSystem = GoogleDriveSystem.Initialize(networkDrive.Folder);
                    if (googleDriveSystem != null)
                    {
                        networkDriveDataItem.Path = networkDriveDataItem.Name;
                        networkDriveDataItem.DriveSystem = googleDriveSystem;
                        // With no quota limit the total becomes Int64.MaxValue, so free space is
                        // that minus usage; a missing usage counts as 0.
                        networkDriveDataItem.TotalSize = googleDriveSystem.StorageQuota.Limit ?? Int64.MaxValue;
                        networkDriveDataItem.TotalBusySize = googleDriveSystem.StorageQuota.Usage ?? 0;
                        networkDriveDataItem.TotalFreeSize = networkDriveDataItem.TotalSize - networkDriveDataItem.TotalBusySize;
                        networkDrivesInfo.Add(networkDriveDataItem);
                    }
                }
                else if (networkDrive.Type == NetworkDriveDataType.Gmail)
                {
                    var networkDriveDataItem = new DriveInfoData(
                        networkDrive.Name,
                        networkDrive.Folder,
                        networkDrive,
                        DriveInfoType.NetworkDrive
                    );
                    var gmailSystem = GmailSystem.Initialize(networkDrive.Folder);
                    if (gmailSystem != null)
                    {
                        networkDriveDataItem.Path = networkDriveDataItem.Name;
                        networkDriveDataItem.DriveSystem = gmailSystem;
                        networkDrivesInfo.Add(networkDriveDataItem);
                    }
                }
                else if (networkDrive.Type == NetworkDriveDataType.GooglePhotos)
                {
                    var networkDriveDataItem = new DriveInfoData(
                        networkDrive.Name,
                        networkDrive.Folder,
                        networkDrive,
                        DriveInfoType.NetworkDrive
                    );
                    var googlePhotosSystem = GooglePhotosSystem.Initialize(networkDrive.Folder);
                    if (googlePhotosSystem != null)
                    {
                        networkDriveDataItem.Path = networkDriveDataItem.Name;
                        networkDriveDataItem.DriveSystem = googlePhotosSystem;
                        networkDrivesInfo.Add(networkDriveDataItem);
                    }
                }
                else if (networkDrive.Type == NetworkDriveDataType.OneDrive)
                {
                    var networkDriveDataItem = new DriveInfoData(
                        networkDrive.Name,
                        networkDrive.Folder,
                        networkDrive,
                        DriveInfoType.NetworkDrive
                    );

                    var oneDriveSystem = OneDriveSystem.Initialize(networkDrive.Name);
                    
                    // Token fetch and Init run in order inside Task.Run and are waited on, so this
                    // method stays synchronous. A failure inside surfaces from Wait wrapped in an
                    // AggregateException.
                    var asyncTask = Task.Run(async () => {
                        await oneDriveSystem.GetAccessToken();
                        await oneDriveSystem.Init();
                    });

                    asyncTask.Wait();
                    
                    networkDriveDataItem.Path = networkDriveDataItem.Name;
                    networkDriveDataItem.DriveSystem = oneDriveSystem;
                    // The total is set only when the quota reports one; free is total minus used,
                    // with a missing used value counting as 0.
                    if (oneDriveSystem.Drive.Quota.Total != null)
                    {
                        networkDriveDataItem.TotalSize = oneDriveSystem.Drive.Quota.Total.Value;
                    }
                    networkDriveDataItem.TotalBusySize = oneDriveSystem.Drive.Quota.Used.GetValueOrDefault();
                    networkDriveDataItem.TotalFreeSize = networkDriveDataItem.TotalSize - networkDriveDataItem.TotalBusySize;
                    networkDrivesInfo.Add(networkDriveDataItem);
                }
                else if (networkDrive.Type == NetworkDriveDataType.Dropbox)
                {
                    var networkDriveDataItem = new DriveInfoData(
                        networkDrive.Name,
                        networkDrive.Folder,
                        networkDrive,
                        DriveInfoType.NetworkDrive
                    );

                    // Dropbox and Amazon entries carry no quota figures, so their sizes keep
                    // whatever the constructor set.
                    var dropboxSystem = DropboxSystem.Initialize(networkDrive.AuthToken);
                    
                    networkDriveDataItem.Path = networkDriveDataItem.Name;
                    networkDriveDataItem.DriveSystem = dropboxSystem;
                    networkDrivesInfo.Add(networkDriveDataItem);
                }
                else if (networkDrive.Type == NetworkDriveDataType.Amazon)
                {
                    var networkDriveDataItem = new DriveInfoData(
                        networkDrive.Name,
                        networkDrive.Folder,
                        networkDrive,
                        DriveInfoType.NetworkDrive
                    );

                    var driveSystem = AmazonSystem.Initialize(networkDrive.Login, networkDrive.Password);
                    
                    networkDriveDataItem.Path = networkDriveDataItem.Name;
                    networkDriveDataItem.DriveSystem = driveSystem;
                    networkDrivesInfo.Add(networkDriveDataItem);
                }
            }

            // The new list replaces the cache, even when it is empty.
            NetworkDrivesInfo = networkDrivesInfo;

            return networkDrivesInfo;
        }

        /// <summary>
        /// Walks the whole drive and returns a ScannedData holding the file tree, type totals and
        /// large files, or null when ct was cancelled. TotalScanningProcessPercent can be read
        /// while it runs.
        /// </summary>
        public async Task<ScannedData> StartScanning(DriveInfoData driveInfo, CancellationToken ct)
        {
            var sw = new Stopwatch();
		    sw.Start();
		    
            ActiveDrive = driveInfo;

            // Set per scan so that Scanning can branch on the platform without asking again for
            // each directory.
            IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            IsMacOs = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
            IsLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

            this.TotalScanningProcessSize = 0;
            this.TotalScanningProcessPercent = 0;

            DriveSystem driveSystem = driveInfo.DriveSystem;

            // Lets a drive system that reports its own percent drive the progress value. The
            // handler is detached before the method returns, so repeated scans do not stack
            // handlers on the same drive system.
            Action<double> onUpdateScanProgress = (double percent) =>
            {
                this.TotalScanningProcessPercent = (int)percent;
            };
            driveSystem.OnUpdateScanProgress += onUpdateScanProgress;

            var scannedData = new ScannedData
            {
                DriveInfoData = driveInfo
            };

            // Files at the drive root are counted here, directly into scannedData; Scanning only
            // handles files inside directories.
            List<ScannedFileUnit> rootFilesUnits = driveInfo.DriveSystem.GetFiles(scannedData.DriveInfoData.Path);
            foreach (var scannedFilesUnit in rootFilesUnits)
            {
                var scanningFileUnit = scannedFilesUnit;
                
                if (!this.SettingsService.Settings.IsShowHiddenFiles && scanningFileUnit.File.Attributes.HasFlag(FileAttributes.Hidden))
                {
                    continue;
                }
                
                bool isInitTypes = true;
                // The first category whose list holds the exact extension wins. ".raw" is in both
                // the Audio and Images defaults, so it goes to whichever the enumeration reaches
                // first. Case must match, so ".JPG" does not match ".jpg".
                foreach (var fileTypisInfoData in FileTypesService.FileTypesData.TypeInfos)
                {
                    var findExtension = fileTypisInfoData.Value.Find(s => s == scanningFileUnit.File.Extension);
                    if (findExtension != null)
                    {
                        // An entry for each category is expected to exist. typeData is the stored
                        // object, so adding to it updates the totals held in the dictionary.
                        scannedData.TypesInfoData.TryGetValue(fileTypisInfoData.Key, out var typeData);
                        typeData.Size += scanningFileUnit.File.Length;
                        typeData.CountFiles++;
                        isInitTypes = false;
                        break;
                    }
                }

                if (isInitTypes)
                {
                    scannedData.TypesInfoData.TryGetValue(FileTypesCategory.Other, out var typeData);
                    typeData.Size += scanningFileUnit.File.Length;
                    typeData.CountFiles++;
                }

                // LargeFiles keeps only the 500 largest files, while Files keeps every root file.
                scannedData.LargeFiles.AddFile(scanningFileUnit);
                scannedData.Files.Add(scanningFileUnit);
            }

            List<ScannedDirectoryUnit> directories = driveInfo.DriveSystem.GetDirectories(scannedData.DriveInfoData.Path, true);
            foreach (var scannedDirectoriesUnit in directories)
            {
                var scanningDirectoriesUnitRaw = scannedDirectoriesUnit;
                
                if (!this.SettingsService.Settings.IsShowHiddenFolders && scanningDirectoriesUnitRaw.DirectoryInfo.Attributes.HasFlag(FileAttributes.Hidden))
                {
                    continue;
                }
                
                if (IsLinux)
                {
                    // /proc is skipped only at the top level, which is where it sits on a Linux
                    // root.
                    if (scanningDirectoriesUnitRaw.DirectoryInfo.FullName == "/proc")
                    {
                        continue;
                    }
                }
                
                if (!this.SettingsService.Settings.IsShowHiddenFolders && scanningDirectoriesUnitRaw.DirectoryInfo.Attributes.HasFlag(FileAttributes.Hidden))
                {
                    continue;
                }
                
                if (IsMacOs)
                {
                    // A directory whose path ends in ".app" is marked as an application bundle,
                    // and Scanning later counts it once under Applications.
                    var pathLenth = scanningDirectoriesUnitRaw.DirectoryInfo.FullName.Length;
                    var isApp = scanningDirectoriesUnitRaw.DirectoryInfo.FullName.Substring(pathLenth - 4);
                    if (isApp == ".app")
                    {
                        scanningDirectoriesUnitRaw.IsOSXApp = true;
                    }
                }

                scannedData.Directories.Add(scanningDirectoriesUnitRaw);
            }

            // Scanning contains no await, so each call here runs its whole subtree on this thread
            // before returning an already finished task. Parallel work comes only from the
            // Task.Run calls inside it.
            List<Task> taskList = new List<Task>();
            for (int i = 0; i < scannedData.Directories.Count; i++)
            {
                // Each top-level directory gets an equal share of 100 for folder-mode progress, by
                // integer division: 3 directories give 33 each, and more than 100 give 0. With no
                // directories the loop does not run, so nothing is divided by zero.
                var task = Scanning(driveInfo.DriveSystem, scannedData.Directories[i], scannedData, ct, 100 / scannedData.Directories.Count);
                taskList.Add(task);
            }

            await Task.WhenAll(taskList);
            // Sizes are rolled up only after every walk has ended, because a directory's total
            // needs the files of all its descendants.
            List<Task> sizeCalcTaskList = new List<Task>();
            for (int i = 0; i < scannedData.Directories.Count; i++)
            {
                var task = CalculateSize(scannedData.Directories[i], ct);
                sizeCalcTaskList.Add(task);
            }
            
            await Task.WhenAll(sizeCalcTaskList);

            // After the roll-up, each top-level directory holds its whole subtree's type totals.
            // Adding them to scannedData, which already holds the root files, gives the drive's
            // totals.
            foreach (var scannedDirectoriesUnit in scannedData.Directories)
            {
                foreach (var dataScan in scannedData.TypesInfoData)
                {
                    dataScan.Value.CountFiles += scannedDirectoriesUnit.TypesInfoData[dataScan.Key].CountFiles;
                    dataScan.Value.Size += scannedDirectoriesUnit.TypesInfoData[dataScan.Key].Size;
                }
            }
            
            sw.Stop();
            
            EnvironmentService.ConsoleWrite("Scanning Time: " + sw.ElapsedMilliseconds.ToString() + " ms.");
            EnvironmentService.ShowMessageBox("Scanning Time: " + (sw.ElapsedMilliseconds/1000).ToString() + " sec.");

            // A cancelled scan releases what it gathered and returns null, so callers must handle
            // a null result.
            if (ct.IsCancellationRequested)
            {
                scannedData.Dispose();
                scannedData = null;
                GC.Collect();
            }

            driveSystem.OnUpdateScanProgress -= onUpdateScanProgress;
            return scannedData;
        }

        /// <summary>
        /// Checks for cancellation once, then runs the whole roll-up for this directory
        /// synchronously.
        /// </summary>
        private async Task CalculateSize(ScannedDirectoryUnit scannedDirectoryUnit, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                ct.ThrowIfCancellationRequested();
            }
            CalcSizeReq(scannedDirectoryUnit);
        }

        /// <summary>
        /// Post-order roll-up that returns this directory's total and its type totals after adding
        /// every child's. Example: A has 10 bytes of files, its child B has 5, and B's child C has
        /// 2. C returns 2, B becomes 5 + 2 = 7, and A becomes 10 + 7 = 17.
        /// </summary>
        private Tuple<long, Dictionary<FileTypesCategory, FileTypeSegmentInfo>> CalcSizeReq(ScannedDirectoryUnit scannedDirectoryUnit)
        {
            // TotalSize is added to, not assigned, so the roll-up must run once per scan on a
            // fresh tree; a second run would count everything again.
            scannedDirectoryUnit.TotalSize += scannedDirectoryUnit.FilesSize;

            for (int i = 0; i < scannedDirectoryUnit.Directories.Count; i++)
            {
                var result = CalcSizeReq(scannedDirectoryUnit.Directories[i]);
                scannedDirectoryUnit.TotalSize += result.Item1;

                // Each child's returned type totals already cover its subtree, so adding them
                // gives this directory's subtree totals.
                foreach (var dataScan in scannedDirectoryUnit.TypesInfoData)
                {
                    dataScan.Value.CountFiles += result.Item2[dataScan.Key].CountFiles;
                    dataScan.Value.Size += result.Item2[dataScan.Key].Size;
                }
            }

            return new Tuple<long, Dictionary<FileTypesCategory, FileTypeSegmentInfo>>(scannedDirectoryUnit.TotalSize, scannedDirectoryUnit.TypesInfoData);
        }

        /// <summary>
        /// Fills one directory unit with its direct files, type totals and child units, recursing
        /// into each child. It returns only after every task it started has finished, so its whole
        /// subtree is complete on return.
        /// </summary>
        private async Task Scanning(DriveSystem driveSystem, ScannedDirectoryUnit scannedDirectoryUnit, ScannedData scannedData, CancellationToken ct, double folderPercent)
        {
            if (IsMacOs)
            {
                // On macOS these two paths under the scanned volume hold mount points of other
                // volumes, so they are not walked.
                if (scannedDirectoryUnit.DirectoryInfo.FullName == $"/Volumes/{ActiveDrive.Name}/Volumes" ||
                   scannedDirectoryUnit.DirectoryInfo.FullName == $"/Volumes/{ActiveDrive.Name}/System/Volumes")
                {
                    return;
                }
            }
            
            if (IsLinux)
            {
                // A directory that matches a recorded Linux mount root belongs to another drive
                // and is left to that drive's own scan.
                foreach (var path in LinuxBlackListPaths)
                {
                    if (scannedDirectoryUnit.DirectoryInfo.FullName == path)
                    {
                        return;
                    }
                }
            }

            // Becomes true once any child directory is kept; folder-mode progress counts a
            // directory's share only when it kept none.
            bool isIteration = false;

            if (ct.IsCancellationRequested)
            {
                ct.ThrowIfCancellationRequested();
            }
            
            List<Task> taskList = new List<Task>();
            
            try
            {
                // Links and junctions are not followed, so their targets are not counted twice and
                // cycles are not walked.
                if ((scannedDirectoryUnit.DirectoryInfo.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                {
                    return;
                }

                var filesUnits = driveSystem.GetFiles(scannedDirectoryUnit.DirectoryInfo.FullName);
                
                foreach (var scannedFilesUnit in filesUnits)
                {
                    if (ct.IsCancellationRequested)
                    {
                        ct.ThrowIfCancellationRequested();
                    }

                    var scanningFileUnit = scannedFilesUnit;

                    if (!this.SettingsService.Settings.IsShowHiddenFiles && scanningFileUnit.File.Attributes.HasFlag(FileAttributes.Hidden))
                    {
                        continue;
                    }
                    
                    scannedDirectoryUnit.Files.Add(scanningFileUnit);
                    // FilesSize holds only this directory's own files; CalcSizeReq later adds the
                    // children's sizes into TotalSize.
                    scannedDirectoryUnit.FilesSize += scanningFileUnit.File.Length;

                    bool isInitTypes = true;
                    // Same first-match category lookup as for root files in StartScanning.
                    foreach (var fileTypisInfoData in FileTypesService.FileTypesData.TypeInfos)
                    {
                        var findExtension = fileTypisInfoData.Value.Find(s => s == scanningFileUnit.File.Extension);
                        if (findExtension != null)
                        {
                            scannedDirectoryUnit.TypesInfoData.TryGetValue(fileTypisInfoData.Key, out var typeData);
                            typeData.Size += scanningFileUnit.File.Length;
                            typeData.CountFiles++;
                            isInitTypes = false;
                            break;
                        }
                    }

                    if (isInitTypes)
                    {
                        scannedDirectoryUnit.TypesInfoData.TryGetValue(FileTypesCategory.Other, out var typeData);
                        typeData.Size += scanningFileUnit.File.Length;
                        typeData.CountFiles++;
                    }

                    // LargeFiles is shared by all walking threads and takes a lock inside AddFile.
                    scannedData.LargeFiles.AddFile(scanningFileUnit);
                }

                // An app bundle counts as one Applications entry, sized by its direct files only;
                // those files were already counted under their own categories above.
                if (scannedDirectoryUnit.IsOSXApp)
                {
                    scannedDirectoryUnit.TypesInfoData.TryGetValue(FileTypesCategory.Applications, out var typeData);

                    typeData.CountFiles += 1;
                    typeData.Size += scannedDirectoryUnit.FilesSize;
                }

                if(!NavigationService.IsFolderMode)
                {
                    // Byte-based progress: with 40 GB walked of a 160 GB busy size, the percent is
                    // 25. It is held at 99, so this branch never reports more than that.
                    TotalScanningProcessSize += scannedDirectoryUnit.FilesSize;
                    TotalScanningProcessPercent = Convert.ToInt32((double)TotalScanningProcessSize / (double)ActiveDrive.TotalBusySize * 100);
                    
                    if (TotalScanningProcessPercent > 99)
                    {
                        TotalScanningProcessPercent = 99;
                    }
                }

                // Child units come from the drive system; hidden ones are dropped unless the
                // settings show hidden folders.
                var directoryUnits = driveSystem.GetDirectories(scannedDirectoryUnit.DirectoryInfo.FullName, false);
                for (int i = 0; i < directoryUnits.Count; i++)
                {
                    if (ct.IsCancellationRequested)
                    {
                        ct.ThrowIfCancellationRequested();
                    }

                    var scannedDirectoryUnitLocal = directoryUnits[i];

                    if (!this.SettingsService.Settings.IsShowHiddenFolders && scannedDirectoryUnitLocal.DirectoryInfo.Attributes.HasFlag(FileAttributes.Hidden))
                    {
                        continue;
                    }
                    
                    if (IsMacOs)
                    {
                        var pathLenth = scannedDirectoryUnitLocal.DirectoryInfo.FullName.Length;
                        var isApp = scannedDirectoryUnitLocal.DirectoryInfo.FullName.Substring(pathLenth - 4);
                        if (isApp == ".app")
                        {
                            scannedDirectoryUnitLocal.IsOSXApp = true;
                        }
                    }

                    // The child is attached to the tree before it is walked, so it stays in the
                    // tree even if its walk fails.
                    scannedDirectoryUnit.Directories.Add(scannedDirectoryUnitLocal);

                    // Up to MAX_THREAD_COUNT children per call run on the thread pool. taskList
                    // never shrinks, so every later child is walked inline.
                    if (taskList.Count < MAX_THREAD_COUNT) {
                        var task = Task.Run(() =>
                        {
                            // The child's share divides by all subdirectories returned, including
                            // hidden ones skipped above: 33 split over 2 gives 16.5. The task
                            // lasts until the child's subtree is done, since that call waits for
                            // its own tasks.
                            Scanning(driveSystem, scannedDirectoryUnitLocal, scannedData, ct, folderPercent / directoryUnits.Count);
                        }, ct);
                        taskList.Add(task);
                    }
                    else
                    {
                        Scanning(driveSystem, scannedDirectoryUnitLocal, scannedData, ct, folderPercent / directoryUnits.Count);
                    }

                    isIteration = true;
                }
            }
            catch (Exception ex)
            {
                // ThrowIfCancellationRequested throws an OperationCanceledException carrying this
                // default message, which marks a cancellation; the shared ScannedData is then
                // disposed. Other errors are reported unless their inner exception is an access
                // denial.
                if (ex.Message == "The operation was canceled.")
                {
                    scannedData.Dispose();
                    scannedData = null;
                    GC.Collect();
                }
                else if(!(ex.InnerException is UnauthorizedAccessException))
                {
                    SentrySdk.CaptureException(ex);
                }
            }

            // In folder mode only leaf directories add their share. Convert.ToInt32 rounds half to
            // even, so a share of 16.5 adds 16.
            if (NavigationService.IsFolderMode && !isIteration)
            {
                TotalScanningProcessPercent += Convert.ToInt32(folderPercent);
            }

            // Waiting here is what makes a finished call mean a finished subtree, and
            // CalculateSize depends on that.
            Task.WaitAll(taskList.ToArray());
        }

        /// <summary>
        /// Makes a saved SMB share reachable and returns true only when its folder can be listed.
        /// It also sets networkDriveData.Path, which GetNetworkDrives uses as the drive path.
        /// </summary>
        public bool InitNetworkDrive(NetworkDriveData networkDriveData)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    DirectoryInfo networkPath = new DirectoryInfo(networkDriveData.NetworkDriveAddress);

                    // On Windows the share address itself serves as the path.
                    networkDriveData.Path = networkDriveData.NetworkDriveAddress;

                    if (!networkPath.Exists)
                    {
                        // When the share is not reachable yet, net use is run with the saved login
                        // and password. Its output is not checked; success is judged by the
                        // listing below.
                        var result = RunProcess("net", "use", networkDriveData.NetworkDriveAddress, "/user:" + networkDriveData.Login, networkDriveData.Password);

                        networkPath = new DirectoryInfo(networkDriveData.NetworkDriveAddress);

                        if (!networkPath.Exists)
                        {
                            return false;
                        }

                        try
                        {
                            // Listing throws when access is refused, and that is turned into
                            // false.
                            var directoryInfo = networkPath.GetDirectories();
                            var count = directoryInfo.Length;
                            return true;
                        }
                        catch (Exception ex)
                        {
                            SentrySdk.CaptureException(ex);
                            return false;
                        }
                    }
                    
                    try
                    {
                        var directoryInfo = networkPath.GetDirectories();
                        var count = directoryInfo.Length;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        SentrySdk.CaptureException(ex);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Errors outside the inner tries fall through to the final false.
                    SentrySdk.CaptureException(ex);
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                try
                {
                    // The first call makes a mount folder under Documents, named with the current
                    // Unix time in milliseconds, and stores it in Path so later calls reuse it.
                    if (networkDriveData.Path == null)
                    {
                        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                        var myMount = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/.jalverenMounts";
                        if (!Directory.Exists(myMount))
                        {
                            Directory.CreateDirectory(myMount);
                        }
                        networkDriveData.Path = myMount+"/jalverenNetworkDrive" + timestamp;
                    }

                    if (!Directory.Exists(networkDriveData.Path))
                    {
                        Directory.CreateDirectory(networkDriveData.Path);
                    }

                    var networkPath = new DirectoryInfo(networkDriveData.Path);

                    // An empty folder is taken as not mounted; a folder with any content is
                    // assumed already mounted, and the method returns true.
                    if (!networkPath.Exists || (networkPath.GetDirectories().Length == 0 && networkPath.GetFiles().Length == 0))
                    {
                        string? resultString = "";

                        if (networkDriveData.Login != null && networkDriveData.Password != null)
                        {
                            // Credentials go into the SMB URL; without both a login and a
                            // password, the share is mounted as guest.
                            var source = $"//{networkDriveData.Login}:{networkDriveData.Password}@{networkDriveData.NetworkDriveAddress}";
                            resultString = RunProcess("mount_smbfs", source, networkDriveData.Path);
                        }
                        else
                        {
                            resultString = RunProcess("mount_smbfs", $"//guest@{networkDriveData.NetworkDriveAddress}", networkDriveData.Path);
                        }
                        
                        networkPath = new DirectoryInfo(networkDriveData.Path);

                        // A share that mounts but is empty also counts as a failed mount. Path
                        // keeps the folder name, so a later call creates and reuses the same
                        // folder.
                        if (!networkPath.Exists || (networkPath.GetDirectories().Length == 0 && networkPath.GetFiles().Length == 0))
                        {
                            Directory.Delete(networkDriveData.Path);
                            return false;
                        }
                        
                        return true;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                try
                {
                    if (networkDriveData.Path == null)
                    {
                        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                        // Same scheme as on macOS, except that the mount folder name does not
                        // start with a dot.
                        var myMount = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/jalverenMounts";
                        if (!Directory.Exists(myMount))
                        {
                            Directory.CreateDirectory(myMount);
                        }
                        networkDriveData.Path = myMount+"/jalverenNetworkDrive" + timestamp;
                    }

                    if (!Directory.Exists(networkDriveData.Path))
                    {
                        Directory.CreateDirectory(networkDriveData.Path);
                    }
                    
                    var networkPath = new DirectoryInfo(networkDriveData.Path);
                    if (networkPath.Exists)
                    {
                        if (networkPath.GetDirectories().Length > 0 || networkPath.GetFiles().Length > 0)
                        {
                            return true;
                        }
                    }

                    if (networkDriveData.Login != null && networkDriveData.Password != null)
                    {
                        // The mount runs through pkexec, which asks for elevated rights, and the
                        // credentials are passed as cifs options.
                        RunProcess("pkexec", "mount", "-t", "cifs", "-o", $"username={networkDriveData.Login},password={networkDriveData.Password}", networkDriveData.NetworkDriveAddress, networkDriveData.Path);
                    }
                    else
                    {
                        RunProcess("pkexec", "mount", "-t", "cifs", "-o", "guest", networkDriveData.NetworkDriveAddress, networkDriveData.Path);
                    }

                    networkPath = new DirectoryInfo(networkDriveData.Path);

                    if (!networkPath.Exists || (networkPath.GetDirectories().Length == 0 && networkPath.GetFiles().Length == 0))
                    {
                        Directory.Delete(networkDriveData.Path);
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                }
            }

            // Other platforms, and any error caught above, end here.
            return false;
        }

        /// <summary>
        /// Each argument goes into ArgumentList as one argument, without shell parsing, and null
        /// arguments are skipped. Standard output is read to the end before WaitForExit, so a
        /// process that fills the pipe cannot stall the wait. Standard error is not captured.
        /// </summary>
        private static string RunProcess(string fileName, params string[] arguments)
        {
            var startInfo = new ProcessStartInfo(fileName)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            foreach (var argument in arguments)
            {
                if (argument != null)
                {
                    startInfo.ArgumentList.Add(argument);
                }
            }

            using var process = Process.Start(startInfo);
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
