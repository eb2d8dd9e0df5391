/*
 * Pulls every user of the tenant from Microsoft Graph, with no filter. Each entry's fields are
 * mapped into a CUserDetail, so users without a mail address are included. One token is fetched
 * before the loop and reused for every page of up to 999 users. The next link is followed until
 * none remains. A Graph error or exception stops the run, logs the details, and still returns the
 * users gathered so far. Callers, such as the mailbox check in CGetMailBox, rely on strErrMsg to
 * know whether the list is complete.
 */
using AccessTokenHandler;
using logHandler;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace O365GraphHelper
{
    public class CGetUsers
    {
        /// <summary>
        /// Never returns null; a token failure, an error or an exception gives an empty or partial
        /// list.
        /// </summary>
        public List<CUserDetail> GetUsers(string strClientId, string strClientSecret, string strTenantId, ref string strErrMsg, string strErrorFilePath)
        {
            List<CUserDetail> lUserDetails = new List<CUserDetail>();
            try
            {
                CGetAccessTokenForGraph cGetAccessTokenForGraph = new CGetAccessTokenForGraph();
                CLogger.GetInstance().processInfoLog("going for creating connection");
                string acesstoken = cGetAccessTokenForGraph.GetAccessToken(strClientId, strClientSecret, strTenantId, CEnumMethodType.UsingRestClient,  ref strErrMsg, strErrorFilePath);
                // Starts empty; the do-while still makes its first pass, and only a page with a
                // next link keeps it going.
                string odataNextLink = string.Empty;
                // No $select is sent, so Graph's default property set comes back. Any mapped field
                // missing from it reads as null.
                string url = "https://graph.microsoft.com/v1.0/users?$top=999";
                do
                {
                    // Rebuilt each pass because url becomes the absolute next link after the first
                    // page.
                    RestClient restclient = new RestClient(url);
                    RestRequest restrequest = new RestRequest();
                    restrequest.Method = RestSharp.Method.GET;
                    // With a null token nothing is sent, odataNextLink stays empty, and the loop
                    // ends after one pass with an empty list.
                    if (acesstoken != null)
                    {
                        CLogger.GetInstance().processInfoLog("going for retrieving Users");
                        restrequest.AddHeader("Authorization", "Bearer " + acesstoken);
                        IRestResponse restresponse = restclient.Execute(restrequest);
                        if (restresponse.IsSuccessful)
                        {
                            CLogger.GetInstance().processInfoLog("Request Successful to get Users of Orgnization");
                            var userJsonResponse = JObject.Parse(restresponse.Content);
                            // A missing "value" array makes this throw, and the catch returns the
                            // users gathered so far.
                            userJsonResponse["value"]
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

                            // A next link means another page. Without one, both url and
                            // odataNextLink are emptied and the loop stops.
                            if (userJsonResponse.ContainsKey("@odata.nextLink"))
                            {
                                odataNextLink = userJsonResponse["@odata.nextLink"].ToString();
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
                            // Cleared before parsing, so the loop ends even when the error body is
                            // not JSON and the catch runs.
                            odataNextLink = String.Empty;
                            var errorResponse = JObject.Parse(restresponse.Content);
                            string scode = errorResponse["error"]["code"].ToString();
                            string sMessage = errorResponse["error"]["message"].ToString();
                            strErrMsg= "Error_Code: " + scode + "\r\n" + "Error_Message: " + sMessage;
                            // The status file gets only Graph's message, while the error and
                            // process logs get code plus message.
                            string sStatusMessage = "Status: Failed" + "\r\n" + "Status_Message: " + sMessage;
                            CLogger.GetInstance().WriteErrorInfoLog(sStatusMessage, strErrorFilePath);
                            CLogger.GetInstance().processInfoLog("failed to retrieve Users: " + strErrMsg);
                            CLogger.GetInstance().WriteErrorLog(strErrMsg);
                            // The detailed text is overwritten after logging, so the caller
                            // receives only this generic message.
                            strErrMsg = "Error while retrieving Users of Orgnization";
                        }
                    }
                } while (!string.IsNullOrEmpty(odataNextLink));
                // The success line depends on strErrMsg being exactly "". A null passed in, or
                // text from the token call, skips it.
                if (strErrMsg == "")
                {
                    CLogger.GetInstance().processInfoLog("Succesfully retrieved User Details in file");
                }
            }
            catch (Exception ex)
            {
                // The users gathered before the exception stay in the returned list, and strErrMsg
                // holds only the outer message.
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
