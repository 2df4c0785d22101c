// Stand-in for the Dropbox.Api NuGet package (not available here), written from Jalveren's calls in
// src/DropboxSystem.cs. It reads the body of a real HTTP download from Dropbox API v2.
using System.Net.Http;
using System.Threading.Tasks;

namespace Dropbox.Api.Stone {
  /// <summary>A started download whose content has not been read yet.</summary>
  public class DownloadResponse {
    private readonly HttpResponseMessage response;

    internal DownloadResponse(HttpResponseMessage response) {
      this.response = response;
    }

    /// <summary>Reads the whole file into memory and releases the connection.</summary>
    public async Task<byte[]> GetContentAsByteArrayAsync() {
      using (response)
        return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
    }
  }
}
