/*
 * Connects to a user's OneDrive through MSAL and the Microsoft Graph SDK, then lists folders and
 * files, reads, uploads, creates folders and deletes items. Initialize builds the MSAL client,
 * GetAccessToken signs in and builds the Graph client, and Init then loads Drive, whose quota
 * scales the scan progress; listings fail until all three have run in that order. Requests made
 * through Client pass through AuthenticateRequestAsync, which renews the token near expiry and
 * sets the bearer header. The first listing call scans the whole drive into DriveData, a tree of
 * drive items. Later lookups walk that cached tree one path segment at a time, and CreateFolder
 * appends new folders to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Jalveren.OldCode;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Sentry;
using File = System.IO.File;

namespace Jalveren
{
    /// <summary>
    /// The constructor is private, so instances come only from Initialize, which sets up the MSAL
    /// client that every token call needs.
    /// </summary>
    public class OneDriveSystem: DriveSystem
    {
        private IPublicClientApplication MsalClient;                                                                        // Msal client
        public IAccount  UserAccount;                                                                                       // User account from msal
        private GraphServiceClient Client;                                                                                  // Graph API client

        /// <summary>
        /// Holds the latest token result, and UpdateAccessToken compares its ExpiresOn with the
        /// clock. It is dereferenced without a null check, so a token must have been acquired
        /// before any Graph request is sent.
        /// </summary>
        private AuthenticationResult AuthenticationResult;
        public Drive Drive { get; set; }
        /// <summary>
        /// Holds the root's children. Each folder's Children list is filled in place by the
        /// recursive scan. It is null until the first GetData call; after that it is reused, and
        /// CreateFolder adds new folders to it.
        /// </summary>
        private List<DriveItem> DriveData;
        /// <summary>
        /// Counts the folder scans started on pool tasks. It is raised before each task starts and
        /// lowered by the same amount once that parent's WaitAll returns.
        /// </summary>
        private int ScanningThreads;
        /// <summary>
        /// Holds the bytes of files counted so far in the current scan. Parallel branches add to it
        /// with Interlocked, and it is divided by the drive's used quota to give the progress
        /// percentage.
        /// </summary>
        private long ScanningSize;
        /// <summary>
        /// Every token request asks for these scopes. offline_access yields a refresh token, which
        /// lets the silent calls renew access without prompting the user again.
        /// </summary>
        private string[] Scopes = { "Files.ReadWrite.All", "offline_access", "User.Read" };

        public static string ExternalLink { get; set; } = "https://onedrive.live.com/";
        public delegate void AuthDataHandler(bool status);//Создаем делегат
        /// <summary>
        /// Raised with true once the device code is available, after UserCode and VerificationUri
        /// are set. Raised with false when device-code sign-in throws. True means the code can be
        /// shown, not that sign-in has finished.
        /// </summary>
        public event AuthDataHandler NotifyAuthData;//Создаем событие

        /// <summary>
        /// Filled by the device-code callback just before NotifyAuthData(true), so handlers can
        /// read them to prompt the user.
        /// </summary>
        public string UserCode { get; set; } = "";
        public string VerificationUri { get; set; } = "";
        
        /// <summary>
        /// The bearer value sent with every Graph request. It is replaced each time a token is
        /// acquired or refreshed.
        /// </summary>
        private string accessToken = "";
        private OneDriveSystem()
        {
          
        }
        /// <summary>
        /// driveName is kept as given, including any "onedrive:" prefix. The prefix is stripped
        /// only when comparing against cached account usernames. The "consumers" tenant limits
        /// sign-in to personal Microsoft accounts.
        /// </summary>
        public static OneDriveSystem Initialize(string driveName = null)
        {
            var system = new OneDriveSystem();                                                                                               // Instance current class   
            system.DriveName = driveName;
            system.MsalClient = PublicClientApplicationBuilder                                                                  // Build msal client
                .Create("YOUR_CLIENT_ID")
                .WithTenantId("consumers")
                .Build();
            GraphTokenCache.EnableSerialization(system.MsalClient.UserTokenCache);
            return system;
        }

        /// <summary>
        /// Get the base information about the current drive
        /// </summary>
        public async Task Init()
        {
            // Client must already be set by a successful GetAccessToken. Drive.Quota.Used is the
            // divisor for scan progress in GetData and GetFolderItems.
            Drive = await Client!.Me.Drive.Request().GetAsync();
        }
        /// <summary>
        /// Get full user access token
        /// </summary>
        /// <returns></returns>
        public async Task GetAccessToken()
        {
            // With a DriveName, only silent sign-in for a matching cached account is tried. The
            // device-code flow below runs only when DriveName is null or the silent call throws
            // MsalUiRequiredException while UserAccount is still null.
            if (DriveName != null)
            {
                try
                {
                    var accounts = await MsalClient.GetAccountsAsync();
                    // The prefix is stripped before matching, so "onedrive:name" is compared
                    // against the cached username "name".
                    var userAccount = accounts.FirstOrDefault(item => item.Username == DriveName.Replace("onedrive:",""));

                    if (userAccount != null)
                    {
                        var result = MsalClient
                            .AcquireTokenSilent(Scopes, userAccount)
                            .ExecuteAsync();
                        // This await throws MsalUiRequiredException when the cached account needs
                        // interaction; that exception is caught below.
                        AuthenticationResult = await result;
                        UserAccount = AuthenticationResult.Account;
                        accessToken = AuthenticationResult.AccessToken;

                        try
                        {
                            // The delegate provider makes the Graph client call
                            // AuthenticateRequestAsync before each request, so the token is
                            // checked and attached per call.
                            Client = new GraphServiceClient("https://graph.microsoft.com/v1.0",
                                new DelegateAuthenticationProvider(AuthenticateRequestAsync), 
                                httpProvider: null);
                            return;
                        }
                        catch (Exception exception)
                        {
                            SentrySdk.CaptureException(exception);
                            return;
                        }
                    }
                    else
                    {
                        // No cached account matches the drive name, so the method ends without a
                        // prompt and Client stays unset.
                        return;
                    }
                }
                catch (MsalUiRequiredException exception)
                {
                    // After logging, control falls through to the device-code flow, provided no
                    // account has been set yet.
                    SentrySdk.CaptureException(exception);
                }

            }
            // This branch is also reached directly when DriveName is null, the first sign-in for a
            // new drive.
            if (UserAccount == null)
            {
                try
                {
                    // The callback fires as soon as the service issues a code. ExecuteAsync keeps
                    // waiting until the user completes sign-in at the verification page, or the
                    // flow fails.
                    AuthenticationResult = await MsalClient.AcquireTokenWithDeviceCode(Scopes, callback =>
                    {
                        UserCode = callback.UserCode;
                        VerificationUri = callback.VerificationUrl;
                        Console.WriteLine(callback.Message);
                        NotifyAuthData?.Invoke(true);
                        // MSAL expects the callback to return a Task; a completed one lets the
                        // flow continue polling.
                        return Task.FromResult(0);
                    }).ExecuteAsync();

                    UserAccount = AuthenticationResult.Account;
                    accessToken = AuthenticationResult.AccessToken;
                    try
                    {

                        Client = new GraphServiceClient("https://graph.microsoft.com/v1.0",
                            new DelegateAuthenticationProvider(AuthenticateRequestAsync), httpProvider: null);
                        return;
                    }
                    catch (Exception exception)
                    {
                        SentrySdk.CaptureException(exception);
                        return;
                    }
                }
                catch (Exception exception)
                {
                    // Any failure here, including the user never finishing device sign-in, leaves
                    // Client unset and reports false to listeners.
                    SentrySdk.CaptureException(exception);
                    Console.WriteLine("Error getting access token: "+exception.Message);
                    NotifyAuthData?.Invoke(false);
                }
            }
        }
        /// <summary>
        /// Update access token if expires
        /// </summary>
        /// <returns></returns>
        public async Task UpdateAccessToken()
        {
            // If there is only 10 minutes left before the token expires, refresh it.
            if (AuthenticationResult.ExpiresOn.UtcDateTime < DateTime.UtcNow.AddMinutes(10))
            {
                var accounts = await MsalClient.GetAccountsAsync();
                // Prefers the drive name with its prefix removed, and otherwise falls back to the
                // username of the account signed in earlier.
                var userAccount = accounts.FirstOrDefault(item => item.Username == (DriveName?.Replace("onedrive:","") ?? UserAccount?.Username));

                // If no cached account matches DriveName (or, signed in by device code with no
                // DriveName, the signed-in user), the old token is kept unchanged.
                if (userAccount != null)
                {
                    var result = MsalClient
                        .AcquireTokenSilent(Scopes, userAccount)
                        .ExecuteAsync();
                  
                    // A failed silent refresh throws out of this method, and so out of
                    // AuthenticateRequestAsync, failing the Graph request that triggered it.
                    var authentication = await result;
                    AuthenticationResult = authentication;
                    UserAccount = authentication.Account;
                    accessToken = authentication.AccessToken;
                }
            }
        }
        /// <summary>
        /// Get last access token for graph api 
        /// </summary>
        /// <param name="requestMessage"></param>
        /// <returns></returns>
        private async Task AuthenticateRequestAsync(HttpRequestMessage requestMessage)
        {
            // Runs before every request. A token expiring in 7 minutes is renewed first, because 7
            // is under the 10-minute margin; one expiring in 30 minutes is reused.
            await UpdateAccessToken();
            // Append the access token to the request.
            requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("bearer", accessToken);
            
            // A fixed SampleID header is added to every request alongside the bearer token.
            requestMessage.Headers.Add("SampleID", "uwp-csharp-apibrowser-sample");
            await Task.FromResult<object>(null);
        }

        /// <summary>
        /// Get all data for every path ( root folder )
        /// </summary>
        /// <returns></returns>
        private async Task<List<DriveItem>> GetData()
        {
            // Once a scan has finished, every listing is served from memory, so changes made to
            // the drive outside this instance are not seen.
            if (this.DriveData != null)
            {
                return this.DriveData;
            }
            else
            {
                // Progress restarts from zero for the fresh scan.
                this.ScanningSize = 0;
                var data = await Client.Me.Drive.Root.Children.Request().GetAsync();

                this.DriveData = data.ToList();
                foreach (var item in this.DriveData)
                {
                    if (item.Folder != null)
                    {
                        // Top-level folders are scanned one after another; parallelism starts
                        // inside GetFolderItems.
                        await GetFolderItems(item);
                    }
                    else
                    {
                        ScanningSize += item.Size ?? 0;
                        // Progress is scanned bytes over used quota times 100; for example, 250 MB
                        // counted of 1000 MB used reports 25. A missing Used value is replaced by
                        // 1.
                        OnUpdateScanProgress?.Invoke((ScanningSize / (double)(Drive.Quota.Used ?? 1)) * 100);
                    }
                }
                return this.DriveData;
            }
        }
        /// <summary>
        /// For every folder scanning folder how depth ( function cals herself ) 
        /// </summary>
        /// <param name="folder"></param>
        private async Task GetFolderItems(DriveItem folder)
        {
            try
            {
                var scanningTasks = new List<Task>();
                // Children is stored on the folder item itself, which builds the tree in place
                // that the path walks later read.
                folder.Children = await Client.Me.Drive.Items[folder.Id].Children.Request().GetAsync();

                if (folder.Children != null)
                {
                    foreach (var item in folder.Children)
                    {
                        if (item.Folder != null)
                        {
                            // Subfolders get their own pool task while the counter is below 50.
                            // Past that limit they are scanned inline on the current task.
                            if (this.ScanningThreads < 50)
                            {
                                Interlocked.Increment(ref this.ScanningThreads);
                                var scanning = Task.Run(async () =>
                                {
                                    await GetFolderItems(item);
                                });
                                scanningTasks.Add(scanning);
                            }
                            else
                            {
                                await GetFolderItems(item);
                            }
                        }
                        else
                        {
                            // Interlocked is used because sibling tasks add to the shared total at
                            // the same time.
                            Interlocked.Add(ref this.ScanningSize, item.Size ?? 0);
                            OnUpdateScanProgress?.Invoke((this.ScanningSize /  (double)(Drive.Quota.Used ?? 1)) * 100);
                        }
                    }
                    // Blocks until every child task of this folder has finished, so when the
                    // method returns the whole subtree is loaded. The counter is then lowered by
                    // the number of tasks started here.
                    Task.WaitAll(scanningTasks.ToArray());
                    Interlocked.Add(ref this.ScanningThreads, -scanningTasks.Count);
                }
            }
            catch (Exception e)
            {
                // A failure is logged and swallowed. The folder keeps whatever Children it had,
                // possibly null, which the directory and file walks turn into an empty list.
                SentrySdk.CaptureException(e);
                Console.WriteLine("OneDrive SCANNING ERROR!!!");
            }
        }
        /// <summary>
        /// Find drive item by path ( object in array )
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private DriveItem GetDriveItemByPath(string path)
        {
            // Blocks on GetData; the first call anywhere triggers the full drive scan.
            var data = GetData().Result;

            // Segment 0 is skipped because level starts at 1. For "onedrive:x/Docs/a.txt", "Docs"
            // is matched at the root (2 < 2 is false, so the walk descends), then "a.txt" is
            // matched one level down (2 < 3 is true), and that item is returned.
            var pathData = path.Split('/');
            var level = 1;
            var currentIndex = 0;
            var currentData = data;
            // Stays a blank item, with no Id, whenever the path is not found.
            var driveItem = new DriveItem();
            
            try
            {
                // The loop exits only by matching the last segment. A missing segment pushes the
                // index past the end of the list, and the catch below returns the blank item.
                while (true)
                {

                    if (currentData[currentIndex].Name == pathData[level])
                    {
                        if (pathData.Length - 1 < level + 1)
                        {
                            driveItem = currentData[currentIndex];
                            break;
                        }
                        else
                        {
                            currentData = currentData[currentIndex].Children.ToList();
                            level++;
                            currentIndex = 0;
                        }
                    }
                    else
                    {
                        currentIndex++;
                    }
                }

                return driveItem;
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                return driveItem;
            }
        }

        /// <summary>
        /// Get all directories by 3d array where directories stored
        /// </summary>
        /// <param name="data"></param>
        /// <param name="path"></param>
        /// <param name="isRootDirectory"></param>
        /// <returns></returns>
        private List<ScannedDirectoryUnit> GetDirectoriesForFolder(List<DriveItem> data, string path, bool isRootDirectory = false)
        {
            // Only items with a Folder facet are kept. FullName appends the name to the given
            // path, so folder "Sub" under "onedrive:x/Docs" becomes "onedrive:x/Docs/Sub". A
            // missing modified time becomes DateTime's default.
            var scannedData = new List<ScannedDirectoryUnit>();

            foreach (var item in data)
            {
                if (item.Folder != null)
                {
                    scannedData.Add(new ScannedDirectoryUnit
                    {
                        DirectoryInfo = new DirectoryInfoData
                        {
                            Name = item.Name,
                            FullName = path + "/" + item.Name,
                            Attributes = FileAttributes.Normal,
                            LastWriteTime = item.LastModifiedDateTime?.UtcDateTime ?? default,
                            ExternalId = item.Id,
                            Link = item.WebUrl
                        }
                    });
                }

            }

            return scannedData;
        }
        /// <summary>
        /// Get all directors by path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isRootDirectory"></param>
        /// <returns></returns>
        public override List<ScannedDirectoryUnit> GetDirectories(string path, bool isRootDirectory = false)
        {
            var scannedData = new List<ScannedDirectoryUnit>();
            try
            {
                var data = GetData().Result;
                var pathData = path.Split('/');

                // The root list is used when the flag is set, when the path equals the drive name,
                // or when the path is empty. Otherwise the walk starts at segment 1, skipping the
                // drive-name segment.
                if (isRootDirectory || path == DriveName || string.IsNullOrEmpty(path))
                {
                    scannedData = GetDirectoriesForFolder(data, path, isRootDirectory);
                }
                else if (pathData.Length > 1)
                {
                    var level = 1;
                    var currentData = data;
                    var currentIndex = 0;
                    while (true)
                    {
                        // Only folders can match a segment, so a file with the same name is passed
                        // over.
                        if (currentData[currentIndex].Folder != null && currentData[currentIndex].Name == pathData[level])
                        {
                            if (currentData[currentIndex].Children != null)
                                currentData = currentData[currentIndex].Children.ToList();
                            else
                                currentData = new List<DriveItem>();
                            level++;
                            currentIndex = 0;

                            // The walk stops early at an empty level, and
                            // GetDirectoriesForFolder then returns nothing.
                            if (pathData.Length - 1 >= level && currentData != null && currentData.Count != 0)
                                continue;

                            break;
                        }
                        currentIndex++;
                    }
                    // A segment that is never matched runs the index past the list, and the
                    // resulting exception leaves the list empty.
                    scannedData = GetDirectoriesForFolder(currentData, path);
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
            return scannedData;
        }
        /// <summary>
        /// Get all files for folder with given path
        /// </summary>
        /// <param name="data"></param>
        /// <param name="path"></param>
        /// <param name="isRootDirectory"></param>
        private List<ScannedFileUnit> GetFilesForFolder(List<DriveItem> data, string path, bool isRootDirectory = false)
        {
            var scannedData = new List<ScannedFileUnit>();                                                                      // Last response

            foreach (var item in data)                                                                                          // Scan every item
            {
                if (item.File != null)                                                                                   // Check if item is a file
                {
                    scannedData.Add(new ScannedFileUnit                                                                    // Add file data to response 
                    {
                        File = new FileInfoData
                        {
                           
                            Name = item.Name,
                            FullName = path + "/" +item.Name,
                            Extension = Path.GetExtension(item.Name),
                            Length = item.Size ?? 0,
                            Attributes = System.IO.FileAttributes.Normal,
                            LastWriteTime = item.LastModifiedDateTime?.UtcDateTime ?? default,
                            ExternalId = item.Id,
                            Checksum = item.File.Hashes.Sha1Hash,
                            Link = item.WebUrl
                        }
                    });
                }
            }

            return scannedData;                                                                                                 // Get response
        }
        /// <summary>
        /// Get all files
        /// </summary>
        /// <param name="path"></param>
        /// <returns>File List</returns>
        public override List<ScannedFileUnit> GetFiles(string path)
        {
            var scannedData = new List<ScannedFileUnit>();
            try
            {
                var data = GetData().Result;
                var pathData = path.Split('/');

                // A path with no "/", such as a bare drive name or an empty string, lists the
                // root's files.
                if (pathData.Length == 1)
                {
                    scannedData = GetFilesForFolder(data, path, true);
                }
                else if (pathData.Length > 1)
                {
                    var level = 1;
                    var currentData = data;
                    var currentIndex = 0;
                    // The loop is bounded by the list length. If a segment is not found, no files
                    // are returned.
                    while (currentIndex < currentData.Count)
                    {
                        if (currentData[currentIndex].Folder != null && currentData[currentIndex].Name == pathData[level])
                        {
                            if (currentData[currentIndex].Children != null)
                                currentData = currentData[currentIndex].Children.ToList();
                            else
                                currentData = new List<DriveItem>();
                            level++;
                            currentIndex = 0;
                            if (pathData.Length - 1 >= level)
                                continue;
                            break;
                        }
                        currentIndex++;
                    }
                    // level equals the segment count only when every segment matched. For
                    // "onedrive:x/Docs", matching "Docs" makes level 2, which equals 2, so Docs'
                    // files are listed.
                    if (level == pathData.Length)
                        scannedData = GetFilesForFolder(currentData, path);
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
            return scannedData;
        }
        /// <summary>
        /// Remove From OneDrive Storage drive item by path
        /// </summary>
        /// <param name="path"></param>
        public override void Remove(string path)
        {
            // Deletion runs on a pool task and the method returns at once, so callers cannot see
            // whether it succeeded. The cached tree is left as it was, so this instance's listings
            // still include the item.
            Task.Run(async () =>
            {

                var driveItem = GetDriveItemByPath(path);
                // A path that is not found gives an item with no id, and nothing to delete.
                if (driveItem.Id != null)
                    await Client.Me.Drive.Items[driveItem.Id].Request().DeleteAsync();
            });
        }
        /// <summary>
        /// Create folder in OneDrive Storage by path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public override bool CreateFolder(string path)
        {
            DriveItem createdFolder = null;
            // The listing is loaded first, so the new folder joins it instead of starting a cache
            // that holds nothing else.
            GetData().Wait();

            var pathData = path.Split("/");

            // The last segment names the new folder. The earlier segments are read relative to the
            // drive root, with no drive-name segment skipped.
            var folderName = pathData[pathData.Length - 1];

            var folderDriveItem = new DriveItem
            {
                Name = folderName,
                Folder = new Folder
                {

                },
            };
            if (pathData.Length > 1)
            {
                // For "Docs/New" this gives "/drive/root:/Docs". A cached folder matches when its
                // URL-decoded parent path plus "/" plus its name equals that string, as with
                // parent "/drive/root:" and name "Docs".
                var parentPath = "/drive/root:/" + string.Join("/", pathData[..^1]);

                var parentDriveItem = DriveData.SingleOrDefault(item => item.Folder != null && item.ParentReference != null &&
                                                                      parentPath.Equals(HttpUtility.UrlDecode(item.ParentReference.Path + "/" + item.Name)));

                // When no top-level cached folder matches, createdFolder stays null and the method
                // returns false.
                if (parentDriveItem != null)
                {

                    createdFolder = Client.Me.Drive.Items[parentDriveItem.Id]
                        .Children
                        .Request()
                        .AddAsync(folderDriveItem).Result;


                }
            }
            else
            {
                // A single-segment path creates the folder directly under the drive root.
                createdFolder = Client.Me.Drive.Root
                   .Children
                   .Request()
                   .AddAsync(folderDriveItem).Result;
            }

            // Success is judged only by the service returning an item with an Id.
            if (createdFolder == null || string.IsNullOrEmpty(createdFolder.Id))
            {
                return false;
            }

            // The new folder joins the top-level list. Its ParentReference lets later CreateFolder
            // and CreateFile calls match it as a parent.
            DriveData.Add(createdFolder);

            return true;
        }
        /// <summary>
        /// Get file data for uploading / downloading / moving / copying
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public override byte[] GetFile(ScannedFileUnit file)
        {

            // The whole file is buffered in memory before it is returned, so memory use grows with
            // file size.
            var memoryStream = new MemoryStream();
            // ExternalId is the item id copied from the listing, so the file must come from
            // GetFiles or have that id set.
            using var stream = Client.Me.Drive.Items[file.File.ExternalId].Content.Request(null).GetAsync().Result;
            stream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }
        /// <summary>
        /// Crate file in OneDrive Storage by path with a given file data byte[] IMPORTANT !!! To send data online you need to use byte[] as storage
        /// </summary>
        /// <param name="path"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool CreateFile(string path, byte[] data)
        {
            GetData().Wait();
            var pathData = path.Split("/");
            // This uses the same parent-path matching as CreateFolder, so the parent must be in
            // the top-level cache; a file with no folder goes in the root.
            var parentPath = "/drive/root:/" + string.Join("/", pathData[..^1]);

            // A single-segment path uses "root", which Graph accepts as the id of the drive's root
            // item.
            var parentDriveItem = pathData.Length == 1 ? new DriveItem { Id = "root" } : DriveData.SingleOrDefault(item => item.Folder != null && item.ParentReference != null &&
                                                                      parentPath.Equals(HttpUtility.UrlDecode(item.ParentReference.Path + "/" + item.Name)));

            if (parentDriveItem == null)
            {
                return false;
            }
            else
            {

                // The session targets the file name relative to the parent item, so the upload
                // writes that name inside the parent.
                var uploadSession = Client.Me.Drive.Items[parentDriveItem.Id]
                    .ItemWithPath(pathData[pathData.Length - 1])
                    .CreateUploadSession()
                    .Request()
                    .PostAsync().Result;

                // The provider uploads the byte array in chunks through the session URL, using
                // Client.
                var uploadProvider = new ChunkedUploadProvider(uploadSession, Client, new MemoryStream(data));

                var result = uploadProvider.UploadAsync().Result;

                // The upload counts as successful only when the returned item carries an Id.
                return !string.IsNullOrEmpty(result.Id);
            }



        }

    }
}
