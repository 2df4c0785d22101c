/*
 * Presents a Google Photos library as a flat, read-only drive to the DriveSystem base class.
 * Initialize authorizes with OAuth, keeps the token in a per-platform folder and names the drive
 * after the account's e-mail. Instances come only from Initialize. GetFiles and Remove both go
 * through GetData, which lists the library once, fills in checksums and sizes, and keeps the list
 * in memory and in Folder + "/data.dat". Directories and writes are not supported: GetDirectories
 * returns an empty list, and CreateFolder and CreateFile return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.PhotosLibrary.v1;
using Google.Apis.PhotosLibrary.v1.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Sentry;
using System.Threading;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using Standart.Hash.xxHash;
using System.Runtime.InteropServices;

namespace Jalveren
{
	public class GooglePhotosSystem : DriveSystem
	{
		/// <summary>
		/// Holds the token store's subfolder name and the directory of data.dat. When none is
		/// given, it is "gphotos-" plus the Unix seconds at startup.
		/// </summary>
		public string Folder { get; set; }
		private PhotosLibraryService GooglePhotosService { get; set; }

		private StringFileRepository<List<GooglePhotosMediaItem>> DataRepository { get; set; }
		/// <summary>
		/// Null means the library has not been listed yet.
		/// </summary>
		private List<GooglePhotosMediaItem> Data { get; set; }

		/// <summary>
		/// Filled once by GetAlbums and never refreshed. TrashAlbum is set by the first Remove that
		/// gets that far.
		/// </summary>
		private List<Album> Albums { get; set; }
		private Album TrashAlbum { get; set; }

		/// <summary>
		/// Lists every media item, reuses cached checksums and sizes, hashes the rest by
		/// downloading them, then makes names unique and saves the result. The first result is
		/// cached in Data, so later calls never refetch. Any exception returns an empty list and
		/// keeps nothing, so the next call lists again.
		/// </summary>
		private List<GooglePhotosMediaItem> GetData()
		{
			try
			{
				if (Data != null) return Data;

				// Load gives the list saved by an earlier run. It is used below only to copy
				// checksums and sizes onto the fresh listing.
				DataRepository = new StringFileRepository<List<GooglePhotosMediaItem>>(Folder + "/data.dat", true);
				Data = DataRepository.Load();

				var mediaItems = new List<GooglePhotosMediaItem>();
				string pageToken = string.Empty;

				while (true)
				{
					// Requests pages of 100 items, sending the previous page's token after the
					// first page.
					var searchRequest = new SearchMediaItemsRequest { PageSize = 100 };
					if (pageToken != string.Empty)
					{
						searchRequest.PageToken = pageToken;
					}
					var result = GooglePhotosService.MediaItems.Search(searchRequest).Execute();

					// A missing or empty page ends the listing even if a next-page token came with
					// it.
					if (result.MediaItems == null || result.MediaItems.Count == 0) break;

					foreach (var item in result.MediaItems)
					{
						// Leaves out items that lack a file name or product URL. A missing
						// creation time falls back to the current time, and missing dimensions
						// fall back to 0.
						if (item.Filename != null && item.ProductUrl != null)
							mediaItems.Add(new GooglePhotosMediaItem { Id = item.Id!, Name = item.Filename, Data = item.BaseUrl!, Date = item.MediaMetadata.CreationTime ?? DateTime.Now, Link = item.ProductUrl!, Width = item.MediaMetadata.Width ?? 0, Height = item.MediaMetadata.Height ?? 0 });
					}

					if (result.NextPageToken == null) break;
					else pageToken = result.NextPageToken;
				}

				// take already known items from cache
				if (Data != null)
				{
                    for(var i = 0; i < mediaItems.Count; i ++)
                    {
                        // Matches by Id. SingleOrDefault throws if the saved list holds an Id
                        // twice, and the outer catch then returns an empty list.
                        var existingItem = Data.SingleOrDefault(item => item.Id == mediaItems[i].Id);
                        if (existingItem != null)
                        {
                            mediaItems[i].Size = existingItem.Size;
                            mediaItems[i].Checksum = existingItem.Checksum;
                        }
                    }
				}

                // Shared by all parallel workers and used only for progress.
                var scanIndex = 0;

				// take remaining from remote
                Parallel.For(0, mediaItems.Count, new ParallelOptions { MaxDegreeOfParallelism = 30 }, i =>
                {
                    try
                    {
						// Counts an item when it starts, not when it finishes; 50 of 200 started
						// reports 25.
						Interlocked.Increment(ref scanIndex);

                        if (mediaItems[i].Checksum == null)
                        {
                            // Asks for the item at its full width and height; a 4000x3000 photo
                            // gets "=w4000-h3000-no?authuser=0". The whole body is hashed with
                            // xxHash64, and the number is stored as text.
                            var url = mediaItems[i].Data + "=w" + mediaItems[i].Width + "-h" + mediaItems[i].Height + "-no?authuser=0";
                            using var client = new HttpClient();
                            using var response = client.Send(new HttpRequestMessage(HttpMethod.Get, url));
                            // An error answer (a refusal, a rate limit) throws here, so its body is
                            // never taken for the photo's.
                            response.EnsureSuccessStatusCode();
                            var bytes = response.Content.ReadAsByteArrayAsync().Result;
                            mediaItems[i].Checksum = xxHash64.ComputeHash(bytes) + "";
                            // Size comes from the Content-Length header, or 0 when that header is
                            // absent, not from the downloaded byte count.
                            mediaItems[i].Size = response.Content.Headers.ContentLength ?? 0;
                        }

						this.OnUpdateScanProgress?.Invoke(scanIndex * 100 / mediaItems.Count);
                    }
                    catch (Exception e)
                    {
                        // A failed item is only logged and keeps a null checksum. That null is
                        // saved, so the next listing downloads the item again.
                        SentrySdk.CaptureException(e);
                        Console.WriteLine(e);
                    }
                });

				// The fresh listing replaces the old cache, so items no longer in the library drop
				// out of data.dat.
				Data = mediaItems;


				// deduplicate names
				for (var i = 0; i < Data.Count; i++)
				{
					// Later duplicates of Data[i]'s name get numbers starting at 2, so three
					// "a.jpg" become "a.jpg", "a(2).jpg", "a(3).jpg". A name without exactly one
					// dot gets " (n)" appended instead, so a second "a.b.jpg" becomes "a.b.jpg
					// (2)".
					var id = 1;

					if (i + 1 > Data.Count) continue;

					for (var j = i + 1; j < Data.Count; j++)
					{
						if (Data[i].Name == Data[j].Name)
						{
							var split = Data[j].Name.Split('.');
							if (split.Length == 2)
                            {
								Data[j].Name = split[0] + "(" + ++id + ")." + split[1];
							}
							else
                            {
								Data[j].Name = Data[j].Name + " (" + ++id + ")";
                            }
						}
					}
				}

				// Saves the uniquely named list with its checksums for reuse by later instances.
				DataRepository.Save(Data);
			}
			catch (Exception e)
			{
				SentrySdk.CaptureException(e);
				Console.WriteLine(e);
				Data = null;
				return new List<GooglePhotosMediaItem>();
			}

			return Data;
		}

		/// <summary>
		/// Lists every album in pages of 50 on the first call and keeps the result. It catches
		/// nothing, so a failed request reaches the caller.
		/// </summary>
		private List<Album> GetAlbums()
		{
			if (Albums != null) return Albums;

			var albums = new List<Album>();
			var request = GooglePhotosService.Albums.List();
			request.PageSize = 50;

			while (true)
			{
				var result = request.Execute();

				if (result.Albums == null || result.Albums.Count == 0) break;

				albums.AddRange(result.Albums);

				if (result.NextPageToken == null) break;
				else request.PageToken = result.NextPageToken;
			}

			Albums = albums;
			return Albums;

		}

		/// <summary>
		/// Private, so instances come only from Initialize.
		/// </summary>
		private GooglePhotosSystem() { }

		/// <summary>
		/// Reads the OAuth client secrets from ./wwwroot/credentials.json and asks only for
		/// read-only scopes. The token is stored under the "user" key in a FileDataStore, so
		/// passing an earlier folder reuses that sign-in. Any failure is printed and gives null.
		/// </summary>
		public static GooglePhotosSystem Initialize(string folder = null)
		{
			try
			{
				var system = new GooglePhotosSystem();
				string[] scopes = new string[] { PhotosLibraryService.Scope.PhotoslibraryReadonly, PhotosLibraryService.Scope.DrivePhotosReadonly };

				using var credentialsStream = new FileStream("./wwwroot/credentials.json", FileMode.Open, FileAccess.Read);
				system.Folder = folder ?? "gphotos-" + (long)DateTime.Now.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

				var storageFolder = system.Folder;
				// Windows and Linux keep the token under local application data, macOS under
				// Documents/Library/Application Support. On other platforms the bare folder name
				// is used as a relative path.
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
				{
					storageFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Jalveren/" + system.Folder;
				}
				else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
					storageFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Library/Application Support/Jalveren/" + system.Folder;
				}

				// Blocks on the asynchronous authorization before any service is built.
				var credential = GoogleWebAuthorizationBroker.AuthorizeAsync(credentialsStream, scopes, "user", CancellationToken.None, new FileDataStore(storageFolder, true)).Result;
				credentialsStream.Close();
				credentialsStream.Dispose();

				system.GooglePhotosService = new PhotosLibraryService(new BaseClientService.Initializer() { HttpClientInitializer = credential, ApplicationName = "Jalveren" });

				var driveService = new DriveService(new BaseClientService.Initializer() { HttpClientInitializer = credential, ApplicationName = "Jalveren" });

				// Asks Drive's About endpoint for only the user field, to get the account e-mail
				// for DriveName.
				var getRequest = driveService.About.Get();
				getRequest.Fields = "user";
				var aboutResult = getRequest.Execute();
				system.DriveName = "gphotos:" + aboutResult.User.EmailAddress;

				return system;
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}

			return null;
		}

		public override List<ScannedDirectoryUnit> GetDirectories(string path, bool isRootDirectory = false)
		{
			return new List<ScannedDirectoryUnit>();
		}

		/// <summary>
		/// Every item becomes a file at the root, and the path argument is not used. The extension
		/// is the text after the last dot, or empty with no dot, so "clip.mov" gives ".mov".
		/// </summary>
		public override List<ScannedFileUnit> GetFiles(string path)
		{
			var files = new List<ScannedFileUnit>();

			var data = GetData();
			foreach (var item in data)
			{
				var exploded = item.Name.Split(".");
				var extension = exploded.Length >= 2 ? "." + exploded[exploded.Length - 1] : "";
				files.Add(new ScannedFileUnit
				{
					File = new FileInfoData
					{
						Name = item.Name,
						FullName = item.Name,
						Extension = extension,
						Length = item.Size,
						Attributes = FileAttributes.Normal,
						LastWriteTime = item.Date,
						ExternalId = item.Id,
						Link = item.Link,
						Checksum = item.Checksum,
					}
				});
			}

			return files;
		}

		/// <summary>
		/// Runs in the background and returns at once, so callers get no result or error. Items are
		/// not deleted; they are added to the "Jalveren Trash" album, which is found or created on
		/// first use.
		/// </summary>
		public override void Remove(string path)
		{
			Task.Run(() => {
				var data = GetData();
				// Matches path against the deduplicated name that GetFiles reported. If nothing
				// matches, nothing happens.
				var item = data.SingleOrDefault(item => item?.Name != null && item.Name == path);
				if (item == null) return;

				// Removes run side by side: one at a time finds or creates the album.
				lock (GooglePhotosService)
				if (TrashAlbum == null)
                {
					var albums = GetAlbums();
					var trash = albums.SingleOrDefault(album => album.Title == "Jalveren Trash");
					if (trash == null)
					{
						TrashAlbum = GooglePhotosService.Albums.Create(new CreateAlbumRequest { Album = new Album { Title = "Jalveren Trash" } }).Execute();
					}
					else
					{
						TrashAlbum = trash;
					}
				}

				// Adds only this item's Id to the trash album.
				GooglePhotosService.Albums.BatchAddMediaItems(GooglePhotosService, TrashAlbum.Id, new AlbumsResourceExtension.BatchAddMediaItemsRequestBody { MediaItemIds = new List<string> { item.Id } }).Execute();
			});
		}

		public override bool CreateFolder(string path)
		{
			return false;
		}

		public override byte[] GetFile(ScannedFileUnit file)
		{
			// Fetches the item again to get a current BaseUrl. Photos download at full size, while
			// a MimeType containing "video" switches to the "=dv" suffix.
			var request = GooglePhotosService.MediaItems.Get(file.File.ExternalId);
			var result = request.Execute();
			var url = result.BaseUrl + "=w" + (result.MediaMetadata.Width ?? 0) + "-h" + (result.MediaMetadata.Height ?? 0) + "-no?authuser=0";
			if (result.MimeType.Contains("video"))
			{
				url = result.BaseUrl + "=dv";
			}

			using var client = new HttpClient();
			using var response = client.Send(new HttpRequestMessage(HttpMethod.Get, url));
			response.EnsureSuccessStatusCode();
			return response.Content.ReadAsByteArrayAsync().Result;
		}

		public override bool CreateFile(string path, byte[] data)
		{
			return false;
		}
	}
}
