// Stand-in for the NuGet package Google.Apis.PhotosLibrary.v1 (not served here), written from
// Jalveren's calls (src/GooglePhotosSystem.cs, src/GooglePhotosSystemExtended.cs) on the served
// Google.Apis core. Only the members Jalveren calls.
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.PhotosLibrary.v1.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.PhotosLibrary.v1 {
  /// <summary>Photos Library API v1 client: https://photoslibrary.googleapis.com/v1/...</summary>
  public class PhotosLibraryService : BaseClientService {
    public const string Version = "v1";

    public PhotosLibraryService(Initializer initializer) : base(initializer) {
      Albums = new AlbumsResource(this);
      MediaItems = new MediaItemsResource(this);
    }

    public override string Name => "photoslibrary";
    public override string BaseUri => GetEffectiveUri(BaseUriOverride, "https://photoslibrary.googleapis.com/");
    public override string BasePath => "";
    public override string BatchUri => GetEffectiveUri(null, "https://photoslibrary.googleapis.com/batch");
    public override string BatchPath => "batch";
    public override IList<string> Features => new string[0];

    /// <summary>
    /// The package's Scope also lists the other Photos Library scopes, such as append-only and
    /// sharing; only these two are defined here.
    /// </summary>
    public class Scope {
      /// <summary>View the Google Drive photos and videos.</summary>
      public static string DrivePhotosReadonly = "https://www.googleapis.com/auth/drive.photos.readonly";

      /// <summary>View the Google Photos library.</summary>
      public static string PhotoslibraryReadonly = "https://www.googleapis.com/auth/photoslibrary.readonly";
    }

    public virtual AlbumsResource Albums { get; }
    public virtual MediaItemsResource MediaItems { get; }
  }

  /// <summary>
  /// Base of every Photos Library request; GooglePhotosSystemExtended derives its
  /// batchAddMediaItems request from it.
  /// </summary>
  public abstract class PhotosLibraryBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse> {
    protected PhotosLibraryBaseServiceRequest(IClientService service) : base(service) {
    }

    /// <summary>
    /// Unlike the package's base request, this adds none of the standard query parameters (fields,
    /// key, alt, quotaUser and so on), so they cannot be set on these requests.
    /// </summary>
    protected override void InitParameters() {
      base.InitParameters();
    }

    /// <summary>Registers one path or query parameter of the method.</summary>
    protected void AddParameter(string name, string type, bool required, string pattern = null) {
      RequestParameters.Add(name, new Parameter {
        Name = name, IsRequired = required, ParameterType = type, DefaultValue = null, Pattern = pattern
      });
    }
  }

  /// <summary>The "albums" collection.</summary>
  public class AlbumsResource {
    private readonly IClientService service;

    public AlbumsResource(IClientService service) {
      this.service = service;
    }

    /// <summary>albums.list: the albums of the user's library, page by page.</summary>
    public virtual ListRequest List() => new ListRequest(service);

    /// <summary>albums.create</summary>
    public virtual CreateRequest Create(CreateAlbumRequest body) => new CreateRequest(service, body);

    /// <summary>
    /// The package's albums.list request also has ExcludeNonAppCreatedData; only pageSize and
    /// pageToken exist here.
    /// </summary>
    public class ListRequest : PhotosLibraryBaseServiceRequest<ListAlbumsResponse> {
      public ListRequest(IClientService service) : base(service) {
        InitParameters();
      }

      [RequestParameter("pageSize", RequestParameterType.Query)]
      public virtual int? PageSize { get; set; }

      [RequestParameter("pageToken", RequestParameterType.Query)]
      public virtual string PageToken { get; set; }

      public override string MethodName => "list";
      public override string HttpMethod => "GET";
      public override string RestPath => "v1/albums";

      protected override void InitParameters() {
        base.InitParameters();
        AddParameter("pageSize", "query", false);
        AddParameter("pageToken", "query", false);
      }
    }

    public class CreateRequest : PhotosLibraryBaseServiceRequest<Album> {
      public CreateRequest(IClientService service, CreateAlbumRequest body) : base(service) {
        Body = body;
        InitParameters();
      }

      private CreateAlbumRequest Body { get; set; }

      protected override object GetBody() => Body;

      public override string MethodName => "create";
      public override string HttpMethod => "POST";
      public override string RestPath => "v1/albums";
    }
  }

  /// <summary>The "mediaItems" collection.</summary>
  public class MediaItemsResource {
    private readonly IClientService service;

    public MediaItemsResource(IClientService service) {
      this.service = service;
    }

    /// <summary>mediaItems.get</summary>
    public virtual GetRequest Get(string mediaItemId) => new GetRequest(service, mediaItemId);

    /// <summary>mediaItems.search: the library's items, page by page.</summary>
    public virtual SearchRequest Search(SearchMediaItemsRequest body) => new SearchRequest(service, body);

    public class GetRequest : PhotosLibraryBaseServiceRequest<MediaItem> {
      public GetRequest(IClientService service, string mediaItemId) : base(service) {
        MediaItemId = mediaItemId;
        InitParameters();
      }

      [RequestParameter("mediaItemId", RequestParameterType.Path)]
      public virtual string MediaItemId { get; private set; }

      public override string MethodName => "get";
      public override string HttpMethod => "GET";
      public override string RestPath => "v1/mediaItems/{+mediaItemId}";

      protected override void InitParameters() {
        base.InitParameters();
        AddParameter("mediaItemId", "path", true, @"^[^/]+$");
      }
    }

    public class SearchRequest : PhotosLibraryBaseServiceRequest<SearchMediaItemsResponse> {
      public SearchRequest(IClientService service, SearchMediaItemsRequest body) : base(service) {
        Body = body;
        InitParameters();
      }

      private SearchMediaItemsRequest Body { get; set; }

      protected override object GetBody() => Body;

      public override string MethodName => "search";
      public override string HttpMethod => "POST";
      public override string RestPath => "v1/mediaItems:search";
    }
  }
}
