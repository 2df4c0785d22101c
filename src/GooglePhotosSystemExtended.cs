using System.Collections.Generic;
using Google;
using System;
using System.IO;
using Google.Apis.Http;
using Google.Apis.Json;
using Google.Apis.Util;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Requests;
using Google.Apis.PhotosLibrary.v1;
using Newtonsoft.Json;

namespace Jalveren
{
	/// <summary>
	/// Adds the albums batchAddMediaItems call to the Photos Library client, built the same way as
	/// the library's own generated requests.
	/// </summary>
	public static class AlbumsResourceExtension
	{
		/// <summary>Creates a batchAddMediaItems request for the provided instance.</summary>
		/// <param name="resource">The resource instance which the request will be created.</param>
		/// <param name="service">The service instance which will be used to create the request.</param>
		/// <param name="body">The body of the request.</param>
		/// <param name="albumId">Identifier of the album where the media items are added.</param>
		public static BatchAddMediaItemsRequest BatchAddMediaItems(this AlbumsResource resource, IClientService service, string albumId, BatchAddMediaItemsRequestBody body)
		{
			// Only builds the request. The caller must still execute it.
			return new BatchAddMediaItemsRequest(service, albumId, body);
		}

		/// <summary>Request to add one or more media items in a user's Google Photos library to an album.</summary>
		public class BatchAddMediaItemsRequestBody : Google.Apis.Requests.IDirectResponseSchema
		{
			/// <summary>
			/// Required. Identifier of the media items to be added. This is a required field.
			/// The maximum number of media items that can be added in one request is 50.
			/// </summary>
			[Newtonsoft.Json.JsonPropertyAttribute("mediaItemIds")]
			public virtual IList<string> MediaItemIds { get; set; }

			/// <summary>The ETag of the response.</summary>
			public virtual string ETag { get; set; }

		}

		/// <summary>Adds one or more media items in a user's Google Photos library to an album.</summary>
		public class BatchAddMediaItemsRequest : PhotosLibraryBaseServiceRequest<object>
		{
			/// <summary>Constructs a new BatchAddMediaItems request.</summary>
			public BatchAddMediaItemsRequest(Google.Apis.Services.IClientService service, string albumId, BatchAddMediaItemsRequestBody body) : base(service)
			{
				// AlbumId must be set before InitParameters so that the path template can be
				// filled in from it.
				AlbumId = albumId;
				Body = body;
				InitParameters();
			}

			/// <summary>Identifier of the album where the media items are added.</summary>
			[Google.Apis.Util.RequestParameterAttribute("albumId", Google.Apis.Util.RequestParameterType.Path)]
			public virtual string AlbumId { get; private set; }

			/// <summary>Gets or sets the body of this request.</summary>
			public BatchAddMediaItemsRequestBody Body { get; set; }

			/// <summary>
			/// The body is sent as JSON. Only MediaItemIds carries a JSON name; the ETag property
			/// is also serialized under its default name.
			/// </summary>
			protected override object GetBody() => Body;

			/// <summary>Gets the method name.</summary>
			public override string MethodName => "batchAddMediaItems";

			/// <summary>Gets the HTTP method.</summary>
			public override string HttpMethod => "POST";

			/// <summary>Gets the REST path.</summary>
			public override string RestPath => "v1/albums/{+albumId}:batchAddMediaItems";

			/// <summary>Initializes BatchAddMediaItems parameter list.</summary>
			protected override void InitParameters()
			{
				// The base parameters are registered first. Calling this twice would add "albumId"
				// twice and throw.
				base.InitParameters();
				// The pattern rejects any album id containing a slash, so the id stays a single
				// path segment in "{+albumId}".
				RequestParameters.Add("albumId", new Google.Apis.Discovery.Parameter
				{
					Name = "albumId",
					IsRequired = true,
					ParameterType = "path",
					DefaultValue = null,
					Pattern = @"^[^/]+$",
				});
			}
		}
	}

	/// <summary>Media Item</summary>
	public class GooglePhotosMediaItem
	{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
		public string Id { get; set; }
		public string Name { get; set; }
		public string Data { get; set; }
		public Int64 Size { get; set; }
		public DateTime Date { get; set; }
		public string Link { get; set; }
		public string Checksum { get; set; }
		public Int64 Width { get; set; }
		public Int64 Height { get; set; }
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
	}
}
