/*
 * Requests an app-only access token from the Microsoft identity platform using the OAuth2
 * client-credentials grant, and writes it into the Credentials object that was passed in. The bool
 * result reports success. On failure, the ref string carries one of three things: text built from
 * the JSON error body, a fixed message when the body is empty, or the exception message. The
 * token's expiry time is set on this side rather than read from the response.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using System;


namespace GraphHandler
{
    public class CGraphToken
    {
        public bool GenrateGraphToken(Credentials credtionalInfo, ref string strErrorMessage)
        {
            try
            {
                // The token endpoint is tenant specific; TenantId is put into the path exactly as
                // given.
                string tokenUrl = "https://login.microsoftonline.com/" + credtionalInfo.TenantId + "/oauth2/v2.0/token";
                RestRequest request = new RestRequest();
                request.Method = Method.POST;
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("client_id", credtionalInfo.ClientId);
                request.AddParameter("client_secret", credtionalInfo.ClientSecret);
                request.AddParameter("grant_type", "client_credentials");
                // The .default scope asks for the application permissions already granted to the
                // app registration, as the client-credentials grant requires.
                request.AddParameter("scope", "https://graph.microsoft.com/.default");
                RestClient client = new RestClient(tokenUrl);
                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    JObject o = JObject.Parse(response.Content);
                                        credtionalInfo.AcessToken = (string)o["access_token"];
                    // Expiry is set to 30 minutes after the local clock. It is not read from the
                    // response, so it does not follow the lifetime the server actually issued.
                    credtionalInfo.TokenExpireTime = DateTime.Now.AddMinutes(30);
                    return true;
                }
                else if (!string.IsNullOrEmpty(response.Content))
                {
                    JObject o = JObject.Parse(response.Content);
                    // These lookups expect an error object holding code and message. If the body
                    // lacks it or is not JSON, the throw lands in the catch below, which reports
                    // only the exception text.
                    string ErrorCode = (o["error"]["code"]).ToString();
                    string ErrorMesage = (o["error"]["message"]).ToString();
                    string StatusCode = response.StatusCode.ToString();
                    string StatusDescription = response.StatusDescription?.ToString();
                    strErrorMessage = "Error Occur While Creating Connection \r\n ErrorCode: " + ErrorCode + "\r\nErrorMessage: " + ErrorMesage + "\r\nStatusCode:" + StatusCode + "\r\nStatusDescription:" + StatusDescription;
                }
                else
                {
                    strErrorMessage = "Unknown Error Occured While Creating Connection.";
                }
                return false;
            }
            catch (Exception ex)
            {
                strErrorMessage = ex.Message;
                return false;
            }
        }

    }
}
