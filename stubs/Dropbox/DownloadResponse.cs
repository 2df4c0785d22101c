// Stand-in for the Dropbox.Api NuGet package (not available here), written from Jalveren's calls in
// src/DropboxSystem.cs. It reads the body of a real HTTP download from Dropbox API v2.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dropbox.Api.Stone {
  /// <summary>A started download whose content has not been read yet; disposing it releases the connection.</summary>
  public class DownloadResponse : IDisposable {
    private readonly HttpResponseMessage response;

    internal DownloadResponse(HttpResponseMessage response) {
      this.response = response;
    }

    /// <summary>Reads the whole file into memory.</summary>
    public async Task<byte[]> GetContentAsByteArrayAsync() {
      return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
    }

    public void Dispose() {
      response.Dispose();
    }
  }
}
