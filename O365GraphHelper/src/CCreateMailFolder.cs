/*
 * Reads every mail folder of one user from Microsoft Graph, hidden folders included, and appends
 * each one as a CMailFolderDetail to the caller's list; only GET requests are sent. The single
 * method builds the first URL from the user's escaped principal name. It then loops: get a token,
 * send a GET with a bearer header, map each entry of "value", and follow "@odata.nextLink" until a
 * page has none. Any failure returns false straight away with strErrMsg set, so folders from
 * earlier pages stay in the list.
 */
using AccessTokenHandler;
using logHandler;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;

namespace O365GraphHelper
{
    /// <summary>
    /// Holds no state; each call makes its own token helper, requests and clients.
    /// </summary>
    public class CCreateMailFolder
    {
        /// <summary>
        /// Folders are appended to the caller's list, so entries already in it are kept. Returns
        /// false when no token is had, when Graph answers with an error, or on an exception, which
        /// is logged.
        /// </summary>
        public bool GetMailFolders(CUserDetail cUserDetail, ref List<CMailFolderDetail> lMailFolders, string strClientId, string strClientSecret, string strTenantId, ref string strErrMsg, string strErrorFilePath)
        {
            // Anything thrown inside lands in the catch below and returns false. Examples are
            // content that is not JSON, a missing "value" array, or a folder field that cannot be
            // cast.
            try
            {
                // Starts null, so the loop stops after one page unless a response carries a next
                // link.
                string odataNextLink = null;
                // The principal name is percent-escaped so that characters such as '@' or spaces
                // fit in the path; "a b@c" becomes "a%20b%40c". A null name throws and ends in the
                // catch.
                string url = "https://graph.microsoft.com/v1.0/users/" + Uri.EscapeDataString(cUserDetail.UserPrincipalName) + "/mailFolders/?includeHiddenFolders=true";
                do
                {
                    // A fresh request on each pass keeps the header added on an earlier page off
                    // this one.
                    RestRequest request = new RestRequest();
                    request.Method = RestSharp.Method.GET;
           
                    // get the token 
                    CGetAccessTokenForGraph cGetAccessTokenForGraph = new CGetAccessTokenForGraph();
                    CLogger.GetInstance().processInfoLog("going for creating connection");
                    // A token is fetched again on every page. If it comes back null no request is
                    // sent and false is returned, with strErrMsg set by the token call.
                    string acesstoken = cGetAccessTokenForGraph.GetAccessToken(strClientId, strClientSecret, strTenantId, CEnumMethodType.UsingRestClient,  ref strErrMsg, strErrorFilePath);
                    if (acesstoken != null)
                    {
                        CLogger.GetInstance().processInfoLog("going for retrieving MailFolders");
                        request.AddHeader("Authorization", "Bearer " + acesstoken);
                        // A new client is built from the current URL on each pass, because later
                        // pages use the absolute next link that Graph returns.
                        IRestResponse response = new RestClient(url).Execute(request);
                        if (response.IsSuccessful)
                        {
                            var responseInJson = JObject.Parse(response.Content);

                            foreach (var mailfolderJson in responseInJson["value"])
                            {
                                // The (int), (long) and (bool) casts throw if a field is missing
                                // or null, while the string casts give null. One bad entry aborts
                                // the whole call, but folders added before it stay in the list.
                                CMailFolderDetail mailfolderDetail = new CMailFolderDetail
                                {
                                    Id = (string)mailfolderJson["id"],
                                    DisplayName = (string)mailfolderJson["displayName"],
                                    ParentFolderId = (string)mailfolderJson["parentFolderId"],
                                    ChildFolderCount = (int)mailfolderJson["childFolderCount"],
                                    UnreadItemCount = (int)mailfolderJson["unreadItemCount"],
                                    TotalItemCount = (int)mailfolderJson["totalItemCount"],
                                    SizeInBytes = (long)mailfolderJson["sizeInBytes"],
                                    IsHidden = (bool)mailfolderJson["isHidden"]
                                };
                                lMailFolders.Add(mailfolderDetail);
                            }

                            // Casting a missing key yields null, and that is what ends the
                            // do-while.
                            odataNextLink = (string)responseInJson["@odata.nextLink"];
                            if (odataNextLink != null)
                            {
                                url = odataNextLink;
                            }
                        }
                        else
                        {
                            // The error body must be JSON with an "error" object; otherwise
                            // parsing or indexing throws, and the catch puts the exception message
                            // in strErrMsg.
                            var responseInJson = JObject.Parse(response.Content);
                            string errorinfo = (string)responseInJson["error"]["code"];
                            // Only a mailbox not enabled for REST gets the licence message; any
                            // other error gives Graph's code and message, also written to the
                            // process log.
                            if (errorinfo == "MailboxNotEnabledForRESTAPI")
                            {
                                strErrMsg = "User " + cUserDetail.DisplayName + " with user Principle Name " + cUserDetail.UserPrincipalName + " does not have valid Microsoft365 License";
                            }
                            else
                            {
                                strErrMsg = "Error_Code: " + errorinfo + "\r\n" + "Error_Message: " + (string)responseInJson["error"]["message"];
                                CLogger.GetInstance().processInfoLog(strErrMsg);
                            }
                            // Leaving here mid-paging means a false result can come with a partly
                            // filled lMailFolders.
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                } while (odataNextLink!=null);
            }
            catch (Exception ex)
            {
                // Only the outer message reaches the caller. The log gets every message in the
                // inner chain, joined with no separator, then the outer stack trace; outer "A"
                // with inner "B" logs "AB", then "StackTrace" and the trace.
                strErrMsg = ex.Message;
                string sMessageDetail = ex.Message;
                Exception outerException = ex;
                while (ex.InnerException != null)
                {
                    sMessageDetail = sMessageDetail + ex.InnerException.Message;
                    // ex walks down the chain, so the first exception is kept in outerException
                    // for its stack trace.
                    ex = ex.InnerException;
                }
                sMessageDetail += "StackTrace" + outerException.StackTrace;
                CLogger.GetInstance().WriteErrorLog(sMessageDetail);
                return false;
            }
            // Reached only after a page with no next link, with every page mapped without error.
            return true;
        }
    }
}
