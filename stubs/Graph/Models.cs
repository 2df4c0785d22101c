// Stand-in for the Microsoft.Graph 4.x client surface (the Drive/DriveItem model classes),
// written from Jalveren's calls in src/OneDriveSystem.cs; filled from real Microsoft Graph v1.0 REST responses.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    public class Drive
    {
        [JsonProperty("quota")]
        public Quota Quota { get; set; }
    }

    public class Quota
    {
        [JsonProperty("total")]
        public long? Total { get; set; }

        [JsonProperty("used")]
        public long? Used { get; set; }
    }

    public class DriveItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("size")]
        public long? Size { get; set; }

        [JsonProperty("webUrl")]
        public string WebUrl { get; set; }

        [JsonProperty("lastModifiedDateTime")]
        public DateTimeOffset? LastModifiedDateTime { get; set; }

        [JsonProperty("folder")]
        public Folder Folder { get; set; }

        [JsonProperty("file")]
        public File File { get; set; }

        [JsonProperty("parentReference")]
        public ItemReference ParentReference { get; set; }

        [JsonProperty("children")]
        public DriveItemChildrenCollectionPage Children { get; set; }
    }

    /// <summary>The folder facet; its presence marks a folder.</summary>
    public class Folder
    {
    }

    /// <summary>The file facet; its presence marks a file.</summary>
    public class File
    {
        [JsonProperty("hashes")]
        public Hashes Hashes { get; set; }
    }

    public class Hashes
    {
        [JsonProperty("sha1Hash")]
        public string Sha1Hash { get; set; }
    }

    public class ItemReference
    {
        /// <summary>E.g. "/drive/root:/Docs" (percent-encoded as Graph sends it).</summary>
        [JsonProperty("path")]
        public string Path { get; set; }
    }

    /// <summary>One page of an item's children, as returned by one GET.</summary>
    public class DriveItemChildrenCollectionPage : List<DriveItem>
    {
    }

    public class UploadSession
    {
        [JsonProperty("uploadUrl")]
        public string UploadUrl { get; set; }
    }
}
