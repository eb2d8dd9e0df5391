/*
 * Gets an app-only OAuth token through MSAL's client-credentials flow and uses it to open an
 * Aspose EWS client on the Office 365 Exchange endpoint. GetEWSClient sets the TLS versions,
 * blocks until GetAccessToken returns, pairs the token with the mailbox user name, then connects.
 */
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange.WebService;
using Microsoft.Identity.Client;
using System.Net;
using System.Threading.Tasks;

namespace MsgToEWSMigrator
{
    internal class CAccessTokenManager
    {
        public static async Task<string> GetAccessToken(CAccessParameters accessParameters)
        {
            // A new confidential client application is built on every call from the ClientId,
            // ClientSecret and TenantId.
            IConfidentialClientApplication confidentialClientApplication = ConfidentialClientApplicationBuilder
                                                                           .Create(accessParameters.ClientId)
                                                                           .WithClientSecret(accessParameters.ClientSecret)
                                                                           .WithTenantId(accessParameters.TenantId)
                                                                           .Build();
            // Blocking on Result makes the token request finish here, so the returned task is
            // already complete.
            AuthenticationResult authenticationResult = confidentialClientApplication.AcquireTokenForClient(accessParameters.Scopes).ExecuteAsync().Result;

            return authenticationResult.AccessToken;
        }

        public static IEWSClient GetEWSClient(CAccessParameters accessParameters, string strUserName)
        {
            // This is a process-wide setting, so later connections in the same process are also
            // limited to TLS 1.2 and 1.3.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12
                                                   | SecurityProtocolType.Tls13;

            // Get OAuth access token
            string accessToken = CAccessTokenManager.GetAccessToken(accessParameters).Result;
            // The token comes from the app's own credentials, while strUserName names the mailbox
            // the EWS calls will use.
            var networkCredentials = new OAuthNetworkCredential(strUserName, accessToken);

            // Create EWSClient instance for Office 365
            string EwsUrl = "https://outlook.office365.com/EWS/Exchange.asmx";
            return EWSClient.GetEWSClient(EwsUrl, networkCredentials);
        }
    }
}
