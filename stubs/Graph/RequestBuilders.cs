// Stand-in for the Microsoft.Graph 4.x client surface (request builders and requests under client.Me.Drive),
// written from Jalveren's calls in src/OneDriveSystem.cs. It does real Microsoft Graph v1.0 REST calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    /// <summary>/me</summary>
    public class UserRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal UserRequestBuilder(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public DriveRequestBuilder Drive => new DriveRequestBuilder(client, url + "/drive");
    }

    /// <summary>/me/drive</summary>
    public class DriveRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal DriveRequestBuilder(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public DriveItemRequestBuilder Root => new DriveItemRequestBuilder(client, url + "/root");

        public DriveItemsCollectionRequestBuilder Items => new DriveItemsCollectionRequestBuilder(client, url + "/items");

        public DriveRequest Request() => new DriveRequest(client, url);
    }

    public class DriveRequest
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal DriveRequest(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        /// <summary>GET /me/drive</summary>
        public Task<Drive> GetAsync() => client.SendAsync<Drive>(HttpMethod.Get, url);
    }

    /// <summary>/me/drive/items, indexed by item id.</summary>
    public class DriveItemsCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal DriveItemsCollectionRequestBuilder(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public DriveItemRequestBuilder this[string id] => new DriveItemRequestBuilder(client, url + "/" + Uri.EscapeDataString(id));
    }

    /// <summary>One drive item: /me/drive/root, /me/drive/items/{id}, or .../{id}:/{path}:</summary>
    public class DriveItemRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal DriveItemRequestBuilder(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public DriveItemChildrenCollectionRequestBuilder Children => new DriveItemChildrenCollectionRequestBuilder(client, url + "/children");

        public DriveItemContentRequestBuilder Content => new DriveItemContentRequestBuilder(client, url + "/content");

        /// <summary>Addresses an item by a path relative to this one: {item}:/{path}:</summary>
        public DriveItemRequestBuilder ItemWithPath(string path)
        {
            var escaped = string.Join("/", (path ?? "").Trim('/').Split('/').Select(Uri.EscapeDataString));
            return new DriveItemRequestBuilder(client, url + ":/" + escaped + ":");
        }

        /// <summary>
        /// The SDK's CreateUploadSession also accepts the item's uploadable properties, such as a
        /// conflict behaviour; here none can be given, and PostAsync always sends an empty JSON
        /// object.
        /// </summary>
        public DriveItemCreateUploadSessionRequestBuilder CreateUploadSession() =>
            new DriveItemCreateUploadSessionRequestBuilder(client, url + "/createUploadSession");

        public DriveItemRequest Request() => new DriveItemRequest(client, url);
    }

    public class DriveItemRequest
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal DriveItemRequest(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        /// <summary>DELETE the item (it goes to the OneDrive recycle bin).</summary>
        public async Task DeleteAsync()
        {
            // A failed status reaches the caller as the client's HttpRequestException, where the
            // SDK throws its ServiceException.
            using (await client.SendAsync(HttpMethod.Delete, url).ConfigureAwait(false))
            {
            }
        }
    }

    /// <summary>{item}/children</summary>
    public class DriveItemChildrenCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal DriveItemChildrenCollectionRequestBuilder(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public DriveItemChildrenCollectionRequest Request() => new DriveItemChildrenCollectionRequest(client, url);
    }

    public class DriveItemChildrenCollectionRequest
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal DriveItemChildrenCollectionRequest(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        /// <summary>GET one page (the first) of the children.</summary>
        public async Task<DriveItemChildrenCollectionPage> GetAsync()
        {
            // Only the value array is read, and the response's @odata.nextLink is dropped. The
            // SDK's page carries a NextPageRequest for the remaining children; here a caller only
            // ever sees the first page.
            var response = await client.SendAsync<ChildrenResponse>(HttpMethod.Get, url).ConfigureAwait(false);
            var page = new DriveItemChildrenCollectionPage();
            if (response?.Value != null)
            {
                page.AddRange(response.Value);
            }
            return page;
        }

        /// <summary>POST a new child (e.g. a folder) and return the created item.</summary>
        public Task<DriveItem> AddAsync(DriveItem driveItem) => client.SendAsync<DriveItem>(HttpMethod.Post, url, driveItem);

        private class ChildrenResponse
        {
            [JsonProperty("value")]
            public List<DriveItem> Value { get; set; }
        }
    }

    /// <summary>{item}/content</summary>
    public class DriveItemContentRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal DriveItemContentRequestBuilder(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        /// <param name="options">Extra request headers, or null.</param>
        public DriveItemContentRequest Request(IEnumerable<KeyValuePair<string, string>> options = null) =>
            new DriveItemContentRequest(client, url, options);
    }

    public class DriveItemContentRequest
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly IEnumerable<KeyValuePair<string, string>> headers;

        internal DriveItemContentRequest(GraphServiceClient client, string url, IEnumerable<KeyValuePair<string, string>> headers)
        {
            this.client = client;
            this.url = url;
            this.headers = headers;
        }

        /// <summary>GET the file's bytes (Graph answers with a redirect to a pre-authenticated download URL, which is followed).</summary>
        public async Task<Stream> GetAsync()
        {
            using (var response = await client.SendAsync(HttpMethod.Get, url, null, headers).ConfigureAwait(false))
            {
                var content = new MemoryStream();
                await response.Content.CopyToAsync(content).ConfigureAwait(false);
                content.Position = 0;
                return content;
            }
        }
    }

    /// <summary>{item}/createUploadSession</summary>
    public class DriveItemCreateUploadSessionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal DriveItemCreateUploadSessionRequestBuilder(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public DriveItemCreateUploadSessionRequest Request() => new DriveItemCreateUploadSessionRequest(client, url);
    }

    public class DriveItemCreateUploadSessionRequest
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal DriveItemCreateUploadSessionRequest(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        /// <summary>POST createUploadSession; the returned session's UploadUrl takes the byte ranges.</summary>
        public Task<UploadSession> PostAsync() => client.SendAsync<UploadSession>(HttpMethod.Post, url, new object());
    }
}
