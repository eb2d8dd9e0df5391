/*
 * Lists the tenant's groups from Microsoft Graph and keeps only those whose first group type is
 * "Unified". One token is fetched up front and reused for every page. Each page of up to 999
 * groups is deserialized into Grouplist, filtered, and its next link followed until none is left.
 * On a Graph error or exception the loop stops, the details are logged, and whatever was collected
 * so far is still returned. Callers must therefore read strErrorMessage to tell a full list from a
 * partial one.
 */
using AccessTokenHandler;
using logHandler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;

namespace O365GraphHelper
{
    public class CGetGroupMailbox
    {
        /// <summary>
        /// Never returns null. With no token it returns an empty list, leaving strErrorMessage as
        /// the token call left it.
        /// </summary>
        public List<CGroupDetail> GetGroupMailbox(string TenantId, string ClientId, string ClientSecret,ref string strErrorMessage, string strStatusFilePath)
        {
            List<CGroupDetail> ocGroupDetails = new List<CGroupDetail>();
            try
            {
                string odataNextLink = string.Empty;
                CLogger.GetInstance().processInfoLog("going for creating connection");
                CGetAccessTokenForGraph cGetAccessTokenForGraph = new CGetAccessTokenForGraph();
                string acesstoken = cGetAccessTokenForGraph.GetAccessToken(ClientId, ClientSecret, TenantId, CEnumMethodType.UsingRestClient,  ref strErrorMessage, strStatusFilePath);
                {
                    if (!string.IsNullOrEmpty(acesstoken))
                    {
                        // $top=999 asks for up to 999 groups per page, which cuts down the number
                        // of round trips.
                        string url = "https://graph.microsoft.com/v1.0/groups?$top=999";
                        do
                        {
                            // A new client per pass, since the URL switches to the absolute next
                            // link after the first page.
                            RestClient restclient = new RestClient(url);
                            RestRequest restrequest = new RestRequest();
                            restrequest.Method = RestSharp.Method.GET;
                            CLogger.GetInstance().processInfoLog("going for retrieving group MailBox");
                            restrequest.AddHeader("Authorization", "Bearer " + acesstoken);
                            IRestResponse restresponse = restclient.Execute(restrequest);
                            if (restresponse.IsSuccessful)
                            {
                                // If the body lacks a "value" list, the foreach below throws and
                                // the catch ends the whole run.
                                var lGroupList = JsonConvert.DeserializeObject<Grouplist>(restresponse.Content);

                                foreach (CGroupDetail groupDetail in lGroupList.value)
                                {
                                    // Only the first entry is tested: ["Unified"] is kept, while
                                    // ["DynamicMembership","Unified"] and an empty list are
                                    // skipped. A null groupTypes throws and ends the run.
                                    if (groupDetail.groupTypes.Count > 0)
                                    {
                                        string sGroupType = groupDetail.groupTypes[0]?.ToString();
                                        if (!string.IsNullOrEmpty(sGroupType))    
                                        {
                                            if (sGroupType == "Unified")
                                            {
                                                ocGroupDetails.Add(groupDetail);
                                            }
                                        }
                                    }
                                }

                                // A null link means the last page, and the emptied odataNextLink
                                // ends the do-while.
                                if (lGroupList.odatanextLink != null)
                                {
                                    odataNextLink = lGroupList.odatanextLink;
                                    url = odataNextLink;
                                }
                                else
                                {
                                    odataNextLink = String.Empty;
                                }
                            }
                            else
                            {
                                // Cleared before parsing, so the loop ends here even if the parse
                                // below throws into the catch.
                                odataNextLink = String.Empty;
                                var errorResponse = JObject.Parse(restresponse.Content);
                                string scode = errorResponse["error"]["code"].ToString();
                                string sMessage = errorResponse["error"]["message"].ToString();
                                strErrorMessage = "Error_Code: " + scode + "\r\n" + "Error_Message: " + sMessage;
                                // The status file gets only Graph's message, while the error log
                                // gets code and message.
                                string sStatusMessage = "Status: Failed" + "\r\n" + "Status_Message: " + sMessage;
                                CLogger.GetInstance().WriteErrorInfoLog(sStatusMessage, strStatusFilePath);
                                CLogger.GetInstance().processInfoLog("failed to  retrieve group mailbox of Orgnization" + strErrorMessage);
                                CLogger.GetInstance().WriteErrorLog(strErrorMessage);
                                // The detailed text is logged first and then replaced, so the
                                // caller sees only this generic message.
                                strErrorMessage = "Error while retrieving Group MailBox";
                            }
                        } while (!string.IsNullOrEmpty(odataNextLink));

                        // The success line is written only if strErrorMessage is exactly "". A
                        // null passed in skips it, as does any text the token call set.
                        if (strErrorMessage == "")
                        {
                            CLogger.GetInstance().processInfoLog("Sucessfully retrieved group mailbox");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Groups gathered before the exception are still returned below, with
                // strErrorMessage holding the outer exception's message.
                strErrorMessage = ex.Message;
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
            return ocGroupDetails;
        }
    }
}
