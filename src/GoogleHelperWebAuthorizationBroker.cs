using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Util.Store;

namespace Jalveren
{
    /// <summary>
    /// Google sign-in from the app's client secrets, with the token kept in dataStore. isNew asks
    /// for a new sign-in; without it only a stored token is used and the result may be null.
    /// </summary>
    public static class GoogleHelperWebAuthorizationBroker
    {
        public static Task<UserCredential> AuthorizeAsync(Stream clientSecretsStream, IEnumerable<string> scopes,
            string user, CancellationToken taskCancellationToken, IDataStore dataStore, ICodeReceiver codeReceiver,
            bool isNew)
        {
            var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = GoogleClientSecrets.FromStream(clientSecretsStream).Secrets,
                Scopes = scopes,
                DataStore = dataStore
            });
            var installedApp = new GoogleHelperAuthorizationCodeInstalledApp(flow, codeReceiver ?? new LocalServerCodeReceiver());
            return installedApp.AuthorizeAsync(user, taskCancellationToken, isNew);
        }
    }
}
