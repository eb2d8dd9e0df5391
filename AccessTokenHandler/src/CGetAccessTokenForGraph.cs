/*
 * Obtains an app-only access token for Microsoft Graph through the OAuth client-credentials grant,
 * by one of three routes chosen with CEnumMethodType. GetAccessToken is the entry point. While
 * m_TokenExpiresAt lies in the future it returns the cached m_strAccessToken; otherwise it calls
 * the REST, MSAL or HttpClient helper. Each helper writes a new token into that shared field and
 * reports success as a bool. Failures reach the caller as a null return with a message in the ref
 * parameter strErrMsg, and exception details go to the shared logger.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace AccessTokenHandler
{
    #region Enum
    /// <summary>
    /// Selects which helper GetAccessToken uses to fetch a new token; the explicit values fix each
    /// member's integer form.
    /// </summary>
    public enum CEnumMethodType
    {
        UsingRestClient=0,
        UsingSDK=1,
        UsingHttpClient=2
    }
    #endregion
    public class CGetAccessTokenForGraph
    {
        /// <summary>
        /// Holds the last token fetched by any of the three helpers and is returned as-is while it
        /// is considered fresh.
        /// </summary>
        private string m_strAccessToken;
        /// <summary>
        /// Defaults to DateTime.MinValue, so the first GetAccessToken call always fetches a token;
        /// only GenerateAccessToken assigns it.
        /// </summary>
        private DateTime m_TokenExpiresAt;

        #region Public Method
        /// <summary>
        /// Returns the token on success and null on any failure, with strErrMsg then holding the
        /// reason from the helper or the caught exception.
        /// </summary>
        public string GetAccessToken(string strClientId,string strCientSecret,string strTenantId,CEnumMethodType enumMethodType,ref string strErrMsg,string strErrorFilePath)
        {
            try
            {
                // A negative difference means the stored expiry is already past, so a new token is
                // needed; otherwise the else branch returns the cached token without a request.
                if (m_TokenExpiresAt.Subtract(DateTime.Now)<TimeSpan.Zero)
                {
                    // A value outside the three members matches no case and falls through to the
                    // null return.
                    switch (enumMethodType)
                    {
                        case CEnumMethodType.UsingRestClient:
                            if (GenerateAccessToken(strClientId, strCientSecret, strTenantId, ref strErrMsg,strErrorFilePath))
                                    return m_strAccessToken;
                            break;
                        case CEnumMethodType.UsingSDK:
                            if (GetTokenUsingSDK(strClientId, strCientSecret, strTenantId, ref strErrMsg))
                                    return m_strAccessToken;
                            break;
                        case CEnumMethodType.UsingHttpClient:
                            if (GetTokenUsingHttp(strClientId, strCientSecret, strTenantId, ref strErrMsg))
                                    return m_strAccessToken;
                            break;
                    }
                }
                else
                    return m_strAccessToken;
            }
            catch (Exception ex)
            {
                // The caller gets only the outer message, while the log gets the whole chain plus
                // the stack trace.
                strErrMsg = ex.Message;
                string strErrorDetail = ex.Message;
                var outerException = ex;
                // Appends each inner exception's message with no separator, so an outer "A"
                // wrapping an inner "B" gives "AB" before the outer stack trace.
                while (ex.InnerException != null)
                {
                    strErrorDetail = strErrorDetail + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strErrorDetail = strErrorDetail + "StackTrace" + outerException.StackTrace;
                logHandler.CLogger.GetInstance().WriteErrorLog(strErrorDetail);
            }
            return null;
            
        }
        #endregion
        #region Private Method
        private bool GenerateAccessToken(string strClientId, string strCientSecret, string strTenantId,ref string strErrMsg,string strErrorFilePath)
        {
            try
            {
                // Uses the v1 token endpoint, which names the target API with a resource parameter
                // rather than a scope.
                string strUrl = "https://login.microsoftonline.com/" + strTenantId + "/oauth2/token?api-version=1.0";
                RestRequest request = new RestRequest();
                request.Method = Method.POST;
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("client_id", strClientId);
                request.AddParameter("client_secret", strCientSecret);
                request.AddParameter("grant_type", "client_credentials");
                request.AddParameter("resource", "https://graph.microsoft.com");
                RestSharp.IRestClient client = new RestClient(strUrl);
                RestSharp.IRestResponse response = client.Execute(request);
                // If the body is not JSON, either JObject.Parse call throws and the catch block
                // returns false with the parse error as strErrMsg.
                if (response.IsSuccessful)
                {
                    logHandler.CLogger.GetInstance().processInfoLog("Connection created sucessfully");
                    var content = JObject.Parse(response.Content);
                    m_strAccessToken = (string)content["access_token"];
                    // The expiry is set to a fixed 40 minutes from now rather than read from the
                    // response.
                    m_TokenExpiresAt = DateTime.Now.AddMinutes(40);
                }
                else
                {
                    var errorMessage = JObject.Parse(response.Content);
                    string strErrVal = (string)errorMessage["error"];
                    string strErrDesc = (string)errorMessage["error_description"];
                    strErrMsg = "Error_Code: " + strErrVal + "\r\nError_Message: " + strErrDesc;
                    string strFinal = "Status: Failed\r\nStatus_Message: " + strErrDesc;
                    logHandler.CLogger.GetInstance().processInfoLog("failed in creating connection\n"+ strFinal);
                    logHandler.CLogger.GetInstance().WriteErrorInfoLog(strFinal, strErrorFilePath);
                    // The detailed code and description are logged first, because strErrMsg is
                    // then replaced by a generic message for the caller.
                    logHandler.CLogger.GetInstance().WriteErrorLog(strErrMsg);
                    strErrMsg = "Error while getting access token";
                    return false;
                }
            }
            catch (Exception ex)
            {
                strErrMsg = ex.Message;
                string strErrorDetail = ex.Message;
                var outerException = ex;
                while (ex.InnerException != null)
                {
                    strErrorDetail = strErrorDetail + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strErrorDetail = strErrorDetail + "StackTrace" + outerException.StackTrace;
                logHandler.CLogger.GetInstance().WriteErrorLog(strErrorDetail);
                return false;
            }
            // Reached only through the success branch, since the failure branch and the catch
            // block both return false first.
            return true;
        }
        public bool GetTokenUsingSDK(string strClientId, string strCientSecret, string strTenantId, ref string strErrMsg)
        {
            try
            {
                // The ".default" scope asks for the application permissions already granted to the
                // app, as the client-credentials grant requires.
                string[] scopes = new string[] {"https://graph.microsoft.com/.default"};
                // A new confidential client is built on every call, so nothing from an earlier
                // acquisition is reused here.
                IConfidentialClientApplication app = ConfidentialClientApplicationBuilder.Create(strClientId)
               .WithClientSecret(strCientSecret)
               .WithAuthority(new Uri("https://login.microsoftonline.com/" + strTenantId))
               .Build();
                // Blocks on the asynchronous call; failures arrive wrapped, which is why the catch
                // block walks the inner exceptions.
                var result = app.AcquireTokenForClient(scopes).ExecuteAsync().Result;
                m_strAccessToken = result.AccessToken;
                return true;
            }
            catch (Exception ex)
            {
                var strErrorDetail = ex.Message;
                var outerException = ex;
                while (ex.InnerException != null)
                {
                    strErrorDetail = strErrorDetail + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                // Unlike the other catch blocks, the caller gets the full message chain, without
                // the stack trace.
                strErrMsg = strErrorDetail;
                strErrorDetail = strErrorDetail + "StackTrace" + outerException.StackTrace;
                logHandler.CLogger.GetInstance().WriteErrorLog(strErrorDetail);
            }
            return false;
        }
        public bool GetTokenUsingHttp(string strClientId, string strCientSecret, string strTenantId, ref string strErrMsg)
        {
            // A new HttpClient is created per call and disposed when the method returns.
            using HttpClient client = new HttpClient();
            try
            {
                // Uses the v2.0 endpoint, which takes a scope instead of the resource parameter
                // used in GenerateAccessToken.
                string apiUrl = "https://login.microsoftonline.com/" + strTenantId + "/oauth2/v2.0/token";
                var content = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("grant_type", "client_credentials"),
                        new KeyValuePair<string, string>("client_id", strClientId),
                        new KeyValuePair<string, string>("client_secret", strCientSecret),
                        new KeyValuePair<string, string>("scope", "https://graph.microsoft.com/.default")
                    });
                using var response = client.PostAsync(apiUrl, content).Result;
                if (response.IsSuccessStatusCode)
                {
                    var jsonObject = JsonSerializer.Deserialize<JsonElement>(response.Content.ReadAsStringAsync().Result);
                    // GetProperty throws if access_token is missing, which leads to the catch
                    // block and a false return.
                    m_strAccessToken = jsonObject.GetProperty("access_token").GetString();
                    return true;
                }
                else
                    strErrMsg = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                var strErrorDetail = ex.Message;
                var outerException = ex;
                while (ex.InnerException != null)
                {
                    strErrorDetail = strErrorDetail + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strErrMsg = strErrorDetail;
                strErrorDetail = strErrorDetail + "StackTrace" + outerException.StackTrace;
                logHandler.CLogger.GetInstance().WriteErrorLog(strErrorDetail);
            }
            // Reached after a failed status or a caught exception; the success path has already
            // returned true.
            return false;
        }
        #endregion
    }
}
