// Stand-in for the Dropbox.Api NuGet package (not available here), written from Jalveren's calls in
// src/DropboxSystem.cs. It makes real HTTP calls to Dropbox's public API v2 with a Bearer token.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Dropbox.Api.Files;
using Dropbox.Api.Users;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api {
  /// <summary>A client for one Dropbox account, given its OAuth2 access token.</summary>
  public class DropboxClient {
    public UsersRoutes Users { get; }
    public FilesRoutes Files { get; }

    public DropboxClient(string oauth2AccessToken) {
      var transport = new DropboxTransport(oauth2AccessToken);
      Users = new UsersRoutes(transport);
      Files = new FilesRoutes(transport);
    }
  }

  /// <summary>The HTTP side: RPC calls (JSON in, JSON out) and content calls (Dropbox-API-Arg header).</summary>
  internal class DropboxTransport {
    internal static readonly HttpClient Http = new HttpClient();

    private const string ApiHost = "https://api.dropboxapi.com/2/";
    private const string ContentHost = "https://content.dropboxapi.com/2/";

    private readonly string accessToken;

    internal DropboxTransport(string accessToken) {
      this.accessToken = accessToken;
    }

    /// <summary>POSTs <paramref name="arg"/> as JSON (no body when null) and returns the JSON answer.</summary>
    internal async Task<JObject> RpcAsync(string route, JObject arg) {
      using var request = NewRequest(ApiHost + route);
      if (arg != null) {
        request.Content = new StringContent(arg.ToString(Formatting.None), Encoding.UTF8);
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
      }

      using var response = await Http.SendAsync(request).ConfigureAwait(false);
      var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
      if (!response.IsSuccessStatusCode)
        throw Error(route, response, body);
      return Parse(body);
    }

    /// <summary>POSTs <paramref name="content"/> as the body, with the arguments in the Dropbox-API-Arg header.</summary>
    internal async Task<JObject> UploadAsync(string route, JObject arg, Stream content) {
      using var request = NewRequest(ContentHost + route);
      request.Headers.TryAddWithoutValidation("Dropbox-API-Arg", HeaderArg(arg));
      request.Content = new StreamContent(content);
      request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

      using var response = await Http.SendAsync(request).ConfigureAwait(false);
      var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
      if (!response.IsSuccessStatusCode)
        throw Error(route, response, body);
      return Parse(body);
    }

    /// <summary>Starts a download; the caller owns (and disposes) the returned response and its content.</summary>
    internal async Task<HttpResponseMessage> DownloadAsync(string route, JObject arg) {
      using var request = NewRequest(ContentHost + route);
      request.Headers.TryAddWithoutValidation("Dropbox-API-Arg", HeaderArg(arg));

      var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
      if (!response.IsSuccessStatusCode) {
        using (response) {
          var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
          throw Error(route, response, body);
        }
      }

      return response;
    }

    // Dates stay strings here (Metadata reads them as UTC), not Newtonsoft's local-time guesses.
    internal static JObject Parse(string body) {
      return JsonConvert.DeserializeObject<JObject>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
    }

    private HttpRequestMessage NewRequest(string url) {
      var request = new HttpRequestMessage(HttpMethod.Post, url);
      request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken ?? "");
      return request;
    }

    // HTTP headers carry ASCII only, so the JSON in Dropbox-API-Arg escapes everything else as \uXXXX.
    private static string HeaderArg(JObject arg) {
      return JsonConvert.SerializeObject(arg, new JsonSerializerSettings {
        Formatting = Formatting.None, StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
      });
    }

    internal static HttpRequestException Error(string route, HttpResponseMessage response, string body) {
      var summary = body;
      try {
        var json = JObject.Parse(body);
        summary = (string) (json["error_summary"] ?? json["error_description"] ?? json["error"]) ?? body;
      }
      catch (JsonException) {
      }

      return new HttpRequestException(
        $"Dropbox {route} failed: {(int) response.StatusCode} {response.ReasonPhrase}: {summary}",
        null, response.StatusCode);
    }
  }

  /// <summary>Begin/End (IAsyncResult) pairs over tasks.</summary>
  internal static class AsyncPattern {
    internal static IAsyncResult Begin<T>(Task<T> task, AsyncCallback callback = null, object state = null) {
      if (callback == null && state == null)
        return task;

      // The IAsyncResult handed out must carry the caller's state, so the task is relayed.
      var relay = new TaskCompletionSource<T>(state);
      task.ContinueWith(t => {
        if (t.IsFaulted)
          relay.TrySetException(t.Exception.InnerExceptions);
        else if (t.IsCanceled)
          relay.TrySetCanceled();
        else
          relay.TrySetResult(t.Result);
        callback?.Invoke(relay.Task);
      }, TaskScheduler.Default);
      return relay.Task;
    }

    /// <summary>Waits for the call and returns its result, or throws its own exception.</summary>
    internal static T End<T>(IAsyncResult asyncResult) {
      if (asyncResult is not Task<T> task)
        throw new ArgumentException("The IAsyncResult does not come from the matching Begin call.", nameof(asyncResult));
      return task.GetAwaiter().GetResult();
    }
  }
}
