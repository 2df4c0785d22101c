// Stand-in for the NuGet package Google.Apis.PhotosLibrary.v1 (not served here), written from
// Jalveren's calls (src/GooglePhotosSystem.cs) on the served Google.Apis core: the data classes,
// with the JSON names of the Photos Library REST API.
using System;
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.PhotosLibrary.v1.Data {
  public class Album : IDirectResponseSchema {
    [JsonProperty("id")]
    public virtual string Id { get; set; }

    [JsonProperty("title")]
    public virtual string Title { get; set; }

    public virtual string ETag { get; set; }
  }

  /// <summary>Body of albums.create.</summary>
  public class CreateAlbumRequest {
    [JsonProperty("album")]
    public virtual Album Album { get; set; }
  }

  /// <summary>Answer of albums.list.</summary>
  public class ListAlbumsResponse : IDirectResponseSchema {
    [JsonProperty("albums")]
    public virtual IList<Album> Albums { get; set; }

    [JsonProperty("nextPageToken")]
    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
  }

  public class MediaItem : IDirectResponseSchema {
    [JsonProperty("id")]
    public virtual string Id { get; set; }

    /// <summary>Base of the content URLs; "=w..-h..", "=dv" etc. are appended to it.</summary>
    [JsonProperty("baseUrl")]
    public virtual string BaseUrl { get; set; }

    [JsonProperty("filename")]
    public virtual string Filename { get; set; }

    [JsonProperty("mediaMetadata")]
    public virtual MediaMetadata MediaMetadata { get; set; }

    [JsonProperty("mimeType")]
    public virtual string MimeType { get; set; }

    [JsonProperty("productUrl")]
    public virtual string ProductUrl { get; set; }

    public virtual string ETag { get; set; }
  }

  public class MediaMetadata {
    /// <summary>RFC 3339 time the item was first created.</summary>
    [JsonProperty("creationTime")]
    public virtual DateTime? CreationTime { get; set; }

    /// <summary>Original height in pixels (sent as a string of digits).</summary>
    [JsonProperty("height")]
    public virtual long? Height { get; set; }

    /// <summary>Original width in pixels (sent as a string of digits).</summary>
    [JsonProperty("width")]
    public virtual long? Width { get; set; }
  }

  /// <summary>Body of mediaItems.search.</summary>
  public class SearchMediaItemsRequest {
    [JsonProperty("pageSize")]
    public virtual int? PageSize { get; set; }

    [JsonProperty("pageToken")]
    public virtual string PageToken { get; set; }
  }

  /// <summary>Answer of mediaItems.search.</summary>
  public class SearchMediaItemsResponse : IDirectResponseSchema {
    [JsonProperty("mediaItems")]
    public virtual IList<MediaItem> MediaItems { get; set; }

    [JsonProperty("nextPageToken")]
    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
  }
}
