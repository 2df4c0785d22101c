/*
 * Declares an installed-app authorization contract over the Google APIs OAuth2 flow and code
 * receiver types.
 */
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Util.Store;

namespace Jalveren
{
    public interface IGoogleHelperAuthorizationCodeInstalledApp
    {
        IAuthorizationCodeFlow Flow { get; }

        ICodeReceiver CodeReceiver { get; }

        /// <summary>
        /// Yields a UserCredential for userId; what isNew changes is left to each implementation.
        /// </summary>
        Task<UserCredential> AuthorizeAsync(string userId, CancellationToken taskCancellationToken, bool isNew);
    }
}
