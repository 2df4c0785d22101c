// Stand-in for the Dropbox.Api NuGet package (not available here), written from Jalveren's calls in
// src/DropboxSystem.cs. It makes real HTTP calls to Dropbox API v2 (users/get_current_account).
using System;
using System.Threading.Tasks;

namespace Dropbox.Api.Users {
  /// <summary>The users/* endpoints.</summary>
  public class UsersRoutes {
    private readonly DropboxTransport transport;

    internal UsersRoutes(DropboxTransport transport) {
      this.transport = transport;
    }

    public IAsyncResult BeginGetCurrentAccount(AsyncCallback callback, object callbackState) {
      return AsyncPattern.Begin(GetCurrentAccountAsync(), callback, callbackState);
    }

    public FullAccount EndGetCurrentAccount(IAsyncResult asyncResult) {
      return AsyncPattern.End<FullAccount>(asyncResult);
    }

    private async Task<FullAccount> GetCurrentAccountAsync() {
      var json = await transport.RpcAsync("users/get_current_account", null).ConfigureAwait(false);
      return new FullAccount((string) json["email"]);
    }
  }

  /// <summary>The account the token belongs to.</summary>
  public class FullAccount {
    public string Email { get; }

    internal FullAccount(string email) {
      Email = email;
    }
  }
}
