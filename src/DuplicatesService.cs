/*
 * Finds duplicate files across named, persisted lists of scan paths. GetDuplicates walks each path
 * of a list through GetDataByPath, which groups files by byte size. Only sizes shared by two or
 * more files are examined further, in parallel, by a key made of size plus a hash: the checksum
 * the drive reports for cloud drive types, or an xxHash64 of three sampled segments for other
 * files. Groups that still hold two or more files are cached per path in Duplicates and merged
 * into the result. ScanProgress is updated by walking tasks, parallel hashing and drive events,
 * with progressLocker guarding the increments.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Standart.Hash.xxHash;

namespace Jalveren
{
    public class DuplicatesService
    {
        private FileTypesService FileTypesService { get; }
        private ScanningService ScanningService { get; }

        /// <summary>
        /// Cache per scanned path, mapping a group key (size followed by hash or checksum) to the
        /// files in that group. It lives only in memory, so a new service starts with nothing
        /// cached.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<DuplicatesTableDataListItem>>> Duplicates { get; set; }

        private StringFileRepository<Dictionary<string, List<string>>> ScanListRepository { get; }

        /// <summary>
        /// List title to the paths it scans; the methods below save it to the repository after each
        /// change.
        /// </summary>
        public Dictionary<string, List<string>> ScanList { get; }

        /// <summary>
        /// Caps how many size groups are hashed at the same time.
        /// </summary>
        private int MaxThreadsCount { get; } = 5;

        public double ScanProgress { get; set; }

        /// <summary>
        /// Guards the += updates to ScanProgress made from several threads at once.
        /// </summary>
        private object progressLocker = new object();

        public bool AddList(string title)
        {
            if (ScanList.ContainsKey(title)) return false;
            ScanList.Add(title, new List<string>());
            ScanListRepository.Save(ScanList);
            return true;
        }
        
        /// <summary>
        /// Moves the same path list under the new title. It fails without change when the old title
        /// is missing or the new one is taken, so two lists never merge.
        /// </summary>
        public bool UpdateList(string oldTitle, string newTitle)
        {
            if (!ScanList.ContainsKey(oldTitle)) return false;
            if (ScanList.ContainsKey(newTitle)) return false;
            
            ScanList.Add(newTitle, ScanList[oldTitle]);
            ScanList.Remove(oldTitle);
            ScanListRepository.Save(ScanList);
            return true;
        }

        /// <summary>
        /// A missing title is ignored, but the lists are saved either way.
        /// </summary>
        public void RemoveList(string title)
        {
            ScanList.Remove(title);
            ScanListRepository.Save(ScanList);
        }

        /// <summary>
        /// Creates the list when the title is missing; a path already in the list is ignored
        /// without a save.
        /// </summary>
        public void AddToList(string title, string path)
        {
            if (!ScanList.ContainsKey(title)) ScanList[title] = new List<string>();
            if (ScanList[title].Contains(path)) return;

            ScanList[title].Add(path);
            ScanListRepository.Save(ScanList);
        }

        public void RemoveFromList(string title, string path)
        {
            if (!ScanList.ContainsKey(title)) return;

            ScanList[title].Remove(path);
            ScanListRepository.Save(ScanList);
        }

        public DuplicatesService(FileTypesService fileTypesService, ScanningService scanningService)
        {
            FileTypesService = fileTypesService;
            ScanningService = scanningService;

            Duplicates = new Dictionary<string, Dictionary<string, List<DuplicatesTableDataListItem>>>();

            ScanListRepository =
                new StringFileRepository<Dictionary<string, List<string>>>("duplicates.dat", true);
            ScanList = ScanListRepository.Load() ?? new Dictionary<string, List<string>>();
            
            // With no saved lists, seeds one list under a translated title holding the Path of
            // every local drive. It is not saved until a later change to the lists.
            if (ScanList.Count == 0)
            {
                var drives = scanningService.GetDrives(false);

                ScanList[TranslateService.GetTranslate("duplicatesYourDrives")] =
                    new List<string>();

                foreach (var drive in drives)
                {
                    ScanList[TranslateService.GetTranslate("duplicatesYourDrives")]
                        .Add(drive.Path);
                }
            }
        }

        /// <summary>
        /// Recursively lists path and returns its files grouped by byte length, each described with
        /// drive name, metadata and a type name. percent is the share of ScanProgress this
        /// directory owns; it is split evenly among subdirectories and added only by directories
        /// that have none. Example: a share of 50 over two subdirectories, one a leaf and one
        /// holding five leaves, adds 25 for the first and 5 for each of the five.
        /// </summary>
        private Dictionary<long, List<DuplicatesTableDataListItem>> GetDataByPath(
            DriveSystem driveSystem,
            string path,
            CancellationToken ct,
            double percent,
            bool async = false
        )
        {
            // Throws OperationCanceledException before listing when cancellation has been
            // requested.
            if (ct.IsCancellationRequested)
            {
                ct.ThrowIfCancellationRequested();
            }

            var response = new Dictionary<long, List<DuplicatesTableDataListItem>>();

            var files = driveSystem.GetFiles(path);
            var directories = driveSystem.GetDirectories(path, false);

            foreach (var file in files)
            {
                if (!response.ContainsKey(file.File.Length))
                {
                    response[file.File.Length] = new List<DuplicatesTableDataListItem>();
                }

                var fileDescriptor = new DuplicatesTableDataListItem()
                {
                    Drive = driveSystem.DriveName,
                    Path = file.File.FullName,
                    Name = file.File.Name,
                    Extension = this.FileTypesService.TypeNames[FileTypesCategory.Other],
                    Size = file.File.Length,
                    Date = file.File.LastWriteTime,
                    ExternalId = file.File.ExternalId,
                    Checksum = file.File.Checksum,
                    Link = file.File.Link
                };

                // Type name defaults to Other and becomes the name of the first category whose
                // extension list holds the file's extension exactly.
                foreach (var typeInfo in this.FileTypesService.FileTypesData.TypeInfos)
                {
                    var extension = typeInfo.Value.FirstOrDefault(i => i == file.File.Extension);
                    if (extension != null)
                    {
                        fileDescriptor.Extension = this.FileTypesService.TypeNames[typeInfo.Key];
                        break;
                    }
                }

                response[file.File.Length].Add(fileDescriptor);
            }

            var tasks = new List<Task>();

            // Each subdirectory is scanned in its own task. With async, all tasks start before any
            // is awaited; otherwise each is awaited as soon as it starts, so the walk is
            // sequential. Only the top call passes async, so only the first level runs in
            // parallel.
            foreach (var directory in directories)
            {
                var task = new Task(() =>
                {
                    try
                    {
                        var data = GetDataByPath(driveSystem, directory.DirectoryInfo.FullName, ct,
                            percent / directories.Count);
                        // Tasks of one call may merge at the same time, so the shared response is
                        // locked. Lists for a length already present are appended; others are
                        // taken over as they are.
                        lock (response)
                        {
                            foreach (var item in data)
                            {
                                if (response.ContainsKey(item.Key))
                                {
                                    response[item.Key].AddRange(item.Value);
                                }
                                else
                                {
                                    response[item.Key] = item.Value;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from a subdirectory is reported and that subdirectory's
                        // files are left out; the rest of the walk continues.
                        Sentry.SentrySdk.CaptureException(e);
                    }
                });
                task.Start();

                if (async)
                {
                    tasks.Add(task);
                }
                else
                {
                    task.Wait();
                }
            }

            // Only leaf directories add their share, so nested shares are not counted twice.
            if (directories.Count == 0)
            {
                lock (progressLocker) ScanProgress += percent;
            }

            if (async)
            {
                Task.WaitAll(tasks.ToArray());
                GC.Collect();
            }

            return response;
        }

        /// <summary>
        /// Get duplicates data from the list.
        /// </summary>
        public Dictionary<string, List<DuplicatesTableDataListItem>> GetDuplicates(string listItem, bool reScan, CancellationToken ct)
        {
            // Throws KeyNotFoundException for an unknown list title. Without reScan, paths already
            // cached are answered from Duplicates and only the rest are scanned; with reScan every
            // path is scanned again.
            ScanProgress = 0;

            var response = new Dictionary<string, List<DuplicatesTableDataListItem>>();

            // Works on a copy, so removing answered paths leaves the stored list untouched.
            var scanList = ScanList[listItem].GetRange(0, ScanList[listItem].Count);
            if (!reScan)
            {
                for (var i = 0; i < scanList.Count; i++)
                {
                    if (Duplicates.ContainsKey(scanList[i]))
                    {
                        foreach (var item in Duplicates[scanList[i]])
                        {
                            try
                            {
                                // A key already in the response gets a new concatenated list, so
                                // merging never alters cached lists; otherwise the cached list
                                // itself is placed in the response.
                                response[item.Key] = response.TryGetValue(item.Key, out var group) ? group.Concat(item.Value).ToList() : item.Value;
                            }
                            catch (Exception e)
                            {
                                Sentry.SentrySdk.CaptureException(e);
                            }
                        }

                        // Removing at i and stepping back keeps the next path from being skipped;
                        // the paths left over are the ones that need a scan.
                        scanList.Remove(scanList[i]);
                        i--;
                    }
                }
            }

            // Returns early when every path was answered from the cache, with ScanProgress left at
            // 0.
            if (scanList.Count == 0) return response;
            // Drops the cached groups of paths in this list so they are rebuilt below.
            if (reScan)
            {
                for (var i = 0; i < scanList.Count; i++)
                {
                    if (Duplicates.ContainsKey(scanList[i]))
                    {
                        Duplicates[scanList[i]].Clear();
                        Duplicates[scanList[i]] = null!;
                        Duplicates.Remove(scanList[i]);
                    }
                }
            }

            var scanListIndex = 0;
            foreach (var scanListItem in scanList)
            {
                var driveSystem = DriveSystem.Initialize(null);
                driveSystem.DriveName = scanListItem;
                var networkDrive =
                    ScanningService.GetNetworkDrives(false).Find(drive => drive.Name == scanListItem);
                // Only the cloud drive types listed use the matching network drive's own system;
                // other paths keep the system made above, with DriveName set to the path.
                if (networkDrive != null)
                {
                    if (networkDrive.NetworkDriveInfo.Type == NetworkDriveDataType.GoogleDrive ||
                        networkDrive.NetworkDriveInfo.Type == NetworkDriveDataType.Gmail ||
                        networkDrive.NetworkDriveInfo.Type == NetworkDriveDataType.GooglePhotos ||
                        networkDrive.NetworkDriveInfo.Type == NetworkDriveDataType.OneDrive ||
                        networkDrive.NetworkDriveInfo.Type == NetworkDriveDataType.Dropbox ||
                        networkDrive.NetworkDriveInfo.Type == NetworkDriveDataType.Amazon)
                    {
                        driveSystem = networkDrive.DriveSystem;
                    }
                }

                driveSystem.OnUpdateScanProgress += (double percent) =>
                {
                    this.ScanProgress = (100 / scanList.Count) * scanListIndex + (percent / scanList.Count);
                };

                // Half of this path's share of progress goes to the walk and the other half to
                // hashing below; with 2 paths, the walk owns 25 and hashing owns 25.
                var sizeGroupList = GetDataByPath(driveSystem, scanListItem, ct, 100d / scanList.Count / 2d, true);

                var sizeDuplicates = new Dictionary<long, List<DuplicatesTableDataListItem>>();
                // Sizes held by a single file cannot have a duplicate, so they are dropped before
                // any hashing.
                foreach (var item in sizeGroupList)
                {
                    if (item.Value.Count > 1)
                    {
                        sizeDuplicates[item.Key] = item.Value;
                    }
                }

                var hashDuplicates = new ConcurrentDictionary<string, List<DuplicatesTableDataListItem>>();

                // Each iteration handles one size group, with up to MaxThreadsCount running at
                // once. A cancelled token stops new iterations with OperationCanceledException.
                Parallel.For(0, sizeDuplicates.Count, new ParallelOptions()
                    {
                        MaxDegreeOfParallelism = MaxThreadsCount,
                        CancellationToken = ct
                    },
                    i =>
                    {
                        var localHashDuplicates = new Dictionary<string, List<DuplicatesTableDataListItem>>();
                        // The key list is rebuilt in each iteration. sizeDuplicates is not changed
                        // during the loop, so index i maps to the same size group every time.
                        var keys = sizeDuplicates.Keys.ToList();
                        for (var j = 0; j < sizeDuplicates[keys[i]].Count; j++)
                        {
                            try
                            {
                                var file = sizeDuplicates[keys[i]][j];
                                // For these drive types, the checksum the drive reports is used as
                                // the file's hash, and files without one are left out.
                                if (driveSystem.GetType() == typeof(GoogleDriveSystem) ||
                                    driveSystem.GetType() == typeof(GmailSystem) ||
                                    driveSystem.GetType() == typeof(GooglePhotosSystem) ||
                                    driveSystem.GetType() == typeof(OneDriveSystem) ||
                                    driveSystem.GetType() == typeof(DropboxSystem) ||
                                    driveSystem.GetType() == typeof(AmazonSystem))
                                {
                                    if (file.Checksum == null) continue;

                                    // The key is size followed by checksum as one string; for
                                    // example, 1024 and "ab12" give "1024ab12".
                                    if (!localHashDuplicates.ContainsKey(file.Size + file.Checksum))
                                    {
                                        localHashDuplicates[file.Size + file.Checksum] =
                                            new List<DuplicatesTableDataListItem>();
                                    }

                                    localHashDuplicates[file.Size + file.Checksum].Add(file);
                                }
                                else
                                {
                                    using FileStream fileStream = File.OpenRead(file.Path);

                                    // Empty files are skipped and never reported as duplicates.
                                    if (fileStream.Length == 0)
                                    {
                                        fileStream.Close();
                                        fileStream.Dispose();
                                        continue;
                                    }

                                    // Hashes only three samples: the start, middle and end, each
                                    // 1% of the file, or the whole file when 1% is 128 bytes or
                                    // less. For example, a 1,000,000-byte file uses 10,000-byte
                                    // samples at offsets 0, 495,000 and 990,000, read one after
                                    // another into a buffer of three samples; the stream is moved
                                    // to each sample before it is read.
                                    var fileSegmentSize = fileStream.Length / 100 > 128
                                        ? (int) (fileStream.Length / 100)
                                        : (int) fileStream.Length;

                                    var hashBytes = new byte[3 * fileSegmentSize];

                                    fileStream.Read(hashBytes, 0, fileSegmentSize);

                                    if (fileStream.Length - fileSegmentSize > 0)
                                    {
                                        fileStream.Seek(fileStream.Length - fileSegmentSize, SeekOrigin.Begin);
                                        fileStream.Read(hashBytes, fileSegmentSize, fileSegmentSize);
                                    }

                                    if ((fileStream.Length / 2) - (fileSegmentSize / 2) > 0)
                                    {
                                        fileStream.Seek(fileStream.Length / 2 - fileSegmentSize / 2, SeekOrigin.Begin);
                                        fileStream.Read(hashBytes, 2 * fileSegmentSize, fileSegmentSize);
                                    }

                                    fileStream.Close();
                                    fileStream.Dispose();

                                    // The whole buffer is hashed, including samples that were never
                                    // read and stay zero. This is consistent for files of the same
                                    // length, and only same-length files are compared.
                                    var hash = xxHash64.ComputeHash(hashBytes, hashBytes.Length).ToString();

                                    if (!localHashDuplicates.ContainsKey(file.Size + hash))
                                    {
                                        localHashDuplicates[file.Size + hash] = new List<DuplicatesTableDataListItem>();
                                    }

                                    localHashDuplicates[file.Size + hash].Add(file);
                                }
                            }
                            catch (Exception e)
                            {
                                Sentry.SentrySdk.CaptureException(e);
                            }
                        }

                        // Only groups of two or more files are copied into the shared result.
                        foreach (var item in localHashDuplicates)
                        {
                            if (item.Value.Count > 1)
                            {
                                hashDuplicates.TryAdd(item.Key, item.Value);
                            }
                        }

                        localHashDuplicates.Clear();
                        // Each group adds an equal part of the hashing half. Example: 2 paths and
                        // 10 size groups add 100 / 2 / 2 / 10 = 2.5 each, 25 in total.
                        lock (progressLocker) this.ScanProgress += 100d / scanList.Count / 2d / sizeDuplicates.Count;
                    });
                
                // With no size groups the loop body never runs, so the whole hashing half is added
                // here.
                if (sizeDuplicates.Count == 0)
                {
                    this.ScanProgress += 100d / scanList.Count / 2d;
                }

                // Caches this path's groups as a plain dictionary before the working collections
                // are cleared.
                Duplicates[scanListItem] = hashDuplicates.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                sizeGroupList.Clear();
                sizeDuplicates.Clear();
                hashDuplicates.Clear();

                scanListIndex += 1;
                GC.Collect();
            }

            // Merges the newly scanned paths into the response the same way as the cached ones
            // above.
            for (var i = 0; i < scanList.Count; i++)
            {
                if (Duplicates.ContainsKey(scanList[i]))
                {
                    foreach (var item in Duplicates[scanList[i]])
                    {
                        try
                        {
                            response[item.Key] = response.TryGetValue(item.Key, out var group) ? group.Concat(item.Value).ToList() : item.Value;
                        }
                        catch (Exception e)
                        {
                            Sentry.SentrySdk.CaptureException(e);
                        }
                    }

                    scanList.Remove(scanList[i]);
                    i--;
                }
            }

            scanList.Clear();
            return response;
        }

        /// <summary>
        /// True only when the list has at least one path and every path is in the cache. An empty
        /// list returns false, and an unknown title throws KeyNotFoundException.
        /// </summary>
        public bool CheckIsScanned(string listItem)
        {
            var scanList = ScanList[listItem].GetRange(0, ScanList[listItem].Count);
            if (scanList.Count == 0) return false;

            for (var i = 0; i < scanList.Count; i++)
            {
                if (Duplicates.ContainsKey(scanList[i]))
                {
                    scanList.Remove(scanList[i]);
                    i--;
                }
            }

            if (scanList.Count == 0)
            {
                return true;
            }

            return false;
        }
    }
}
