// Stand-in for the Dropbox.Api NuGet package (not available here), written from Jalveren's calls in
// src/DropboxSystem.cs. It makes real HTTP calls to Dropbox API v2 (files/list_folder and
// files/list_folder/continue, files/delete_v2, files/create_folder_v2, files/download, files/upload).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dropbox.Api.Stone;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api.Files {
  /// <summary>The files/* endpoints. Paths are Dropbox paths: "" for the root, else starting with "/".</summary>
  public class FilesRoutes {
    private readonly DropboxTransport transport;

    internal FilesRoutes(DropboxTransport transport) {
      this.transport = transport;
    }

    /// <summary>files/list_folder: one call, so one page of entries (the API's own page size unless
    /// <paramref name="limit"/> is given); while the result HasMore, BeginListFolderContinue with its
    /// Cursor gives the next. <paramref name="sharedLinkUrl"/> lists a shared link's
    /// folder; <paramref name="includePropertyGroupTemplateIds"/> asks for those property groups.</summary>
    public IAsyncResult BeginListFolder(string path, bool recursive, bool includeMediaInfo, bool includeDeleted,
      bool includeHasExplicitSharedMembers, bool includeMountedFolders, uint? limit, string sharedLinkUrl,
      IEnumerable<string> includePropertyGroupTemplateIds, bool includeNonDownloadableFiles,
      AsyncCallback callback, object callbackState) {
      var arg = new JObject {
        ["path"] = path ?? "",
        ["recursive"] = recursive,
        ["include_media_info"] = includeMediaInfo,
        ["include_deleted"] = includeDeleted,
        ["include_has_explicit_shared_members"] = includeHasExplicitSharedMembers,
        ["include_mounted_folders"] = includeMountedFolders,
        ["include_non_downloadable_files"] = includeNonDownloadableFiles
      };
      if (limit != null)
        arg["limit"] = limit.Value;
      if (sharedLinkUrl != null)
        arg["shared_link"] = new JObject { ["url"] = sharedLinkUrl };
      if (includePropertyGroupTemplateIds != null)
        arg["include_property_groups"] = new JObject {
          [".tag"] = "filter_some", ["filter_some"] = new JArray(includePropertyGroupTemplateIds.ToArray<object>())
        };

      return AsyncPattern.Begin(ListFolderAsync("files/list_folder", arg), callback, callbackState);
    }

    public ListFolderResult EndListFolder(IAsyncResult asyncResult) {
      return AsyncPattern.End<ListFolderResult>(asyncResult);
    }

    /// <summary>files/list_folder/continue: the page after the one whose Cursor is given.</summary>
    public IAsyncResult BeginListFolderContinue(string cursor, AsyncCallback callback, object callbackState = null) {
      return AsyncPattern.Begin(ListFolderAsync("files/list_folder/continue", new JObject { ["cursor"] = cursor }),
        callback, callbackState);
    }

    public ListFolderResult EndListFolderContinue(IAsyncResult asyncResult) {
      return AsyncPattern.End<ListFolderResult>(asyncResult);
    }

    /// <summary>files/delete_v2: deletes a file or a folder with all it holds.</summary>
    public IAsyncResult BeginDeleteV2(string path) {
      return AsyncPattern.Begin(DeleteV2Async(path));
    }

    public DeleteResult EndDeleteV2(IAsyncResult asyncResult) {
      return AsyncPattern.End<DeleteResult>(asyncResult);
    }

    /// <summary>files/create_folder_v2.</summary>
    public IAsyncResult BeginCreateFolderV2(string path) {
      return AsyncPattern.Begin(CreateFolderV2Async(path));
    }

    public CreateFolderResult EndCreateFolderV2(IAsyncResult asyncResult) {
      return AsyncPattern.End<CreateFolderResult>(asyncResult);
    }

    /// <summary>files/download: the End call returns once the headers are in; the content is read from the response.</summary>
    public IAsyncResult BeginDownload(string path) {
      return AsyncPattern.Begin(DownloadAsync(path));
    }

    public DownloadResponse EndDownload(IAsyncResult asyncResult) {
      return AsyncPattern.End<DownloadResponse>(asyncResult);
    }

    /// <summary>files/upload (one request, so up to the API's 150 MB per call). <paramref name="mode"/>
    /// is the write mode's tag, "add" (when null) or "overwrite"; <paramref name="propertyGroups"/> maps
    /// template ids to their field names and values.</summary>
    public IAsyncResult BeginUpload(string path, string mode, bool autorename, DateTime? clientModified, bool mute,
      IDictionary<string, IDictionary<string, string>> propertyGroups, bool strictConflict, Stream body) {
      var arg = new JObject {
        ["path"] = path,
        ["mode"] = mode ?? "add",
        ["autorename"] = autorename,
        ["mute"] = mute,
        ["strict_conflict"] = strictConflict
      };
      if (clientModified != null)
        arg["client_modified"] = clientModified.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
      if (propertyGroups != null)
        arg["property_groups"] = new JArray(propertyGroups.Select(group => new JObject {
          ["template_id"] = group.Key,
          ["fields"] = new JArray(group.Value.Select(field => new JObject {
            ["name"] = field.Key, ["value"] = field.Value
          }))
        }));

      return AsyncPattern.Begin(UploadAsync(arg, body));
    }

    public FileMetadata EndUpload(IAsyncResult asyncResult) {
      return AsyncPattern.End<FileMetadata>(asyncResult);
    }

    private async Task<ListFolderResult> ListFolderAsync(string route, JObject arg) {
      var json = await transport.RpcAsync(route, arg).ConfigureAwait(false);
      var entries = ((JArray) json["entries"] ?? new JArray())
        .Select(entry => Metadata.FromJson((JObject) entry, null)).ToList();
      return new ListFolderResult(entries, (string) json["cursor"], (bool?) json["has_more"] ?? false);
    }

    private async Task<DeleteResult> DeleteV2Async(string path) {
      var json = await transport.RpcAsync("files/delete_v2", new JObject { ["path"] = path }).ConfigureAwait(false);
      return new DeleteResult(Metadata.FromJson((JObject) json["metadata"], null));
    }

    private async Task<CreateFolderResult> CreateFolderV2Async(string path) {
      var json = await transport.RpcAsync("files/create_folder_v2", new JObject { ["path"] = path, ["autorename"] = false })
        .ConfigureAwait(false);
      return new CreateFolderResult((FolderMetadata) Metadata.FromJson((JObject) json["metadata"], "folder"));
    }

    private async Task<DownloadResponse> DownloadAsync(string path) {
      var response = await transport.DownloadAsync("files/download", new JObject { ["path"] = path }).ConfigureAwait(false);
      return new DownloadResponse(response);
    }

    private async Task<FileMetadata> UploadAsync(JObject arg, Stream body) {
      var json = await transport.UploadAsync("files/upload", arg, body).ConfigureAwait(false);
      return (FileMetadata) Metadata.FromJson(json, "file");
    }
  }

  /// <summary>files/list_folder's (and /continue's) answer: a page of entries, and whether more follow.</summary>
  public class ListFolderResult {
    public IList<Metadata> Entries { get; }
    public string Cursor { get; }
    public bool HasMore { get; }

    internal ListFolderResult(IList<Metadata> entries, string cursor, bool hasMore) {
      Entries = entries;
      Cursor = cursor;
      HasMore = hasMore;
    }
  }

  /// <summary>files/delete_v2's answer: what was deleted.</summary>
  public class DeleteResult {
    public Metadata Metadata { get; }

    internal DeleteResult(Metadata metadata) {
      Metadata = metadata;
    }
  }

  /// <summary>files/create_folder_v2's answer: the new folder.</summary>
  public class CreateFolderResult {
    public FolderMetadata Metadata { get; }

    internal CreateFolderResult(FolderMetadata metadata) {
      Metadata = metadata;
    }
  }
}
