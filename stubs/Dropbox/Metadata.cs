// Stand-in for the Dropbox.Api NuGet package (not available here), written from Jalveren's calls in
// src/DropboxSystem.cs. It holds the file/folder metadata read from Dropbox API v2's JSON answers.
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api.Files {
  /// <summary>An entry: a FolderMetadata, a FileMetadata, or (deleted entries) neither.</summary>
  public class Metadata {
    public string Name { get; private set; }
    public string PathDisplay { get; private set; }

    public bool IsFolder => this is FolderMetadata;
    public bool IsFile => this is FileMetadata;
    public FolderMetadata AsFolder => (FolderMetadata) this;
    public FileMetadata AsFile => (FileMetadata) this;

    internal Metadata() {
    }

    /// <summary>Reads an entry by its ".tag"; answers that carry one kind only have no tag, hence <paramref name="tagIfMissing"/>.</summary>
    internal static Metadata FromJson(JObject json, string tagIfMissing) {
      if (json == null)
        return null;

      Metadata metadata;
      switch ((string) json[".tag"] ?? tagIfMissing) {
        case "folder":
          metadata = new FolderMetadata { Id = (string) json["id"] };
          break;
        case "file":
          var modified = (string) json["server_modified"];
          metadata = new FileMetadata {
            Id = (string) json["id"],
            Size = (ulong?) json["size"] ?? 0,
            ServerModified = modified == null
              ? default
              : DateTime.Parse(modified, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
            ContentHash = (string) json["content_hash"]
          };
          break;
        default:
          metadata = new Metadata();
          break;
      }

      metadata.Name = (string) json["name"];
      metadata.PathDisplay = (string) json["path_display"];
      return metadata;
    }
  }

  public class FolderMetadata : Metadata {
    public string Id { get; internal set; }

    internal FolderMetadata() {
    }
  }

  public class FileMetadata : Metadata {
    public string Id { get; internal set; }
    public ulong Size { get; internal set; }

    /// <summary>When Dropbox last changed the file, in UTC.</summary>
    public DateTime ServerModified { get; internal set; }

    /// <summary>Dropbox's content hash (SHA-256 over the SHA-256 of each 4 MB block), in hex.</summary>
    public string ContentHash { get; internal set; }

    internal FileMetadata() {
    }
  }
}
