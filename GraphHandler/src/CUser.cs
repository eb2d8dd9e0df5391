/*
 * Calls Microsoft Graph over REST with a bearer token to list directory users and to find which of
 * them have a mailbox reachable through the REST API. GetUsers pages through /users by following
 * @odata.nextLink. GetMailBoxUSer keeps only the users from that list that have a mail address,
 * then probes each one's mailboxSettings and keeps those that answer successfully. GetUserDetail
 * fetches one user and asks ValidateUser to make the same mailboxSettings probe. Failures come
 * back through the ref strErorMessage string rather than as exceptions; caught exceptions are
 * flattened with their inner messages and the outer stack trace, and written to the migration log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RestSharp;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace GraphHandler
{
    public class CUser
    {        
        /// <summary>
        /// Returns the users whose mailboxSettings request succeeds. It returns an empty list when
        /// GetUsers finds nobody or fails, because both methods share strErorMessage.
        /// </summary>
        public List<CUserProperty> GetMailBoxUSer(string AccessToken,ref string strErorMessage)
        {
            List<CUserProperty> lMailBoxUser = new List<CUserProperty>();
            try
            {
                List<CUserProperty> lUsers = GetUsers(AccessToken, ref strErorMessage);

                // Probing runs only when users were found, no error message is set, and the token
                // is non-empty. A non-empty message passed in by the caller also skips every
                // probe.
                if(lUsers.Count > 0 && string.IsNullOrEmpty(strErorMessage) && !string.IsNullOrEmpty(AccessToken))
                {
                  
                    // Users with a null mail are dropped before probing, so they never cost a
                    // request.
                    List<CUserProperty> licensedUsers = lUsers.Where(x => x.Mail != null).ToList();

                    foreach (CUserProperty user in licensedUsers)
                    {
                        try
                        {
                            // UserPrincipalName is concatenated into the path as it stands.
                            var client = new RestClient("https://graph.microsoft.com/v1.0/users/" + user.UserPrincipalName + "/mailboxSettings");
                            var request = new RestRequest(Method.GET);
                            request.AddHeader("Authorization", "Bearer " + AccessToken);
                            IRestResponse response = client.Execute(request);
                            // A successful response means the mailbox settings are readable, which
                            // is the test for counting the user.
                            if (response.IsSuccessful)
                            {
                                lMailBoxUser.Add(user);
                            }
                            else
                            {
                                JObject jMailBoxSetting = JObject.Parse(response.Content);
                                string strErrorCode = jMailBoxSetting["error"]["code"].ToString();
                                string strErrorDesc = jMailBoxSetting["error"]["message"].ToString();
                                // These two codes mean the user has no usable mailbox, so that
                                // user is skipped silently. Any other code overwrites
                                // strErorMessage, but the loop goes on, so only the last such
                                // error survives.
                                if (strErrorCode != "MailboxNotEnabledForRESTAPI" && strErrorCode != "Request_ResourceNotFound")
                                {
                                    strErorMessage = "Error: Failed\r\n" +
                                    "Error description: " + strErrorDesc;
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // A per-user exception, such as an error body that JObject.Parse
                            // cannot read, is recorded and the loop moves to the next user.
                            strErorMessage = ex.Message;
                        }
                    }

                }
            }
            catch(Exception e)
            {
                strErorMessage = e.Message;
                string strErrorDetail = e.Message;
                Exception outerException = e;
                // Walks the inner exceptions to build the log text; the stack trace is taken from
                // the outermost exception, kept in outerException.
                while (e.InnerException != null)
                {

                    // Messages are joined with no separator; an outer "A" with inner "B" logs
                    // "AB".
                    strErrorDetail += e.InnerException.Message;
                    e = e.InnerException;
                }
                strErrorDetail = strErrorDetail + "StackTrace" + outerException.StackTrace;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Retrieving mailbox user: {0}: {1}", strErrorDetail, DateTime.Now));
            }
            return lMailBoxUser;
        }
        /// <summary>
        /// Collects every user across all result pages. If a page fails, it returns the users
        /// gathered so far along with an error message.
        /// </summary>
        public List<CUserProperty> GetUsers(string AccessToken, ref string strErorMessage)
        {
            List<CUserProperty> lUserDetails = new List<CUserProperty>();
            try
            {
                String nextLink = String.Empty;
                // $top=999 asks for up to 999 users per page.
                String requestUrl = "https://graph.microsoft.com/v1.0/users?$top=999";
                do
                {
                    var client = new RestClient(requestUrl);
                    var request = new RestRequest(Method.GET);
                    // With a null token no request is made, nextLink stays empty, and the loop
                    // ends after one pass with an empty list.
                    if (AccessToken != null)
                    {
                        request.AddHeader("Authorization", "Bearer " + AccessToken);
                        IRestResponse response = client.Execute(request);

                        if (response.IsSuccessful)
                        {
                            JObject parsed_content = JObject.Parse(response.Content);
                            // Only these fields are copied from each entry; lBussinessPhones and
                            // Selected stay unset on users from this path.
                            parsed_content["value"].Select(userDetail => new CUserProperty
                            {
                                DisplayName = (string)userDetail["displayName"],
                                GivenName = (string)userDetail["givenName"],
                                JobTitle = (string)userDetail["jobTitle"],
                                Mail = (string)userDetail["mail"],
                                MobilePhone = (string)userDetail["mobilePhone"],
                                PreferredLanguage = (string)userDetail["preferredLanguage"],
                                OfficeLocation = (string)userDetail["officeLocation"],
                                UserPrincipalName = (string)userDetail["userPrincipalName"],
                                Surname = (string)userDetail["surname"],
                                id = (string)userDetail["id"]
                            }).ToList().ForEach(userDetail => lUserDetails.Add(userDetail));
                            // A nextLink drives another pass of the loop. If the service returns
                            // 999 users per page, 2,500 users take three requests: 999, 999 and
                            // 502.
                            if (parsed_content.ContainsKey("@odata.nextLink"))
                            {
                                nextLink = parsed_content["@odata.nextLink"].ToString();
                                requestUrl = nextLink;
                            }
                            else
                            {
                                nextLink = string.Empty;
                                requestUrl = "";
                            }
                        }
                        else
                        {
                            // Clearing nextLink ends the loop; users added from earlier pages are
                            // kept and returned together with the error text.
                            nextLink = string.Empty;
                            JObject parsed_content = JObject.Parse(response.Content);
                            string Error_Code = parsed_content["error"]["code"].ToString();
                            string Error_Message = parsed_content["error"]["message"].ToString();
                            strErorMessage = "Error: " + Error_Code + "\r\n" +
                "Error description: " + Error_Message;
                        }
                    }
                } while (!string.IsNullOrEmpty(nextLink));
                
                
                
            }
            catch (Exception e)
            {
                strErorMessage = e.Message;
                string strErrorDetail = e.Message;
                Exception outerException = e;
                while (e.InnerException != null)
                {
                    
                    strErrorDetail += e.InnerException.Message;
                     e = e.InnerException;
                }
                strErrorDetail = strErrorDetail + "StackTrace" + outerException.StackTrace;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Retrieving users: {0}: {1}", strErrorDetail, DateTime.Now));
            }
            return lUserDetails;
        }        

       /// <summary>
       /// Returns the deserialized user. After a failed request or an exception it returns an empty
       /// CUserProperty whose fields are all null. IsMailboxEnabledUser is set true only when
       /// ValidateUser passes and false only on a failed request; otherwise it keeps the caller's
       /// value.
       /// </summary>
       public CUserProperty GetUserDetail(string UserId,string AccessToken,ref bool IsMailboxEnabledUser,ref string strErorMessage)
       {
            CUserProperty cUserDetail = new CUserProperty();
            try
            {
                var client = new RestClient("https://graph.microsoft.com/v1.0/users/"+ UserId);
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Bearer " + AccessToken);
                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    // Newtonsoft matches JSON keys to property names case-insensitively by
                    // default; businessPhones reaches lBussinessPhones through its JsonProperty
                    // attribute.
                    cUserDetail = Newtonsoft.Json.JsonConvert.DeserializeObject<CUserProperty>(response.Content);
                    // ValidateUser can write strErorMessage even though the user record itself was
                    // found.
                    if (ValidateUser(UserId, AccessToken, ref strErorMessage))
                    {
                        IsMailboxEnabledUser = true;
                    }                    
                }
                else
                {
                    IsMailboxEnabledUser = false;
                    JObject parsed_content = JObject.Parse(response.Content);
                    string Error_Code = parsed_content["error"]["code"].ToString();
                    string Error_Message = parsed_content["error"]["message"].ToString();
                    strErorMessage = "ErrorCode:" + Error_Code + "\r\n" +
                "Error description: " + Error_Message;
                }

            }
            catch (Exception e)
            {
                strErorMessage = e.Message;
                string strErrorDetail = e.Message;
                Exception outerException = e;
                while (e.InnerException != null)
                {

                    strErrorDetail += e.InnerException.Message;
                    e = e.InnerException;
                }
                strErrorDetail = strErrorDetail + "StackTrace" + outerException.StackTrace;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Validating user: {0}: {1}", strErrorDetail, DateTime.Now));
            }
            return cUserDetail;
       }

       /// <summary>
       /// Returns true only when the mailboxSettings request succeeds; every error path falls
       /// through to the final false.
       /// </summary>
       private bool ValidateUser(string UserId,string AccessToken,ref string strErorMessage)
       {           

            try
            {
                var client = new RestClient("https://graph.microsoft.com/v1.0/users/" + UserId + "/mailboxSettings");
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Bearer " + AccessToken);
                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    return true;
                }
                else
                {
                    JObject jMailBoxSetting = JObject.Parse(response.Content);
                    string strErrorCode = jMailBoxSetting["error"]["code"].ToString();
                    string strErrorDesc = jMailBoxSetting["error"]["message"].ToString();
                    // The two "no mailbox" codes keep their code in the message, while any other
                    // code gets a generic "Failed" line.
                    if (strErrorCode == "MailboxNotEnabledForRESTAPI" || strErrorCode == "Request_ResourceNotFound")
                    {
                        strErorMessage = "Error_Code: " + strErrorCode + "\r\n" +
                  "Error_Message: " + strErrorDesc;
                    }
                    else
                    {
                        strErorMessage = "Error: Failed\r\n" +
                        "Error description: " + strErrorDesc;
                    }
                }

            }
            catch (Exception ex)
            {
                strErorMessage = ex.Message;
                string strErrorDetail = ex.Message;
                Exception outerException = ex;
                while (ex.InnerException != null)
                {

                    strErrorDetail += ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strErrorDetail = strErrorDetail + "StackTrace" + outerException.StackTrace;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Validating  MAILBOX user: {0}: {1}", strErrorDetail, DateTime.Now));
            }
            return false;
        }
        
    }
}
