/*
 * Presents a user's Google Drive as a DriveSystem. It lists every item once into a cached list,
 * where each item's Description is rewritten to hold its slash-separated path, then answers
 * directory, file and path queries from that list. The constructor is private, so Initialize is
 * the only way to get an instance: it authorizes with stored or new OAuth tokens, builds the
 * DriveService, and records quota, drive name and root folder id. GetDirectories, GetFiles,
 * Remove, CreateFolder and CreateFile all find items by comparing a path with Description, so they
 * depend on GetData's path building and duplicate renaming. Scan progress is reported through
 * OnUpdateScanProgress in two phases, the first reaching 25 and the second 49.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using System.Threading;
using System.IO;
using Google.Apis.Util.Store;
using Google.Apis.Services;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Jalveren
{
	public class GoogleDriveSystem : DriveSystem
	{
		/// <summary>
		/// Set only by Initialize; every method that calls the API assumes it is there.
		/// </summary>
		private DriveService DriveService { get; set; }
		public static string ExternalLink { get; set; } = "https://drive.google.com";
		/// <summary>
		/// Real id behind the "root" alias, compared with each item's first parent to recognise
		/// top-level items.
		/// </summary>
		private string DriveRootId { get; set; }
		/// <summary>
		/// Whole listing, null until GetData fills it; CreateFolder appends to it, while CreateFile
		/// and Remove leave it unchanged.
		/// </summary>
		private List<Google.Apis.Drive.v3.Data.File> DriveData { get; set; }
		/// <summary>
		/// Name of the token store folder; a new account gets a generated, timestamped name.
		/// </summary>
		public string DriveFolder { get; set; }
		/// <summary>Quota limit information for user's Drive.</summary>
		public Google.Apis.Drive.v3.Data.About.StorageQuotaData StorageQuota { get; set; }
		/// <summary>
		/// Builds the cache on first call and afterwards returns it unchanged. If any step fails,
		/// an empty list is returned and nothing is kept, so the next call lists again.
		/// </summary>
		private List<Google.Apis.Drive.v3.Data.File> GetData()
		{
			try
			{
				if (DriveData != null)
				{
					return DriveData;
				}

				List<Google.Apis.Drive.v3.Data.File> response = new List<Google.Apis.Drive.v3.Data.File>();

				// Only the fields named in Fields come back; Description is not among them, so it
				// is free to be overwritten with each item's computed path.
				Google.Apis.Drive.v3.FilesResource.ListRequest request = DriveService.Files.List();

				// files(appProperties, capabilities, contentHints, createdTime, description, driveId, explicitlyTrashed, fileExtension, folderColorRgb, hasAugmentedPermissions, hasThumbnail, headRevisionId, iconLink, id, imageMediaMetadata, isAppAuthorized, kind, lastModifyingUser, md5Checksum, mimeType, modifiedByMe, modifiedByMeTime, modifiedTime, name, originalFilename, ownedByMe, owners, parents, permissionIds, permissions, properties, quotaBytesUsed, shared, sharedWithMeTime, sharingUser, shortcutDetails, size, spaces, starred, teamDriveId, thumbnailLink, thumbnailVersion, trashed, trashedTime, trashingUser, version, videoMediaMetadata, viewedByMe, viewedByMeTime, viewersCanCopyContent, webContentLink, webViewLink, writersCanShare)
				request.Fields = "nextPageToken, files(fileExtension, id, md5Checksum, mimeType, modifiedTime, name, parents, size, webViewLink, trashed)";
				request.PageSize = 1000;
				request.Spaces = "drive, photos";
				request.SupportsAllDrives = true;
				request.IncludeItemsFromAllDrives = true;
				request.IncludeTeamDriveItems = true;
				request.IncludeItemsFromAllDrives = true;

				// Pages are fetched until NextPageToken is empty, so the list holds every item,
				// including trashed ones, which later methods skip.
				do
				{
					FileList rawData = request.Execute();
					request.PageToken = rawData.NextPageToken;
					response.AddRange(rawData.Files);
				}
				while (!string.IsNullOrEmpty(request.PageToken));

				// Update files paths
				int pathIndex = 0;
				ParallelOptions options = new ParallelOptions { MaxDegreeOfParallelism = 10 };
				// Each iteration writes only its own item's Description and reads Names and
				// Parents, which this loop never changes. Example: "c.txt" whose parent is folder
				// "b", whose parent is folder "a", whose parent is not in the list, gives
				// "a/b/c.txt". Only the first parent is ever followed.
				Parallel.For(0, response.Count, options, i =>
				{
					pathIndex++;
					if (response[i].Parents == null)
					{
						// in the root
						response[i].Description = response[i].Name;
						return;
					}

					string path = "";
					string prevParentId = response[i].Parents[0];
					while (true)
					{
						Google.Apis.Drive.v3.Data.File prevParent = null;
						for (int j = 0; j < response.Count; j++)
						{
							if (response[j].Id == prevParentId)
							{
								prevParent = response[j];
								break;
							}
						}
						// A parent id that is not in the listing ends the walk, so the path starts
						// just below that folder.
						if (prevParent == null)
						{
							// it's root
							break;
						}
						// get parent name
						path = prevParent.Name + "/" + path;
						// get next parent id
						if (prevParent.Parents == null)
						{
							break;
						}
						prevParentId = prevParent.Parents[0];
					}
					path += response[i].Name;

					// update or insert
					response[i].Description = path;

					// Maps progress onto 0–25: with 500 items and a counter of 250, it reports
					// 250*25/500 = 12.
					OnUpdateScanProgress?.Invoke(pathIndex * 25 / response.Count);
				});

				// remove duplicates

				for (int i = 0; i < response.Count; i++)
				{
					// Restarts for each i, so the copies of one path get (2), (3) and so on.
					// Example: three items at "a/x.txt" become "x.txt", "x(2).txt" and "x(3).txt".
					int duplicatesIndex = 1;
					if (i + 1 > response.Count)
					{
						break;
					}
					for (int j = i + 1; j < response.Count; j++)
					{
						// Items with the same path cannot be told apart by path lookups, so later
						// ones are renamed, in Name and in the path Description ends with.
						if (response[i].Description == response[j].Description)
						{
							// Strips the name from the end of the path, keeping the trailing
							// slash: "a/b/x.txt" minus "x.txt" gives "a/b/".
							var parentPath = response[j].Description.Remove(response[j].Description.Length - response[j].Name.Length);
							var arrayFile = response[j].Name.Split('.');
							// Only names with exactly one dot get the number before the extension.
							// "x.tar.gz" becomes "x.tar.gz (2)" and "notes" becomes "notes (2)".
							if (arrayFile.Length == 2)
							{
								response[j].Name = arrayFile[0] + "(" + ++duplicatesIndex + ")." + arrayFile[1];
							}
							else
							{
								response[j].Name += " (" + ++duplicatesIndex + ")";
							}
							response[j].Description = parentPath + response[j].Name;
						}

					}
					// Second phase runs from 25 up to just under 50.
					OnUpdateScanProgress?.Invoke(i * 25 / response.Count + 25);

				}

				// The cache is stored only after both passes finish.
				DriveData = response;
			}
			catch (Exception ex)
			{
				Sentry.SentrySdk.CaptureException(ex);
				Console.WriteLine(ex);
				return new List<Google.Apis.Drive.v3.Data.File>();
			}

			return DriveData;
		}


		/// <summary>
		/// Private constructor
		/// </summary>
		private GoogleDriveSystem() { }

		/// <summary>
		/// Initialize the instance 
		/// </summary>
		/// <param name="folder">token's folder</param>
		/// <returns>Correct instance</returns>
		public static GoogleDriveSystem Initialize(string folder = null)
		{
			try
			{
				var instance = new GoogleDriveSystem();

				// Full Drive access plus read-only Photos.
				string[] Scopes =
				{
					DriveService.Scope.Drive,
					DriveService.Scope.DrivePhotosReadonly,
				};

				using FileStream credentialFiles = new FileStream("./wwwroot/credentials.json", FileMode.Open, FileAccess.Read);

				// With no folder, the name becomes "google-drive-" followed by whole seconds since
				// the Unix epoch in UTC.
				instance.DriveFolder = folder ?? ("google-drive-" + (long)(DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);

				String credPath = instance.DriveFolder;
				// Tokens go under local app data on Windows and under Library/Application Support
				// in Documents on macOS. On other systems the folder name is used as a relative
				// path.
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					String directory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					credPath = directory + "/Jalveren/" + instance.DriveFolder;
				}
				else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
				{
					String directory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
					credPath = directory + "/Library/Application Support/Jalveren/" + instance.DriveFolder;
				}

				// Blocks until authorization ends. The true flag makes FileDataStore treat
				// credPath as a full path.
				var credential = GoogleHelperWebAuthorizationBroker.AuthorizeAsync(
					credentialFiles,
					Scopes,
					"user",
					System.Threading.CancellationToken.None,
					new FileDataStore(credPath, true), // path,
					null,
					folder == null // Launch the browser only for new accounts
				).Result;
				credentialFiles.Close();
				credentialFiles.Dispose();

				// With no credential, no instance is built.
				if (credential == null)
				{
					return null;
				}

				// Create Drive API service.
				instance.DriveService = new DriveService(new BaseClientService.Initializer
				{
					HttpClientInitializer = credential,
					ApplicationName = "Jalveren",
				});

				var request = instance.DriveService.About.Get();
				request.Fields = "user,storageQuota";
				var response = request.Execute();

				instance.StorageQuota = response.StorageQuota;
				// This "gdrive:" name is treated by GetDirectories and GetFiles the same as an
				// empty path, meaning the top level.
				instance.DriveName = "gdrive:" + response.User.EmailAddress;

				var getRootIdRequest = instance.DriveService.Files.Get("root");
				getRootIdRequest.Fields = "id";
				var rootId = getRootIdRequest.Execute();
				instance.DriveRootId = rootId.Id;

				return instance;
			}
			catch (Exception ex)
			{
				// Any failure, such as a missing credentials.json or a failed API call, is logged
				// and yields null, so callers must check the result.
				Console.WriteLine(ex);
			}

			return null;
		}

		/// <summary>
		/// Get list of directories in the current path
		/// </summary>
		/// <param name="path">Current directory path</param>
		/// <returns>List of all directories in the path</returns>
		public override List<ScannedDirectoryUnit> GetDirectories(string path, bool isRootDirectory = false)
		{
			var response = new List<ScannedDirectoryUnit>();
			// "/a/b" becomes "a/b"; a lone "/" is left as is because its length is 1.
			path = path.Length > 1 && path[0] == '/' ? path.Substring(1, path.Length - 1) : path; // Remove '/' from the start of the path
			var data = GetData();
			// Takes the first item whose path matches; null when none does.
			var parent = data.Find(item => item.Description == path);

			foreach (Google.Apis.Drive.v3.Data.File item in data)
			{
				if (item.Trashed.HasValue && item.Trashed.Value)
				{
					continue;
				}
				if (item.MimeType != "application/vnd.google-apps.folder")
				{
					continue;
				}

				// At the top level, an item is skipped when its first parent is not the root;
				// items with no parents are kept.
				if ((string.IsNullOrEmpty(path) || path == DriveName) && item.Parents != null && item.Parents[0] != DriveRootId)
				{
					continue;
				}

				// Below the top level, the item's first parent must be the matched folder, so an
				// unknown path returns an empty list.
				if (!(string.IsNullOrEmpty(path) || path == DriveName) && (item.Parents == null || parent == null || item.Parents[0] != parent.Id))
				{
					continue;
				}

				response.Add(new ScannedDirectoryUnit
				{
					DirectoryInfo = new DirectoryInfoData
					{
						Name = item.Name,
						FullName = item.Description,
						Attributes = FileAttributes.Normal,
						LastWriteTime = item.ModifiedTime ?? default(DateTime),
						ExternalId = item.Id,
						Link = item.WebViewLink
					}
				});
			}

			return response;
		}

		public override List<ScannedFileUnit> GetFiles(string path)
		{
			var response = new List<ScannedFileUnit>();
			path = path.Length > 1 && path[0] == '/' ? path.Substring(1, path.Length - 1) : path; // Remove '/' from the start of the path
			var data = GetData();
			var parent = data.Find(item => item.Description == path);

			foreach (Google.Apis.Drive.v3.Data.File item in data)
			{
				if (item.Trashed.HasValue && item.Trashed.Value)
				{
					continue;
				}

				// Folders are excluded here, just as GetDirectories keeps only folders.
				if (item.MimeType == "application/vnd.google-apps.folder")
				{
					continue;
				}

				if ((string.IsNullOrEmpty(path) || path == DriveName) && item.Parents != null && item.Parents[0] != DriveRootId)
				{
					continue;
				}

				if (!(string.IsNullOrEmpty(path) || path == DriveName) && (item.Parents == null || parent == null || item.Parents[0] != parent.Id))
				{
					continue;
				}

				string fileName = item.Name;
				string fileDescription = item.Description;
				// Adds the dot ("pdf" becomes ".pdf"); null stays null.
				string fileExtension = item.FileExtension != null ? "." + item.FileExtension : item.FileExtension;
				string fileMimeType = item.MimeType;
				// Google Docs, Sheets and Slides are given Office names, paths, extensions and
				// MIME types. Example: "Plan" becomes "Plan.docx". GetFile later passes that MIME
				// type to Export.
				switch (fileMimeType)
				{
					case "application/vnd.google-apps.document":
						fileName = item.Name + ".docx";
						fileDescription = item.Description + ".docx";
						fileExtension = ".docx";
						fileMimeType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
						break;
					case "application/vnd.google-apps.spreadsheet":
						fileName = item.Name + ".xlsx";
						fileDescription = item.Description + ".xlsx";
						fileMimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
						fileExtension = ".xlsx";
						break;
					case "application/vnd.google-apps.presentation":
						fileName = item.Name + ".pptx";
						fileDescription = item.Description + ".pptx";
						fileMimeType = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
						fileExtension = ".pptx";
						break;
				}

				response.Add(new ScannedFileUnit
				{
					File = new FileInfoData
					{
						Name = fileName,
						FullName = fileDescription,
						Extension = fileExtension,
						Length = item.Size ?? default(long),
						Attributes = FileAttributes.Normal,
						LastWriteTime = item.ModifiedTime ?? default(DateTime),
						ExternalId = item.Id,
						Checksum = item.Md5Checksum,
						Link = item.WebViewLink,
						MimeType = fileMimeType,
					}
				});
			}

			return response;
		}

		/// <summary>
		/// Move the element to the trash of the drive
		/// </summary>
		/// <param name="path">Element path</param>
		public override void Remove(string path)
		{
			// Runs in the background and returns at once, so the caller never sees the outcome.
			_ = System.Threading.Tasks.Task.Run(() =>
			{
				var data = GetData();
				var file = data.Find(item => item.Description == path);
				if (file == null)
				{
					return;
				}

				// The body sets only Trashed, so the update moves the item to the trash and leaves
				// the rest unchanged.
				var body = new Google.Apis.Drive.v3.Data.File();
				body.Trashed = true;
				try
				{
					DriveService.Files.Update(body, file.Id).Execute();
				}
				catch (Exception ex)
				{
					// On failure the error is sent to Sentry and the user sees an error
					// notification.
					Sentry.SentrySdk.CaptureException(ex);
					NotificationService.Add(NotificationTypes.Error, "File \"" + file.Name + "\" can't move to the trash because it's shared!");
				}
			});
		}

		public override bool CreateFolder(string path)
		{
			// The listing is loaded first, so the new folder joins it instead of starting a cache
			// that holds nothing else.
			var data = GetData();
			// "a/b/new" gives the name "new" and the parent path "a/b". A single segment sets no
			// Parents, so the folder is created at the top level.
			var pathArray = path.Split('/');

			var fileMetadata = new Google.Apis.Drive.v3.Data.File { Name = pathArray[pathArray.Length - 1], MimeType = "application/vnd.google-apps.folder" };
			if (pathArray.Length > 1)
			{
				var parentPath = path.Substring(0, path.LastIndexOf('/'));
				// As in GetDirectories, the first item on the parent path is taken when several share it.
				var parent = data.FirstOrDefault(item => item.Description == parentPath);
				if (parent == null)
				{
					return false;
				}
				fileMetadata.Parents = new List<string> { parent.Id };
			}

			var request = DriveService.Files.Create(fileMetadata);
			var res = request.Execute();

			if (string.IsNullOrEmpty(res.Id))
			{
				return false;
			}

			// Caching the folder with its path lets later lookups in this session find it, for
			// example as a parent in CreateFile.
			fileMetadata.Id = res.Id;
			fileMetadata.Description = path;
			data.Add(fileMetadata);

			return true;
		}

		public override Byte[] GetFile(ScannedFileUnit file)
		{
			Byte[] byteArray;
			using (var stream = new MemoryStream())
			{
				var request = DriveService.Files.Get(file.File.ExternalId);
				// A plain content download is tried first. If it fails, the item is exported in
				// the MIME type GetFiles assigned, which covers native Google documents.
				var result = request.DownloadWithStatus(stream);
				if (result.Status == Google.Apis.Download.DownloadStatus.Failed)
				{
					var exportRequest = DriveService.Files.Export(file.File.ExternalId, file.File.MimeType);
					var exportResult = exportRequest.DownloadWithStatus(stream);
					if (exportResult.Status == Google.Apis.Download.DownloadStatus.Failed)
					{
						// Null when both the download and the export fail.
						return null;
					}
				}
				byteArray = stream.ToArray();
			}

			return byteArray;
		}

		public override bool CreateFile(String path, Byte[] data)
		{
			var pathArray = path.Split('/');
			// No MIME type is set in the metadata.
			var fileMetadata = new Google.Apis.Drive.v3.Data.File { Name = pathArray[pathArray.Length - 1] };
			if (pathArray.Length > 1)
			{
				// Everything before the last slash: "a/b/a/b" gives "a/b/a".
				var pathParent = path.Substring(0, path.LastIndexOf('/'));
				var parent = GetData().FirstOrDefault(item => item.Description == pathParent);
				if (parent == null)
				{
					return false;
				}
				fileMetadata.Parents = new List<string> { parent.Id };
			}

			// The content is uploaded from the given bytes with no content type passed.
			var request = DriveService.Files.Create(fileMetadata, new MemoryStream(data), null);
			var result = request.Upload();

			// Only a Failed status counts as failure, and the new file is not added to the cache.
			if (result.Status == Google.Apis.Upload.UploadStatus.Failed)
			{
				return false;
			}

			return true;
		}
	}
}
