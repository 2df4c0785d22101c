/*
 * Presents the S3 buckets reachable with one key pair as a drive. Initialize lists the buckets and
 * resolves each one's region. GetData flattens every bucket's objects into one cached list of
 * "bucket/key" entries, which GetDirectories and GetFiles filter by path depth to show one level
 * at a time. Remove, CreateFolder and CreateFile change S3 and clear that cache so the next
 * listing fetches again. Each S3 operation after Initialize first builds a client for the target
 * bucket's region and stores it in the shared AmazonS3Client property, and .Result or .Wait()
 * makes every SDK call blocking.
 */
namespace Jalveren;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;

/// <summary>
/// Pairs a listed bucket with the region resolved for it, so later requests can build a client that
/// targets that region.
/// </summary>
public class AmazonBucket {
	public S3Bucket Bucket { get; set; }
	public RegionEndpoint Region { get; set; }
}

public class AmazonSystem : DriveSystem {
	private string PublicKey { get; set; }
	private string PrivateKey { get; set; }
	private AmazonS3Client AmazonS3Client { get; set; }
	/// <summary>
	/// Filled by Initialize and extended by CreateFolder; every later operation looks up a bucket's
	/// region here.
	/// </summary>
	private List<AmazonBucket> Buckets { get; set; }
	/// <summary>
	/// Cached flat listing from GetData; null means it must be fetched again.
	/// </summary>
	private List<S3Object> Data { get; set; }
	/// <summary>
	/// Lists every object of every bucket once and caches the result; later calls return the cached
	/// list until a removal or a new folder or file made here clears it.
	/// </summary>
	private List<S3Object> GetData() {
		if (this.Data != null) {
			return this.Data;
		}

		var data = new List<S3Object>();

		foreach (AmazonBucket itemBucket in this.Buckets) {
			var request = new ListObjectsV2Request {
				BucketName = itemBucket.Bucket.BucketName,
				MaxKeys = 1000,
			};
			// Listing has to go to the client of the bucket's own region, so a client is built per
			// bucket.
			this.AmazonS3Client = new AmazonS3Client(this.PublicKey, this.PrivateKey, itemBucket.Region);
			// A zero-size entry keyed by the bare bucket name stands for the bucket itself, so it
			// shows as a top-level folder.
			data.Add(new S3Object {
				Key = itemBucket.Bucket.BucketName,
				BucketName = itemBucket.Bucket.BucketName,
				Size = 0,
				LastModified = itemBucket.Bucket.CreationDate,
			});
			// Each response holds at most 1000 keys; the continuation token fetches the next page
			// until IsTruncated is false.
			while (true) {
				ListObjectsV2Response listChildDataItemResponse = this.AmazonS3Client.ListObjectsV2Async(request).Result;
				foreach (S3Object childDataItem in listChildDataItemResponse.S3Objects) {
					// Prefixing the bucket name turns key "2020/a.jpg" in bucket "photos" into
					// "photos/2020/a.jpg", the form that drive paths use.
					childDataItem.Key = itemBucket.Bucket.BucketName + "/" + childDataItem.Key;

					data.Add(childDataItem);
				}
				if (!listChildDataItemResponse.IsTruncated) {
					break;
				}
				request.ContinuationToken = listChildDataItemResponse.NextContinuationToken;
			}
		}

		this.Data = data;
		return data;
	}
	/// <summary>
	/// Instances come only from Initialize, which fills the keys, buckets and drive name.
	/// </summary>
	private AmazonSystem() {}

	public static AmazonSystem Initialize(string publicKey, string privateKey) {
		var drive = new AmazonSystem {
			PublicKey = publicKey,
			PrivateKey = privateKey,
			Buckets = new List<AmazonBucket>(),
			AmazonS3Client = new AmazonS3Client(publicKey, privateKey, RegionEndpoint.EUCentral1),
			DriveName = "amazon:" + publicKey
		};

		// Buckets are listed with the initial client; each bucket's location is then queried
		// separately.
		List<S3Bucket> buckets = drive.AmazonS3Client.ListBucketsAsync().Result.Buckets;
		foreach (S3Bucket itemBucket in buckets) {
			var endpoint = drive.AmazonS3Client.GetBucketLocationAsync(itemBucket.BucketName).Result.Location.Value;
			drive.Buckets.Add(new AmazonBucket {
				Bucket = itemBucket,
				// S3 reports the legacy locations "" for us-east-1 and "EU" for eu-west-1.
				Region = RegionEndpoint.GetBySystemName(endpoint == "" ? "us-east-1" : endpoint == "EU" ? "eu-west-1" : endpoint)
			});
		}

		return drive;
	}

	public static string ExternalLink { get; set; } = "https://s3.console.aws.amazon.com/s3/buckets";

	public override List<ScannedDirectoryUnit> GetDirectories(string path, bool isRootDirectory = false) {
		var directories = new List<ScannedDirectoryUnit>();
		List<S3Object> data = this.GetData();

		foreach (S3Object dataItem in data) {

			var key = dataItem.Key;
			// Adds a leading slash and drops a trailing one: "photos/docs/" becomes "/photos/docs"
			// and "photos/a.txt" becomes "/photos/a.txt".
			var newPath = key[key.Length - 1] == '/' ? "/" + dataItem.Key.Remove(dataItem.Key.Length - 1) : "/" + dataItem.Key;

			var splitName = newPath.Split('/').Last().Split('.');
			// The extension is taken from the last path segment only: "a.tar.gz" gives ".gz" and
			// "docs" gives "".
			var extension = splitName.Length >= 2 ? "." + splitName[splitName.Length - 1] : "";

			// A path equal to the drive name means the root and is matched as "", so every entry
			// passes the prefix test there.
			if (newPath.StartsWith((path == this.DriveName ? "" : path) + "/")) {
				// Keeps only direct children: "/photos" splits into 2 parts, so fileLevel is 3 and
				// "/photos/docs" (3 parts) matches while "/photos/docs/x" does not; at the root ""
				// gives 1 + 1 = 2, so only buckets match.
				var fileLevel = (path == this.DriveName ? "" : path).Split("/").Length + 1;

				// A folder here is a bucket, or a zero-size entry whose name has no dot; a dotted
				// zero-size key is listed neither as folder nor as file.
				if (fileLevel == newPath.Split("/").Length && dataItem.Size == 0 && (string.IsNullOrEmpty(extension) || dataItem.Key == dataItem.BucketName)) {
					directories.Add(new ScannedDirectoryUnit {
						DirectoryInfo = new DirectoryInfoData {
							Name = newPath.Split("/")[newPath.Split("/").Length - 1],
							FullName = newPath,
							Attributes = FileAttributes.Normal,
							LastWriteTime = dataItem.LastModified,
							ExternalId = dataItem.ETag,
							Link = "https://s3.console.aws.amazon.com/s3/buckets/" + dataItem.BucketName + "?prefix=" + dataItem.Key.Substring(dataItem.Key.IndexOf('/') + 1)
						}
					});
				}

			}
		}

		return directories;
	}
	public override List<ScannedFileUnit> GetFiles(string path) {
		var files = new List<ScannedFileUnit>();
		List<S3Object> data = this.GetData();

		foreach (S3Object dataItem in data) {

			var key = dataItem.Key;
			var newPath = key[key.Length - 1] == '/' ? "/" + dataItem.Key.Remove(dataItem.Key.Length - 1) : "/" + dataItem.Key;

			var splitName = newPath.Split('/').Last().Split('.');
			var extension = splitName.Length >= 2 ? "." + splitName[splitName.Length - 1] : "";

			if (newPath.StartsWith((path == this.DriveName ? "" : path) + "/")) {
				var fileLevel = (path == this.DriveName ? "" : path).Split("/").Length + 1;

				// A file needs a non-zero size and a dotted name, so an object with data but no
				// dot appears in neither listing.
				if (fileLevel == newPath.Split("/").Length && dataItem.Size != 0 && !string.IsNullOrEmpty(extension)) {
					files.Add(new ScannedFileUnit {
						File = new FileInfoData {
							Name = newPath.Split("/")[newPath.Split("/").Length - 1],
							FullName = newPath,
							Extension = extension,
							Length = dataItem.Size,
							Attributes = FileAttributes.Normal,
							LastWriteTime = dataItem.LastModified,
							ExternalId = dataItem.ETag,
							Checksum = dataItem.ETag,
							Link = "https://s3.console.aws.amazon.com/s3/object/" + dataItem.BucketName + "?prefix=" + dataItem.Key.Substring(dataItem.Key.IndexOf('/') + 1)
						}
					});
				}

			}
		}

		return files;
	}

	public override void Remove(string path) {

		List<S3Object> data = this.GetData();

		// Drops the leading slash; names without a dot are treated as folders and get the trailing
		// slash their key carries, except a bucket, whose entry has none.
		var itemPath = path.Remove(0, 1);
		itemPath = itemPath.Split('/').Last().Contains('.') || !itemPath.Contains('/') ? itemPath : itemPath + "/";

		var item = data.SingleOrDefault(a => a.Key == itemPath);
		// An item no longer listed, e.g. removed with its folder just before, leaves nothing to delete.
		if (item == null) {
			return;
		}
		AmazonBucket itemBucket = this.Buckets.SingleOrDefault(itemBucket => itemBucket.Bucket.BucketName == item.BucketName);

		var objects = new List<KeyVersion> {
			new KeyVersion {
				// The bucket prefix is stripped for the request: "photos/docs/" becomes "docs/".
				Key = item.Key.Substring(item.Key.IndexOf('/') + 1)
			}
		};

		// For a folder every cached key that starts with the folder key is deleted as well, so its
		// contents go with it.
		if (item.Size == 0) {
			List<S3Object> childData = data.FindAll(dataItem => dataItem.Key.StartsWith(item.Key));

			foreach (S3Object childDataItem in childData) {
				objects.Add(new KeyVersion {
					Key = childDataItem.Key.Substring(childDataItem.Key.IndexOf('/') + 1)
				});
			}
		}

		// The delete goes to the item's bucket as a single batch request.
		this.AmazonS3Client = new AmazonS3Client(this.PublicKey, this.PrivateKey, itemBucket.Region);
		this.AmazonS3Client.DeleteObjectsAsync(new DeleteObjectsRequest {
			BucketName = item.BucketName,
			Objects = objects
		}).Wait();
		// Clearing the cache makes the next listing reflect the deletion.
		this.Data = null;
	}

	public override bool CreateFolder(string path) {
		this.Data = null;
		// Paths here carry no leading slash; a path with no "/" names a new bucket.
		var hasBucket = path.Contains("/");

		if (!hasBucket) {
			// The new bucket is created in the region of the first known bucket, under a
			// lowercased name, so at least one bucket must already exist.
			this.AmazonS3Client = new AmazonS3Client(this.PublicKey, this.PrivateKey, this.Buckets[0].Region);
			this.AmazonS3Client.PutBucketAsync(new PutBucketRequest { BucketName = path.ToLower(), BucketRegionName = this.Buckets[0].Region.SystemName }).Wait();

			// Registering the bucket locally lets later calls find its region without running
			// Initialize again.
			this.Buckets.Add(new AmazonBucket {
				Bucket = new S3Bucket { BucketName = path.ToLower(), CreationDate = System.DateTime.Now },
				Region = this.Buckets[0].Region
			});

			return true;
		}

		var bucketName = path.Split("/")[0];
		var bucket = this.Buckets.SingleOrDefault(item => item.Bucket.BucketName == bucketName.ToLower());
		this.AmazonS3Client = new AmazonS3Client(this.PublicKey, this.PrivateKey, bucket.Region);
		// A folder is a zero-byte object whose key ends in "/": "photos/docs" becomes key "docs/"
		// in bucket "photos".
		this.AmazonS3Client.PutObjectAsync(new PutObjectRequest { BucketName = bucket.Bucket.BucketName, Key = path.Substring(bucketName.Length + 1) + "/" }).Wait();

		return true;
	}

	public override byte[] GetFile(ScannedFileUnit file) {

		var path = file.File.FullName;
		// FullName starts with "/", so segment 1 is the bucket, and skipping its length plus both
		// slashes turns "/photos/a.txt" into key "a.txt".
		var bucketName = path.Split("/")[1];
		var bucket = this.Buckets.SingleOrDefault(item => item.Bucket.BucketName == bucketName);

		this.AmazonS3Client = new AmazonS3Client(this.PublicKey, this.PrivateKey, bucket.Region);
		using GetObjectResponse s3Object = this.AmazonS3Client.GetObjectAsync(bucket.Bucket.BucketName, path.Substring(bucketName.Length + 2)).Result;
		// The buffer is sized from ContentLength and filled one byte at a time until the stream
		// ends.
		var fileBytes = new byte[s3Object.ContentLength];

		var i = 0;
		while (true) {
			var streamItem = s3Object.ResponseStream.ReadByte();
			if (streamItem == -1) {
				break;
			}
			fileBytes[i] = (byte) streamItem;
			i++;
		}

		return fileBytes;
	}
	public override bool CreateFile(string path, byte[] data) {
		this.Data = null;
		// As in CreateFolder, the first segment is the bucket and the rest is the key; the bytes
		// are uploaded from a MemoryStream.
		var bucketName = path.Split("/")[0];
		var bucket = this.Buckets.SingleOrDefault(item => item.Bucket.BucketName == bucketName.ToLower());

		this.AmazonS3Client = new AmazonS3Client(this.PublicKey, this.PrivateKey, bucket.Region);
		this.AmazonS3Client.PutObjectAsync(new PutObjectRequest { BucketName = bucket.Bucket.BucketName, Key = path.Substring(bucketName.Length + 1), InputStream = new MemoryStream(data)}).Wait();

		return true;
	}
}
