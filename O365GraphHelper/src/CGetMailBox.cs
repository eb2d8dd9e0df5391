/*
 * Builds lists of tenant users from Microsoft Graph in two ways. GetMailBox pages through /users
 * with a fixed $select and keeps users that have a mail address and were not created by
 * invitation. GetMailBoxUSer takes the full list from CGetUsers.GetUsers and keeps each user with
 * a mail address whose mailboxSettings request succeeds. Both always return a list, possibly empty
 * or partial, and report problems through strErrMsg and the logger. GetMailBoxUSer costs one extra
 * request per user, while GetMailBox needs one request per page.
 */
using AccessTokenHandler;
using logHandler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace O365GraphHelper
{
    public class CGetMailBox
    {
        /// <summary>
        /// Returns users gathered up to the first failure, so callers need strErrMsg to know
        /// whether the list is complete.
        /// </summary>
        public List<CUserDetail> GetMailBox(string strClientId, string strClientSecret, string strTenantId, ref string strErrMsg, string strErrorFilePath)
        {
            List<CUserDetail> lUserDetails = new List<CUserDetail>();
            try
            {
                CGetAccessTokenForGraph cGetAccessTokenForGraph = new CGetAccessTokenForGraph();
                CLogger.GetInstance().processInfoLog("going for creating connection");
                string acesstoken = cGetAccessTokenForGraph.GetAccessToken(strClientId, strClientSecret, strTenantId, CEnumMethodType.UsingRestClient,  ref strErrMsg, strErrorFilePath);
 
                // get the mailbox of organization
                string url = "https://graph.microsoft.com/v1.0/users?$select=creationType,displayName,givenName,id,userPrincipalName,mail,jobTitle,officeLocation,mobilePhone,preferredLanguage,surname,businessPhones" ; 
                // Starts empty, but a do-while always makes at least one pass.
                string odataNextLink = string.Empty;
                do
                {
                    // A token is fetched for every page request.
                    acesstoken = cGetAccessTokenForGraph.GetAccessToken(strClientId, strClientSecret, strTenantId, CEnumMethodType.UsingRestClient, ref strErrMsg, strErrorFilePath);
                    RestClient restclient = new RestClient(url);
                    RestRequest restrequest = new RestRequest();
                    restrequest.Method = RestSharp.Method.GET;
                    CLogger.GetInstance().processInfoLog("going for retrieving MailBox");
                    // If the token is null, odataNextLink is emptied and the loop ends with no
                    // request sent, with strErrMsg set by the token call.
                    if (acesstoken != null)
                    {
                        restrequest.AddHeader("Authorization", "Bearer " + acesstoken);
                        IRestResponse restresponse = restclient.Execute(restrequest);
                        if (restresponse.IsSuccessful)
                        {
                            CLogger.GetInstance().processInfoLog("Request Successfull to get mailbox of Orgnization");
                            var mailboxResponse = JObject.Parse(restresponse.Content);
                            // An entry is kept only if mail is non-null and creationType is not
                            // "Invitation". A null creationType passes, because null differs from
                            // "Invitation". A missing "value" makes this throw into the catch.
                            mailboxResponse["value"]
                                .Where(userDetail => (string)userDetail["mail"] != null && (string)userDetail["creationType"] != "Invitation")
                                .Select(userDetail => new CUserDetail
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
                                }).ToList().ForEach(userDetail =>
                                {
                                lUserDetails.Add(userDetail);
                                });
                            // A next link means more pages. Without one, both fields are emptied
                            // and the do-while stops.
                            if (mailboxResponse.ContainsKey("@odata.nextLink"))
                            {
                                odataNextLink = mailboxResponse["@odata.nextLink"].ToString();
                                url = odataNextLink;
                            }
                            else
                            {
                                odataNextLink = String.Empty;
                                url = "";
                            }
                        }
                        else
                        {
                            // Cleared first, so the loop ends even if the error body cannot be
                            // parsed and the catch takes over.
                            odataNextLink = String.Empty;
                            var errorResponse = JObject.Parse(restresponse.Content);
                            string scode = errorResponse["error"]["code"].ToString();
                            string sMessage = errorResponse["error"]["message"].ToString();
                            strErrMsg = "Error_Code: " + scode + "\r\n" + "Error_Message: " + sMessage;
                            // Code and message go to the file at strErrorFilePath and to the
                            // process log. The error log gets only the generic text set next, and
                            // that text is also what the caller sees.
                            CLogger.GetInstance().WriteErrorInfoLog(strErrMsg, strErrorFilePath);
                            CLogger.GetInstance().processInfoLog("failed to  retrieve mailbox of Orgnization" + strErrMsg);
                            strErrMsg = "Error while retrieving MailBox";
                            CLogger.GetInstance().WriteErrorLog(strErrMsg);
                        }
                    }
                    else
                    {
                        odataNextLink = String.Empty;
                    }
                } while (!string.IsNullOrEmpty(odataNextLink));
                // Logs success only when strErrMsg is exactly "". A null passed in or any text set
                // along the way skips it.
                if (strErrMsg == "")
                {
                    CLogger.GetInstance().processInfoLog("successfully retrieve mailbox of Orgnization");
                }
            }
            catch (Exception ex)
            {
                // Users collected before the exception are still returned, with the outer message
                // in strErrMsg.
                strErrMsg = ex.Message;
                string sMessageDetail = ex.Message;
                Exception outerException = ex;
                while (ex.InnerException != null)
                {
                    sMessageDetail = sMessageDetail + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                sMessageDetail += "StackTrace" + outerException.StackTrace;

                CLogger.GetInstance().WriteErrorLog(sMessageDetail);
            }
            return lUserDetails;
        }

        /// <summary>
        /// Checks each user one by one: a user is kept only when its mailboxSettings can be read
        /// with the shared token. The result is a subset of GetUsers' list, in the same order.
        /// </summary>
        public List<CUserDetail> GetMailBoxUSer(string strClientId, string strClientSecret, string strTenantId, ref string strErrMsg, string strErrorFilePath)
        {
            List<CUserDetail> lUserDetails = new List<CUserDetail>();
            try
            {
                CGetUsers cGetUsers = new CGetUsers();
                List<CUserDetail> lUserDetail = cGetUsers.GetUsers(strClientId, strClientSecret, strTenantId, ref strErrMsg, strErrorFilePath);
                // If GetUsers set an error, or strErrMsg already held text that was left standing,
                // nothing is checked and an empty list is returned. The same happens when the
                // tenant has no users.
                if (lUserDetail.Count > 0 && string.IsNullOrEmpty(strErrMsg))
                {
                    CGetAccessTokenForGraph cGetAccessTokenForGraph = new CGetAccessTokenForGraph();
                    CLogger.GetInstance().processInfoLog("going for creating connection");
                    // One token serves every per-user request below. If it is null or empty, an
                    // empty list is returned.
                    string acesstoken = cGetAccessTokenForGraph.GetAccessToken(strClientId, strClientSecret, strTenantId, CEnumMethodType.UsingRestClient,  ref strErrMsg, strErrorFilePath);
 
                    if (!string.IsNullOrEmpty(acesstoken))
                    {
                        // Users with a null Mail are never queried.
                        foreach (CUserDetail userDetail in lUserDetail.Where(x => x.Mail != null).ToList())
                        {
                            // The per-user try lets one failing user be logged and skipped while
                            // the rest are still checked.
                            try
                            {
                                // https://graph.microsoft.com/v1.0/users/{id | userPrincipalName}/mailboxSettings
                                RestClient restclient = new RestClient("https://graph.microsoft.com/v1.0/users/" + Uri.EscapeDataString(userDetail.UserPrincipalName) + "/mailboxSettings");
                                RestRequest restrequest = new RestRequest();
                                restrequest.Method = RestSharp.Method.GET;
                                restrequest.AddHeader("Authorization", "Bearer " + acesstoken);
                                IRestResponse restresponse = restclient.Execute(restrequest);
                                if (restresponse.IsSuccessful)
                                {
                                    // A successful response is the only test; its content is not
                                    // read.
                                    lUserDetails.Add(userDetail);
                                }
                                else
                                {
                                    var errorResponse = JObject.Parse(restresponse.Content);
                                    string scode = errorResponse["error"]["code"].ToString();
                                    string sMessage = errorResponse["error"]["message"].ToString();
                                    // These two codes are treated as "no usable mailbox". The user
                                    // is dropped and logged, but strErrMsg is left alone, so the
                                    // run can still end without error text.
                                    if (scode == "MailboxNotEnabledForRESTAPI" || scode== "Request_ResourceNotFound")
                                    {
                                        string strError = "Error_Code: " + scode + "\r\n" + "Error_Message: " + sMessage;
                                        CLogger.GetInstance().processInfoLog("failed to  retrieve mailbox of Orgnization" + strError);
                                        CLogger.GetInstance().WriteErrorLog(sMessage);
                                    }
                                    else
                                    {
                                        // Any other code writes a failed status to the file and
                                        // sets the generic error. The loop goes on, so the
                                        // returned list can hold later users even though strErrMsg
                                        // reports a failure.
                                        string sStatusMessage = "Status: Failed" + "\r\n" + "Status_Message: " + sMessage;
                                        CLogger.GetInstance().WriteErrorInfoLog(sStatusMessage, strErrorFilePath);
                                        strErrMsg = "Error while retrieving MailBox";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // strErrMsg keeps this message even if later users succeed,
                                // because nothing clears it.
                                strErrMsg = ex.Message;
                                string sMessageDetail = ex.Message;
                                Exception outerException = ex;
                                while (ex.InnerException != null)
                                {
                                    sMessageDetail = sMessageDetail + ex.InnerException.Message;
                                    ex = ex.InnerException;
                                }
                                sMessageDetail += "StackTrace" + outerException.StackTrace;
                                CLogger.GetInstance().WriteErrorLog(sMessageDetail);
                            } 
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the per-user loop. Users already added are still
                // returned.
                strErrMsg = ex.Message;
                string sMessageDetail = ex.Message;
                Exception outerException = ex;
                while (ex.InnerException != null)
                {
                    sMessageDetail = sMessageDetail + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                sMessageDetail += "StackTrace" + outerException.StackTrace;

                CLogger.GetInstance().WriteErrorLog(sMessageDetail);
            } 
            return lUserDetails;
        }
    }
}
