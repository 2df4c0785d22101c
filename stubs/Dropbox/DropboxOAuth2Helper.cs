// Stand-in for the Dropbox.Api NuGet package (not available here), written from Jalveren's calls in
// src/DropboxSystem.cs. It makes real HTTP calls to Dropbox's OAuth2 endpoints (code flow).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api {
  /// <summary>The OAuth2 code flow: the authorize page, then the exchange of its code for a token.</summary>
  public static class DropboxOAuth2Helper {
    private const string AuthorizeUrl = "https://www.dropbox.com/oauth2/authorize";
    private const string TokenUrl = "https://api.dropboxapi.com/oauth2/token";

    /// <summary>The page where the user allows the app; without a redirect URI Dropbox shows the code to copy.</summary>
    public static Uri GetAuthorizeUri(string clientId, bool disableSignup) {
      var query = "response_type=code&client_id=" + Uri.EscapeDataString(clientId ?? "");
      if (disableSignup)
        query += "&disable_signup=true";
      return new Uri(AuthorizeUrl + "?" + query);
    }

    /// <summary>Exchanges the code shown by the authorize page for an access token.</summary>
    public static async Task<OAuth2Response> ProcessCodeFlowAsync(string code, string appKey, string appSecret) {
      using var content = new FormUrlEncodedContent(new Dictionary<string, string> {
        ["code"] = code ?? "",
        ["grant_type"] = "authorization_code",
        ["client_id"] = appKey ?? "",
        ["client_secret"] = appSecret ?? ""
      });

      using var response = await DropboxTransport.Http.PostAsync(TokenUrl, content).ConfigureAwait(false);
      var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
      if (!response.IsSuccessStatusCode)
        throw DropboxTransport.Error("oauth2/token", response, body);

      return new OAuth2Response((string) JObject.Parse(body)["access_token"]);
    }
  }

  /// <summary>The token endpoint's answer.</summary>
  public class OAuth2Response {
    public string AccessToken { get; }

    internal OAuth2Response(string accessToken) {
      AccessToken = accessToken;
    }
  }
}
