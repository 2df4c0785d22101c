using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;

namespace Jalveren
{
    /// <summary>
    /// Signs a user in for an installed app. A stored token is used when there is one; otherwise
    /// only isNew opens the consent page through the code receiver, and null means no sign-in.
    /// </summary>
    public class GoogleHelperAuthorizationCodeInstalledApp : IGoogleHelperAuthorizationCodeInstalledApp
    {
        public IAuthorizationCodeFlow Flow { get; }

        public ICodeReceiver CodeReceiver { get; }

        public GoogleHelperAuthorizationCodeInstalledApp(IAuthorizationCodeFlow flow, ICodeReceiver codeReceiver)
        {
            Flow = flow;
            CodeReceiver = codeReceiver;
        }

        public async Task<UserCredential> AuthorizeAsync(string userId, CancellationToken taskCancellationToken, bool isNew)
        {
            var token = await Flow.LoadTokenAsync(userId, taskCancellationToken).ConfigureAwait(false);
            if (token != null && (token.RefreshToken != null || !token.IsStale))
            {
                return new UserCredential(Flow, userId, token);
            }

            if (!isNew)
            {
                return null;
            }

            var redirectUri = CodeReceiver.RedirectUri;
            var authorizationUrl = Flow.CreateAuthorizationCodeRequest(redirectUri);
            var response = await CodeReceiver.ReceiveCodeAsync(authorizationUrl, taskCancellationToken).ConfigureAwait(false);
            if (string.IsNullOrEmpty(response.Code))
            {
                return null;
            }

            token = await Flow.ExchangeCodeForTokenAsync(userId, response.Code, redirectUri, taskCancellationToken).ConfigureAwait(false);
            return new UserCredential(Flow, userId, token);
        }
    }
}
