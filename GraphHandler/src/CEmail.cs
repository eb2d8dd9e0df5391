/*
 * Copies mail items held as Aspose MapiMessage objects into a mailbox through the Microsoft Graph
 * REST API, using RestSharp for the HTTP calls and Newtonsoft.Json to build and read the JSON.
 * GetMailFolderId walks a list of folder names one level at a time: the first name is resolved
 * against well-known folder names or the top-level folders, each later name among the children of
 * the folder found before it, and missing folders are created; it returns the id of the deepest
 * folder reached. CreateMail then asks CreateMailRequestBody to fill one shared CEmailProperty
 * through a chain of Get helpers and serialize it. It posts the result into that folder, retrying
 * on failure. Attachments too large for the post, or lacking a name, are passed to
 * UploadLargeEmailFile, which sends them in upload-session slices after the message exists.
 * Failures are logged through CGraphLogger, Graph error responses are parsed into ref string
 * parameters, and exceptions are caught and logged instead of thrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Email.Mapi;
using Aspose.Email;
using System.IO;

namespace GraphHandler
{
    public class CEmail
    {
        /// <summary>
        /// Well-known folder names that Graph accepts in a mailFolders path in place of an id.
        /// GetMailFolderId compares only the first name of a path against this list, ignoring case,
        /// and sends the list's own lower-case spelling in the request.
        /// </summary>
        private List<string> m_DefaultFolderList = new List<string>() { "archive" , "clutter", "conflicts", "deleteditems", "drafts", "inbox", "junkemail", "localfailures", "msgfolderroot", "outbox", "scheduled", "searchfolders", "sentitems", "serverfailures", "syncissues", "conversationhistory", "recoverableitemsdeletions"};
      
        /// <summary>
        /// Takes the folder path from top to bottom, for example ["Inbox", "Projects", "2020"].
        /// "Inbox" matches the list, so its real id is fetched. "Projects" is looked up among
        /// Inbox's children and created if absent. If it was created, "2020" is created under it
        /// directly. The method returns the id of the last level resolved and builds
        /// strDestinationFolderName as "Inbox\Projects\2020". When a level fails, the walk stops
        /// and the id of the level above is returned, or an empty string if the first level failed.
        /// </summary>
        public string GetMailFolderId(List<string> folderNameList,string AcessToken,string UserEmail,ref string strDestinationFolderName,ref string strErrorMessage)
        {
            // Holds the id of the most recently resolved level and doubles as the parent id for
            // the next level's lookup or creation, so each level depends on the one before it.
            var result = string.Empty;
            try
            {
                // Distinguishes the first name of the path from the rest. It is incremented only
                // at the end of the first-level branch.
                int count = 0;
                // Once any level has been created, every deeper level must be new too, so later
                // levels skip the child listing and are created straight away.
                Boolean bIsFolderCreated = false;
                strErrorMessage = string.Empty;
                CMailFolderPropery folderProperty = new CMailFolderPropery();

                foreach (var folder in folderNameList)
                {
                    try
                    {
                        if (count == 0) //Search in Internal Folder
                        {
                            // Case-insensitive match, so a caller's "InBox" resolves to the list
                            // entry "inbox". Names not in the list are treated as user-created
                            // folders.
                            string strFolder = m_DefaultFolderList.Where(x => x.ToLower() == folder.ToLower()).FirstOrDefault();
                            if (!string.IsNullOrEmpty(strFolder))
                            {
                                // Turns the well-known name into the folder's real id and the
                                // display name reported by the server.
                                folderProperty = GetDefaultFolderDetail(strFolder, AcessToken, UserEmail,ref strErrorMessage);
                                if (folderProperty != null && folderProperty.id != null)
                                {
                                    result = folderProperty.id;
                                    // The server's displayName starts the destination path, not
                                    // the caller's spelling of the well-known name.
                                    strDestinationFolderName = folderProperty.displayName;
                                }
                                else
                                {
                                    // GetDefaultFolderDetail returns a new empty object with a
                                    // null id on failure, so the walk stops here rather than
                                    // going on at the mailbox root.
                                    break;
                                }
                            }
                            else //If not matched with internal folder then directly searching in user created folder
                            {
                                // Cleared so the error test after the listing reflects only this
                                // GetMailFolder call, not a message left by an earlier step.
                                strErrorMessage = string.Empty;
                                string strMailfolderId = string.Empty;
                                // An empty strMailfolderId makes GetMailFolder list the top-level
                                // folders. The name comparison trims and lower-cases both sides,
                                // and when several folders share a name the first one listed wins.
                                folderProperty =  GetMailFolder(AcessToken, UserEmail, ref strMailfolderId,ref strErrorMessage).Where(x => x.displayName.ToLower().Trim() == folder.ToLower().Trim()).FirstOrDefault();
                         
                                //If not found then creating new folder
                                if (folderProperty != null)
                                {
                                    strMailfolderId = folderProperty.id;
                                }
                                else
                                {
                                    // GetMailFolder returns whatever it had collected when an
                                    // error occurred, so the absence of a match is not proof that
                                    // the folder is missing. The walk stops instead of creating a
                                    // folder.
                                    if (!string.IsNullOrEmpty(strErrorMessage))
                                    {
                                        break;
                                    }
                                    // At the first level result is still empty, so the folder is
                                    // created at the top of the mailbox. The bool return is not
                                    // used; success is judged by whether strMailfolderId was
                                    // filled.
                                    CreateMailFolder(UserEmail, AcessToken, folder, result, ref strMailfolderId, ref strErrorMessage);
                                    // Set even when creation failed. In that case strMailfolderId
                                    // stays empty and the test below ends the walk before the flag
                                    // is read.
                                    bIsFolderCreated = true;
                                }
                                // An empty id here means the folder was neither found nor created.
                                if (strMailfolderId != string.Empty) //Checking for success folder creation or found
                                {
                                    result = strMailfolderId;
                                    strDestinationFolderName = folder;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            // Moves to 1 only after the first level resolved; every later name
                            // takes the child-folder branch.
                            count++;
                        }
                        else
                        {
                            // Declared fresh for each level so an id from the previous level
                            // cannot be mistaken for this level's result.
                            string strMailfolderId = string.Empty;
                            if (bIsFolderCreated)
                            {
                                // The parent is the folder created at the previous level. A new
                                // folder has no children, so no listing is needed.
                                CreateMailFolder(UserEmail, AcessToken, folder, result, ref strMailfolderId, ref strErrorMessage);
                            }
                            else
                            {
                                // result is passed as folderId, which makes GetMailFolder list the
                                // children of the previous level. The shown GetMailFolder only
                                // reads that argument and never assigns it.
                                folderProperty = GetMailFolder(AcessToken, UserEmail, ref result, ref strErrorMessage).Where(x => x.displayName.ToLower().Trim() == folder.ToLower().Trim()).FirstOrDefault();
                                if (folderProperty != null)
                                {
                                 
                                    strMailfolderId = folderProperty.id;
                                }
                                else
                                {
                                    // As at the first level, a lookup error stops the walk rather
                                    // than creating a child folder that might already exist.
                                    if (!string.IsNullOrEmpty(strErrorMessage))
                                    {
                                        break;
                                    }
                                    // Creates the missing child under the previous level's folder,
                                    // and marks that every deeper level must be created too.
                                    CreateMailFolder(UserEmail, AcessToken, folder, result, ref strMailfolderId, ref strErrorMessage);
                                    bIsFolderCreated = true;
                                }
                            }
                            if (strMailfolderId != string.Empty)
                            {
                                result = strMailfolderId;
                                // Appends this level with a backslash; for example, "Inbox" and
                                // "Projects" give "Inbox\Projects".
                                strDestinationFolderName = strDestinationFolderName + "\\" + folder;
                            }
                            else
                            {
                                // Neither found nor created: the walk ends and result keeps the id
                                // of the level above.
                                break;
                            }
                        }

                    }
                    catch (Exception exp)
                    {
                        // This catch is inside the loop, so an exception at one level is logged
                        // and the loop moves on to the next name.
                        string strMessage = exp.Message;
                        CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Email Folder Id: {0}: {1}", strMessage, DateTime.Now));
                    }
                }

            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Email Folder Id: {0}: {1}", strMessage, DateTime.Now));
            }
            // Empty when the first name could not be resolved. Otherwise it is the id of the
            // deepest level reached.
            return result;
        }

        /// <summary>
        /// Fetches one folder by well-known name from the Graph beta endpoint and, on success,
        /// deserializes the whole response into CMailFolderPropery. When an exception is thrown,
        /// for example by the parse of a non-JSON error body, it is only logged and strErrorMessage
        /// is left as it was. A caller can only see that failure through the missing id.
        /// </summary>
        public CMailFolderPropery GetDefaultFolderDetail(string folderName, string AcessToken, string UserEmail, ref string strErrorMessage)
        {
            CMailFolderPropery emailFolder = new CMailFolderPropery();
            CGraphLogger logger = CGraphLogger.GetInstance();
            try
            {
                // The folder name is placed directly in the URL path, one segment after
                // mailFolders.
                var client = new RestClient("https://graph.microsoft.com/beta/users/" + UserEmail + "/mailFolders/" + folderName);
                var request = new RestRequest();
                request.Method = Method.GET;
                request.AddHeader("Authorization", "Bearer " + AcessToken);
                IRestResponse response = client.Execute(request);

                // IsSuccessful is RestSharp's check for a completed request with a 2xx status.
                // Anything else, including a transport failure, takes the error branch.
                if (response.IsSuccessful)
                {

                    //Converting Json response to Email Folder
                    emailFolder = JsonConvert.DeserializeObject<CMailFolderPropery>(response.Content);
                }
                else
                {
                    //Getting Error Message
                    var jObject = JObject.Parse(response.Content);
                    // Reads Graph's error envelope, {"error":{"code":...,"message":...}}. If the
                    // body is not JSON in that shape, the parse or index throws and the outer
                    // catch handles it.
                    string error_code = jObject["error"]["code"].ToString();
                    string error_message = jObject["error"]["message"].ToString();
                    string statusCode = response.StatusCode.ToString();
                    // StatusDescription may be null; the null-conditional call then yields null,
                    // which concatenates as an empty string.
                    string statusDescription = response.StatusDescription?.ToString();
                    strErrorMessage = "Error Occur While Getting Email Folders " + "\r\n Error_Code: " + error_code + "\r\nError_Message: " + error_message + "StatusCode:" + statusCode + "\r\nStatusDescription:" + statusDescription;
                    logger.WriteMigrationLog(string.Format("Error Occur While Getting Email Folders: {0}: {1}", strErrorMessage, DateTime.Now));
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Email Folder Id: {0}: {1}", strMessage, DateTime.Now));
            }
            return emailFolder;
        }

        /// <summary>
        /// Method to get all Email Folders
        /// </summary>
        /// <param name="AcessToken"></param>
        /// <param name="UserId"></param>
        /// <param name="folderId"></param>
        /// <param name="strErrorMessage"></param>
        /// <returns></returns>
        public List<CMailFolderPropery> GetMailFolder(string AcessToken, string UserId, ref string folderId, ref string strErrorMessage)
        {
            // Lists folders with paging. An empty folderId lists the mailbox's top-level folders;
            // otherwise the children of that folder are listed. Only id and displayName are kept.
            // On an HTTP error the loop ends and the folders gathered from earlier pages are still
            // returned, with strErrorMessage set.
            CGraphLogger logger = CGraphLogger.GetInstance();
            List<CMailFolderPropery> MailFolders = new List<CMailFolderPropery>();

            try
            {
                // includeHiddenFolders lets GetMailFolderId's name match find hidden folders too,
                // and $top=999 asks for large pages so fewer requests are needed.
                string URL = "https://graph.microsoft.com/v1.0/users/" + UserId + "/mailFolders?includeHiddenFolders=true&$top=999";
                if (!string.IsNullOrEmpty(folderId))
                {
                    URL = "https://graph.microsoft.com/v1.0/users/" + UserId + "/mailFolders/" + folderId + "/childfolders?includeHiddenFolders=true&$top=999";
                }
                String nextLink = string.Empty;

                // Runs at least once. It repeats while the response names a next page, so a
                // listing of, say, 1500 folders takes two requests.
                do
                {
                    var client = new RestClient(URL);
                    var request = new RestRequest();
                    request.Method = Method.GET;
                    request.AddHeader("Authorization", "Bearer " + AcessToken);
                    IRestResponse response = client.Execute(request);
                    if (response.IsSuccessful)
                    {
                        // Each entry of the "value" array becomes a CMailFolderPropery with only
                        // its id and displayName filled in. Other fields the server sends are
                        // dropped.
                        var jObject = JObject.Parse(response.Content);

                        //Converting Json response to Email Folder list
                        jObject["value"].Select(userDetail => new CMailFolderPropery
                        {
                            id = (string)userDetail["id"],
                            displayName = (string)userDetail["displayName"],
                        }).ToList().ForEach(userDetail => MailFolders.Add(userDetail));

                        if (jObject.ContainsKey("@odata.nextLink"))
                        {
                            // The nextLink is a complete URL with its own query, so it replaces
                            // URL as-is for the next request.
                            nextLink = jObject["@odata.nextLink"].ToString();
                            URL = nextLink;
                        }
                        else
                        {
                            nextLink = string.Empty;
                            URL = "";
                        }

                    }
                    else
                    {
                        // Clearing both values ends the loop after this failed page.
                        nextLink = string.Empty;
                        URL = "";
                        //Getting Error Message
                        var jObject = JObject.Parse(response.Content);
                        string error_code = jObject["error"]["code"].ToString();
                        string error_message = jObject["error"]["message"].ToString();
                        string statusCode = response.StatusCode.ToString();
                        string statusDescription = response.StatusDescription?.ToString();
                        strErrorMessage = "Error Occur While Getting Email Folders " + "\r\n Error_Code: " + error_code + "\r\nError_Message: " + error_message + "StatusCode:" + statusCode + "\r\nStatusDescription:" + statusDescription;
                        logger.WriteMigrationLog(string.Format("Error Occur While Getting Email Folders: {0}: {1}", strErrorMessage, DateTime.Now));
                    }
                }
                while (!string.IsNullOrEmpty(nextLink));

            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                // Unlike GetDefaultFolderDetail, an exception here also sets strErrorMessage.
                // GetMailFolderId's error checks therefore stop the walk instead of creating a
                // folder.
                strErrorMessage = "Error Occur While Getting Email Folders " + "\r\n" + strMessage;
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Email Folders: {0}: {1}", strMessage, DateTime.Now));
            }
            return MailFolders;
        }

        /// <summary>
        /// Creates a folder at the top of the mailbox when parentFolderId is empty, or as a child
        /// of that folder otherwise. Returns true and sets mailfolderId to the new folder's id on
        /// success. On an HTTP error it sets strError; on an exception it only logs. In both
        /// failure cases mailfolderId keeps the value the caller passed in.
        /// </summary>
        public bool CreateMailFolder(string userEmail,string accessToken,string folderName,string parentFolderId, ref string mailfolderId, ref string strError)
        {
           
            bool bResult = false;
            CGraphLogger logger = CGraphLogger.GetInstance();
            try
            {
                string URL = "https://graph.microsoft.com/v1.0/Users/" + userEmail + "/mailFolders";
                if (!string.IsNullOrEmpty(parentFolderId))
                {
                    URL = "https://graph.microsoft.com/v1.0/Users/" + userEmail + "/mailFolders/" + parentFolderId + "/childFolders";
                }

                // JsonConvert.ToString quotes and escapes the name, so My "Work" is sent as "My
                // \"Work\"" and the body stays valid JSON whatever the folder is called.
                string requestbody = "{\"displayName\": " + JsonConvert.ToString(folderName) + " ,\"isHidden\":false}";
                var client = new RestClient(URL);
                var request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Bearer " + accessToken);
                request.AddParameter("Content-Type", "application/json");
                // The JSON text is sent as the raw request body with the application/json content
                // type.
                request.AddParameter("application/json", requestbody, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    var jObject = JObject.Parse(response.Content);
                    // The created folder's id is read from the response and returned through the
                    // ref parameter.
                    mailfolderId = jObject["id"].ToString();
                    bResult = true;
                }
                else
                {
                    //Getting Error Message
                    var jObject = JObject.Parse(response.Content);
                    string error_code = jObject["error"]["code"].ToString();
                    string error_message = jObject["error"]["message"].ToString();
                    string statusCode = response.StatusCode.ToString();
                    string statusDescription = response.StatusDescription?.ToString();
                    strError = "Error Occur While Creating Email Folder +\r\n + ErrorCode: " + error_code + "\r\nErrorMessage: " + error_message + "StatusCode:" + statusCode + "\r\nStatusDescription:" + statusDescription;
                    logger.WriteMigrationLog(string.Format("Error Occur While Creating Email Folder : {0}: {1}", strError, DateTime.Now));
                }

            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                logger.WriteMigrationLog(string.Format("Error Occur While Creating Email Folder : {0}: {1}", strMessage, DateTime.Now));
            }
            return bResult;
        }

        /// <summary>
        /// Creating Email Message
        /// </summary>
        /// <param name="userEmail"></param>
        /// <param name="accessToken"></param>
        /// <param name="mailfolderId"></param>
        /// <param name="emailMessage"></param>
        /// <param name="UploadingTime"></param>
        /// <param name="Error"></param>
        /// <returns></returns>
        public bool CreateMail(string userEmail, string accessToken, string mailfolderId, MapiMessage emailMessage,int UploadingTime, ref string Error)
        {
            // Builds the JSON body once, then posts it into the folder's messages collection. On
            // success it reads the new message id and uploads any remaining attachments into that
            // message. The return value reports only the message post: it is true even if an
            // attachment upload later fails, and in that case the upload's error text is left in
            // Error.
            bool bResult = false;
            bool bRetry = false;

            CGraphLogger logger = CGraphLogger.GetInstance();
            try
            {
                string strBodyContent = "";

                // Counts failed post attempts; it decides when retrying stops.
                int count = 0;
                // Filled by GetAttachments during the body build with attachments that are not
                // embedded in the post body.
                List<Attachments> RemainingAttachmentlist = new List<Attachments>();

                //Create Mail From MapiMessage 
                CreateMailRequestBody(emailMessage, ref strBodyContent, RemainingAttachmentlist);

                // A failed POST is retried with a 10-second pause, or a growing pause when
                // throttled. Once count reaches 5 the method returns false, so the message is
                // posted at most 6 times.
                // Set once, so each throttled retry waits twice as long as the one before.
                int milliseconds = 10000;//10 Second
                do
                {

                    // A new client and request are built on each attempt, all carrying the same
                    // serialized body.
                    var client = new RestClient("https://graph.microsoft.com/v1.0/Users/" + userEmail + "/mailfolders/" + mailfolderId + "/messages");
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Authorization", "Bearer " + accessToken);
                    request.AddParameter("Content-Type", "application/json");
                    request.AddParameter("application/json", strBodyContent, ParameterType.RequestBody);
                    // UploadingTime is in minutes; for example, 5 gives 5 × 60,000 = 300,000 ms.
                    request.Timeout = UploadingTime * (60 * 1000);
                    IRestResponse response = client.Execute(request);
                    if (response.IsSuccessful)
                    {
                        bResult = true;
                        bRetry = false;
                        var jObject = JObject.Parse(response.Content);
                        string MessageId = jObject["id"].ToString();
                        // Cleared on success so the error from an earlier failed attempt is not
                        // reported. The attachment upload below may then append to it.
                        Error = string.Empty;
                        if (RemainingAttachmentlist.Count > 0)
                        {
                            // Needs the id of the message just created, so large attachments can
                            // only follow a successful post. Error is passed by ref, and the
                            // method appends its own messages to it.
                            UploadLargeEmailFile(accessToken, userEmail, MessageId, mailfolderId, RemainingAttachmentlist, UploadingTime, ref Error);
                        }
                    }
                    else
                    {
                        bResult = false;
                        bRetry = true;
                        string error_code = string.Empty;
                        // A response with no content has no error JSON to read, so a generic
                        // message is stored instead.
                        if (!string.IsNullOrEmpty(response.Content))
                        {
                            //Getting Error Message
                            var jObject = JObject.Parse(response.Content);
                            string statusCode = response.StatusCode.ToString();
                            string statusDescription = response.StatusDescription.ToString();
                            error_code = jObject["error"]["code"].ToString();
                            string error_message = jObject["error"]["message"].ToString();
                            Error = "Error Occured while Creating Mail: \r\nErrorCode: " + error_code + "\r\nErrorMessage: " + error_message + "\r\nStatusCode: " + statusCode + "\r\nStatusDescription: " + statusDescription;
                        }
                        else
                        {
                            Error = "Unknown Error occured while Creating Mail.";
                        }
                        //Max Limit to send same mail 
                        if (count >= 5)
                        {
                            bRetry = false;
                            return bResult;
                        }

                        //Retry Mail Sending
                        if (error_code == "ApplicationThrottled")
                        {
                            // The first throttled retry waits 10,000 × 6 = 60,000 ms. Doubling
                            // milliseconds makes the next throttled waits 120,000 ms and then
                            // 240,000 ms. Other errors always wait 10 s.
                            System.Threading.Thread.Sleep(milliseconds * 6);
                            milliseconds *= 2;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(10000);
                        }
                        logger.WriteMigrationLog(string.Format("Error Occur While Creating Email Retrying : {0}: {1}", count.ToString(), DateTime.Now));
                        count++;
                    }

                } while (bRetry);

                // After a successful post, Error may hold only spaces added by
                // UploadLargeEmailFile. Trim keeps those from being logged as an error.
                if (!string.IsNullOrEmpty(Error.Trim()))
                {
                    logger.WriteMigrationLog(string.Format("Error Occur While Creating Email : {0}: {1}", Error, DateTime.Now));
                }
                
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                logger.WriteMigrationLog(string.Format("Error Occur While Creating Email Catch: {0}: {1}", strMessage, DateTime.Now));
            }
            return bResult;
        }

        /// <summary>
        /// Uploading LargeEmail File which is more than 3MB
        /// </summary>
        /// <param name="AccessToken"></param>
        /// <param name="UserEmail"></param>
        /// <param name="MessageId"></param>
        /// <param name="mailfolderId"></param>
        /// <param name="RemainingAttachmentlist"></param>
        /// <param name="UploadingTime"></param>
        /// <param name="strErrorMessage"></param>
        public void UploadLargeEmailFile(string AccessToken, string UserEmail, string MessageId, string mailfolderId, List<Attachments> RemainingAttachmentlist,int UploadingTime, ref string strErrorMessage)
        {
            // Handles each attachment in turn: it decodes the base64 content and opens an upload
            // session on the existing message. It then sends PUTs of at most 3,145,728 bytes, each
            // carrying a Content-Range header and retried up to five times. Errors are appended to
            // strErrorMessage and nothing is returned. An attachment without a name is not
            // uploaded; a note is added instead.
            CGraphLogger logger = CGraphLogger.GetInstance();
            try
            {
                foreach (Attachments attachment in RemainingAttachmentlist)
                {
                    try
                    {
                        string strError = string.Empty;
                        string ErrorMessage = string.Empty;
                        if (!string.IsNullOrEmpty(attachment.name))
                        {
                            // contentBytes was base64-encoded by GetAttachments. Decoding it back
                            // gives the raw bytes that are sliced and the total size the session
                            // needs.
                            byte[] fileBytes = Convert.FromBase64String(attachment.contentBytes);

                            //Creating an Upload Session
                            var attachmentItem = new LargeAttachments()
                            {
                                AttachmentItem = new LargeAttachmentsProperty()
                                {
                                    contentId = attachment.contentId,
                                    name = attachment.name,
                                    size = fileBytes.Length,
                                    isInline = attachment.isInline 
                                }
                            };
                            // The session request describes the attachment. Its size must be the
                            // full byte count, and every Content-Range below refers to that total.
                            string strBodyContent = JsonConvert.SerializeObject(attachmentItem);

                            var client = new RestClient("https://graph.microsoft.com/v1.0/Users/" + UserEmail + "/mailfolders/" + mailfolderId + "/messages/" + MessageId + "/attachments/createUploadSession");
                            var request = new RestRequest(Method.POST) ;
                            request.AddHeader("Authorization", "Bearer " + AccessToken);
                            request.AddParameter("Content-Type", "application/json");
                            request.AddParameter("application/json", strBodyContent, ParameterType.RequestBody);
                            request.Timeout = UploadingTime * (60 * 1000);
                            IRestResponse response = client.Execute(request);

                            if (response.IsSuccessful)
                            {
                                var jObject = JObject.Parse(response.Content);
                                // Slices go to this session URL. The PUT requests carry no
                                // Authorization header.
                                string uploadUrl = jObject["uploadUrl"].ToString();

                                //Calculation for Slice CalculatedFileSize
                                long fileSize = fileBytes.Length;
                                // Offset of the next byte to send. It advances only after a slice
                                // is accepted, so a failed slice is resent from the same offset.
                                long CalculatedFileSize = 0;
                                // 3,145,728 is 3 × 1024 × 1024 bytes, the same 3 MB limit
                                // GetAttachments uses.
                                long SlicedSize = 3145728;

                                do
                                {
                                    byte[] attachFile = null;

                                    // Full slices until the last, which takes the remainder. For
                                    // 7,000,000 bytes the slices are 0–3,145,727,
                                    // 3,145,728–6,291,455 and 6,291,456–6,999,999, the last one
                                    // 708,544 bytes long.
                                    if ((fileSize - CalculatedFileSize) < SlicedSize)
                                    {
                                        attachFile = new byte[(fileSize - CalculatedFileSize)];
                                    }
                                    else
                                    {
                                        attachFile = new byte[SlicedSize];
                                    }

                                    Array.Copy(fileBytes, CalculatedFileSize, attachFile, 0, attachFile.Length);
                                    long endIndex = CalculatedFileSize + attachFile.Length - 1;

                                    // The end index is inclusive, so the first slice of that
                                    // example sends "bytes 0-3145727/7000000".
                                    string strValue = "bytes " + CalculatedFileSize.ToString() + "-" + endIndex.ToString() + "/" + fileBytes.Length.ToString();
                                    // A new client and request are built for each slice; the
                                    // retries below reuse that same request.
                                    client = new RestClient(uploadUrl);
                                    request = new RestRequest(Method.PUT);
                                    request.AddParameter("Content-Length", attachFile.Length);
                                    request.AddHeader("Content-Range", strValue);
                                    request.AddParameter("application/octet-stream", attachFile, ParameterType.RequestBody);

                                    bool ResponseSuccessed = false;
                                    // Per-slice retry state. A slice is tried at most five times.
                                    // The pause happens only when the failure response has
                                    // content, so an empty error body retries at once. The pause
                                    // also follows the fifth failure, before the loop exits.
                                    int count = 0;
                                    // Restarts for each slice, so throttling waits go 60 s, 120 s,
                                    // 240 s within one slice and begin again at 60 s for the next.
                                    int milliseconds = 10000;
                                    //Number of retry while sending each slice data
                                    do
                                    {
                                        response = client.Execute(request);
                                        if (response.IsSuccessful)
                                        {
                                            ResponseSuccessed = true;
                                            if (!string.IsNullOrEmpty(response.Content))
                                            {
                                                var jarray = (JArray)JObject.Parse(response.Content)["nextExpectedRanges"];
                                            }
                                            // Advancing by the slice length ends the outer loop
                                            // exactly when the offset reaches the file length.
                                            CalculatedFileSize += attachFile.Length;
                                            ErrorMessage = string.Empty;

                                        }
                                        else
                                        {
                                            ResponseSuccessed = false;
                                            count++;
                                            if (!string.IsNullOrEmpty(response.Content))
                                            {
                                                //Getting Error Message
                                                var errorJson = JObject.Parse(response.Content);
                                                string errorcode = errorJson["error"]["code"].ToString();
                                                string message = errorJson["error"]["message"].ToString();
                                                ErrorMessage = "Error occur in attach file with Message \r\nErrorCode: " + errorcode + "\r\nErrorMessage: " + message;
                                                if (errorcode == "ApplicationThrottled")
                                                {
                                                    System.Threading.Thread.Sleep(milliseconds * 6);
                                                    milliseconds *= 2;
                                                }
                                                else
                                                {
                                                    System.Threading.Thread.Sleep(10000);
                                                }
                                            }
                                        }

                                    } while (count < 5 && ResponseSuccessed == false);
                                    //if stil failing
                                    if (!ResponseSuccessed)
                                    {
                                        // Leaves the slice loop without sending the remaining
                                        // slices. Because the reset below is skipped, ErrorMessage
                                        // keeps the last error text for the report.
                                        strError = "File Failed to Upload.";
                                        break;
                                    }
                                    // Clears any error from a slice that failed and then succeeded
                                    // on retry, so it is not reported.
                                    ErrorMessage = string.Empty;


                                } while (CalculatedFileSize < fileBytes.Length);
                            }
                            else
                            {
                                // No session means no slices were sent. A body that is not JSON
                                // makes the parse throw, and the per-attachment catch only logs
                                // it.
                                var jObject = JObject.Parse(response.Content);
                                string error_code = jObject["error"]["code"].ToString();
                                string error_message = jObject["error"]["message"].ToString();
                                ErrorMessage = "Error occur while creating uploading session to attach file with Message \r\nErrorCode: " + error_code + "\r\nErrorMessage: " + error_message;
                            }
                            // Appended, not assigned, so messages from several attachments add up.
                            // When an attachment succeeds, this adds a single space; that is why
                            // CreateMail trims before testing.
                            strErrorMessage = strErrorMessage + ErrorMessage + " " + strError;
                        }
                        else
                        {
                            // An attachment without a name is skipped entirely; only this note
                            // records it.
                            strErrorMessage = strErrorMessage + "\r\nSome files in Message is without Name or Extension.";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Per-attachment catch: an exception on one attachment, such as invalid
                        // base64 or an unreadable error body, is logged and the loop continues
                        // with the next.
                        string strMessage = ex.Message;
                        logger.WriteMigrationLog(string.Format("Error Occur While Attaching file with Email: {0}: {1}", strMessage, DateTime.Now));
                    }

                }

            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                logger.WriteMigrationLog(string.Format("Error Occur While Attaching file with Email: {0}: {1}", strMessage, DateTime.Now));
            }
        }
  
        /// <summary>
        /// To Create MailBody From MapiMessage
        /// </summary>
        /// <param name="emailMessage"></param>
        /// <param name="requestBody"></param>
        /// <param name="RemainingAttachmentlist"></param>
        private void CreateMailRequestBody(MapiMessage emailMessage, ref string requestBody, List<Attachments> RemainingAttachmentlist)
        {
            // Runs the helpers in a fixed order, and each one fills a different part of the same
            // CEmailProperty. setSingleExtendedProperty reads receivedDateTime, so it must follow
            // GetMessageTime. Each helper catches its own exceptions, so a failure leaves only
            // that part at its default and the rest of the body is still built.
            try
            {
                // The single object every helper writes into; only the serialized result leaves
                // this method.
                CEmailProperty emailRequestBody = new CEmailProperty();

                //Setting up Flag
                Getflag(emailMessage, emailRequestBody);
                //Set Properties
                //EmailProperties
                GetProperty(emailMessage, emailRequestBody);

                // Set Categories
                GetCategories(emailMessage, emailRequestBody);//set

                 //Set Importance
                GetImportance(emailMessage, emailRequestBody);//SerImportance

                 //Set Attachments
                GetAttachments(emailMessage, emailRequestBody, RemainingAttachmentlist);//SetAttachment

                //SetMessageTimes
                GetMessageTime(emailMessage, emailRequestBody);//SetMessageTime

                //Set ConverstionId
                GetConverstionId(emailMessage, emailRequestBody);//set

                //Set mailContent-Body
                GetMailContentBody(emailMessage, emailRequestBody);//set

                //Setting up remaining Property
                GetRemainingProperty(emailMessage, emailRequestBody);////SetremainingProperty

                //Setting up InternetMessageHeaders
                GetInternetMessageHeaders(emailMessage, emailRequestBody);//set

               
                // The 0x0E07 property is always sent with the fixed value "4". Delivery time 0x0E06
                // is added only when a received date was found.
                setSingleExtendedProperty(emailMessage, emailRequestBody);

                //This method sets all todRecipients, bccRecipients, ccRecipients to EmailRequestBody
                GetAllTypeReciepients(emailMessage, emailRequestBody);

                // Reached only if nothing above threw out of the try block. Otherwise requestBody
                // keeps the value the caller passed in.
                requestBody = JsonConvert.SerializeObject(emailRequestBody);
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Creating Email Request Body: {0}: {1}", strMessage, DateTime.Now));
            }
        }

        /// <summary>
        /// To Set Categories in EmailRequestBody
        /// </summary>
        /// <param name="emailMessage"></param>
        /// <param name="emailRequestBody"></param>
        private void GetCategories(MapiMessage emailMessage, CEmailProperty emailRequestBody)
        {
            // A missing category list becomes an empty array, so the JSON carries [] instead of
            // null.
            try
            {
                if (emailMessage.Categories != null)
                {
                    emailRequestBody.categories = emailMessage.Categories;
                }
                else
                {
                    emailRequestBody.categories = new string[0];
                }
            }
            catch(Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While getting Email Categories: {0}: {1}", strMessage, DateTime.Now));
            }
        }

        /// <summary>
        /// To Set MessageTime in EmailRequestBody
        /// </summary>
        /// <param name="emailMessage"></param>
        /// <param name="emailRequestBody"></param>
        private void GetMessageTime(MapiMessage emailMessage, CEmailProperty emailRequestBody)
        {
            // Copies up to four timestamps, each present only when its numeric property key
            // exists, into lastModifiedDateTime, createdDateTime, sentDateTime and
            // receivedDateTime. Each value is formatted as stored, with no conversion call. "Z" is
            // not a .NET format specifier, so it is written as literal text; an hour of 14 and a
            // minute of 7, for example, come out as "...T14:07:..Z".
            try
            {
                if (emailMessage.Properties.ContainsKey(805830720))
                {
                    // The cast assumes the property holds a DateTime. Any other type throws, and
                    // the catch skips the timestamps not yet copied.
                    var lastModifiedDateTime = (DateTime)emailMessage.Properties[805830720].GetValue();
                    string dislMsTime = lastModifiedDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    if (!string.IsNullOrEmpty(dislMsTime))
                    {
                        emailRequestBody.lastModifiedDateTime = dislMsTime ;
                    }
                }

                if (emailMessage.Properties.ContainsKey(805765184))
                {
                    var createdDateTime = (DateTime)emailMessage.Properties[805765184].GetValue();
                    string dislMsTime = createdDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    if (!string.IsNullOrEmpty(dislMsTime))
                    {
                        emailRequestBody.createdDateTime = dislMsTime;
                    }
                }

                if (emailMessage.Properties.ContainsKey(3735616))
                {
                    var sentDateTime = (DateTime)emailMessage.Properties[3735616].GetValue();
                    string dislMsTime = sentDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    if (!string.IsNullOrEmpty(dislMsTime))
                    {
                        emailRequestBody.sentDateTime = dislMsTime;
                    }
                }

                if (emailMessage.Properties.ContainsKey(235274304))
                {
                    var receivedDateTime = (DateTime)emailMessage.Properties[235274304].GetValue();
                    string dislMsTime = receivedDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    if (!string.IsNullOrEmpty(dislMsTime))
                    {
                        emailRequestBody.receivedDateTime = dislMsTime;
                    }
                }
            }
            catch(Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While getting Email Message Time: {0}: {1}", strMessage, DateTime.Now));
            }
        }

        /// <summary>
        /// To Set Content-Body in EmailRequestBody
        /// </summary>
        /// <param name="emailMessage"></param>
        /// <param name="emailRequestBody"></param>
        private void GetMailContentBody(MapiMessage emailMessage, CEmailProperty emailRequestBody)
        {
            // Maps the MAPI body type onto Graph's text or html body. "PlainText" is renamed
            // "Text" and takes the plain Body. "Html" takes BodyHtml. Any other type also takes
            // BodyHtml, and "Rtf" is relabelled "Html"; any further type name is sent unchanged.
            try
            {
                emailRequestBody.body = new ContentBody();
                emailRequestBody.body.contentType = emailMessage.BodyType.ToString();
                if (emailRequestBody.body.contentType == "PlainText")
                {
                    emailRequestBody.body.contentType = "Text";
                    emailRequestBody.body.content = emailMessage.Body;
                }
                else if (emailRequestBody.body.contentType == "Html")
                {
                    emailRequestBody.body.content = emailMessage.BodyHtml;
                }
                else
                {
                    emailRequestBody.body.content = emailMessage.BodyHtml;
                }

                if (emailRequestBody.body.contentType == "Rtf")
                {
                    emailRequestBody.body.contentType = "Html";
                }
            }
            catch(Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While getting Email Content Body: {0}: {1}", strMessage, DateTime.Now));
            }
        }

        /// <summary>
        /// To Set Importance in EmailRequestBody
        /// </summary>
        /// <param name="emailMessage"></param>
        /// <param name="emailRequestBody"></param>
        private void GetImportance(MapiMessage emailMessage, CEmailProperty emailRequestBody)
        {
            // Maps the numeric importance value: 0 → low, 1 → normal, 2 → high. A missing property
            // gives normal. Any other number leaves importance unset, and a value that is not an
            // int throws in the cast and is logged.
            try
            {
                if (emailMessage.Properties.ContainsKey(1507331))
                {
                    int importance = (int)emailMessage.Properties[1507331].GetValue();
                    if (importance == 0)
                    {
                        emailRequestBody.importance = "low";
                    }
                    else if (importance == 1)
                    {
                        emailRequestBody.importance = "normal";
                    }
                    else if (importance == 2)
                    {
                        emailRequestBody.importance = "high";
                    }
                }
                else
                {
                    emailRequestBody.importance = "normal";
                }
            }
            catch(Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While getting Email Attachments: {0}: {1}", strMessage, DateTime.Now));
            }
        }

        /// <summary>
        /// To Set InternetMessageHeaders in EmailRequestBody
        /// </summary>
        /// <param name="mapiMessage"></param>
        /// <param name="emailRequestBody"></param>
        private void GetInternetMessageHeaders(MapiMessage mapiMessage, CEmailProperty emailRequestBody)
        {
            // Keeps up to five custom headers whose names start with "X-" or "x-" and whose values
            // are at most 990 characters. Values are cut from the raw transport header text
            // between "Name:" and the next key in AllKeys. For example, with "X-A: 1\r\nX-B: 2"
            // and keys [X-A, X-B], X-A gets "1". This relies on the raw text listing headers in
            // AllKeys order. If none qualify, a single X-MS-Has-Attach header of yes or no is sent
            // instead.
            try
            {
                List<InternetMessageHeaders> internetMessageHeadersList = new List<InternetMessageHeaders>();

                if (mapiMessage.Headers.Count > 0)
                {
                    string[] sAllKeys = mapiMessage.Headers.AllKeys;

                    for (int i = 0; i < sAllKeys.Length; i++)
                    {
                        try
                        {
                            if (sAllKeys[i].StartsWith("X-") || sAllKeys[i].StartsWith("x-"))
                            {
                                string text = mapiMessage.TransportMessageHeaders;
                                string value = text.Substring(text.IndexOf(sAllKeys[i] + ":") + sAllKeys[i].Length + 1);
                                string headerValue = string.Empty;
                                if (i + 1 != sAllKeys.Length)
                                {
                                    // The cut ends at the next key's name, whether or not that key
                                    // is itself an X- header. The last key takes the rest of the
                                    // text.
                                    headerValue = value.Substring(0, value.IndexOf(sAllKeys[i + 1]));
                                }
                                else
                                {
                                    headerValue = value;
                                }

                                if (headerValue.Length <= 990)
                                {
                                    InternetMessageHeaders internetMessageHeaders = new InternetMessageHeaders();
                                    internetMessageHeaders.name = sAllKeys[i];
                                    internetMessageHeaders.value = headerValue.Trim();
                                    internetMessageHeadersList.Add(internetMessageHeaders);
                                    // Stops scanning once five headers are kept; any further X-
                                    // headers are dropped.
                                    if (internetMessageHeadersList.Count >= 5)
                                    {
                                        break;
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // Per-header catch: a header whose text cannot be cut out, such as one
                            // whose Substring range is out of bounds, is skipped and the loop goes
                            // on.
                            string strMessage = ex.Message;
                            CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While getting Email Attachments: {0}: {1}", strMessage, DateTime.Now));
                        }
                    }


                    // Whenever the method completes, the list holds at least one header, either
                    // the kept X- headers or this fallback.
                    if (internetMessageHeadersList.Count <= 0)
                    {
                        if (mapiMessage.Attachments.Count > 0)
                        {
                            InternetMessageHeaders internetMessageHeaders = new InternetMessageHeaders();
                            internetMessageHeaders.name = "X-MS-Has-Attach";
                            internetMessageHeaders.value = "yes";
                            internetMessageHeadersList.Add(internetMessageHeaders);
                        }
                        else
                        {
                            InternetMessageHeaders internetMessageHeaders = new InternetMessageHeaders();
                            internetMessageHeaders.name = "X-MS-Has-Attach";
                            internetMessageHeaders.value = "no";
                            internetMessageHeadersList.Add(internetMessageHeaders);
                        }
                    }
                  
                }
                else
                {
                    if (mapiMessage.Attachments.Count > 0)
                    {
                        InternetMessageHeaders internetMessageHeaders = new InternetMessageHeaders();
                        internetMessageHeaders.name = "X-MS-Has-Attach";
                        internetMessageHeaders.value = "yes";
                        internetMessageHeadersList.Add(internetMessageHeaders);
                    }
                    else
                    {
                        InternetMessageHeaders internetMessageHeaders = new InternetMessageHeaders();
                        internetMessageHeaders.name = "X-MS-Has-Attach";
                        internetMessageHeaders.value = "no";
                        internetMessageHeadersList.Add(internetMessageHeaders);
                    }
                }
                emailRequestBody.internetMessageHeaders = internetMessageHeadersList;


            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While getting Email Attachments: {0}: {1}", strMessage, DateTime.Now));
            }
        }

        /// <summary>
        /// To Set Properties in EmailRequestBody
        /// </summary>
        /// <param name="mapiMessage"></param>
        /// <param name="emailRequestBody"></param>
        private void GetProperty(MapiMessage mapiMessage, CEmailProperty emailRequestBody)
        {
            try
            {

                // The message is converted to a MailMessage only to read IsDraft. A failed
                // conversion is logged and leaves isDraft at its default, and the fields below are
                // still set.
                Aspose.Email.Mapi.MailConversionOptions options = new Aspose.Email.Mapi.MailConversionOptions();
                try
                {


                    Aspose.Email.MailMessage msg = mapiMessage.ToMailMessage(options);
                    emailRequestBody.isDraft = msg.IsDraft;

                }
                catch (Exception ex)
                {
                    string strMessage = ex.Message;
                    CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While getting Email Property: {0}: {1}", strMessage, DateTime.Now));
                }

                emailRequestBody.subject = mapiMessage.Subject;
                emailRequestBody.internetMessageId = mapiMessage.InternetMessageId;
                emailRequestBody.isReadReceiptRequested = mapiMessage.ReadReceiptRequested;

                // The Flags enum prints as comma-separated names, for example "MSGFLAG_READ,
                // MSGFLAG_UNMODIFIED". Trimming each part lets "MSGFLAG_READ" match, which sets
                // isRead. An unread message leaves isRead at its default.
                List<string> Flags = mapiMessage.Flags.ToString().Split(',').ToList();
                if (Flags.Count > 0)
                {
                    foreach (string flag in Flags)
                    {
                        if (flag.Trim() == "MSGFLAG_READ")
                        {
                            emailRequestBody.isRead = true;
                            break;
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While getting Email Property: {0}: {1}", strMessage, DateTime.Now));
            }
        }

        /// <summary>
        /// To Set Flag in EmailRequestBody
        /// </summary>
        /// <param name="mapiMessage"></param>
        /// <param name="emailRequestBody"></param>
        private void Getflag(MapiMessage mapiMessage, CEmailProperty emailRequestBody)
        {
            // Builds the follow-up flag. The status value 1 gives complete, 2 flagged and 0
            // notFlagged; any other int gives "", which is not null, so the date scan still runs.
            // Start and due dates are copied only for flags that are not complete. The completion
            // time is copied whenever present. All three are labelled UTC without converting the
            // stored DateTime.
            try
            {
                Flag flagInfo = new Flag();
                // The body gets an empty Flag first, so if an exception ends the method early the
                // request still carries a flag object, and only the final assignment replaces it.
                emailRequestBody.flag = new Flag();

                bool isCompleted = false;
                if (mapiMessage.Properties.ContainsKey(277872643))
                {
                    // The unboxing casts below assume an int. Any other type throws and leaves the
                    // empty flag in place.
                    object flagStatus = mapiMessage.Properties[277872643].GetValue();
                    if (flagStatus != null)
                    {

                        string setFlagStatus = "";
                        if ((int)flagStatus == 1)
                        {
                            setFlagStatus = "complete";
                            isCompleted = true;
                        }
                        else
                        if ((int)flagStatus == 2)
                        {
                            setFlagStatus = "flagged";
                        }
                        else if ((int)flagStatus == 0)
                        {
                            setFlagStatus = "notFlagged";
                        }
                        flagInfo.flagStatus = setFlagStatus;
                    }
                }

                if (flagInfo.flagStatus != null)
                {

                    // Scans every property by canonical name. A matching property that does not
                    // hold a DateTime throws in its cast and aborts the whole flag.
                    foreach (var prop in mapiMessage.Properties)
                    {
                        string canonicalName = prop.Value.Descriptor.CanonicalName?.ToString();
                        if (canonicalName != null)
                        {
                            if (!isCompleted)
                            {
                                if (canonicalName == "PidLidTaskStartDate")
                                {
                                    DateTime startDateTime = (DateTime)prop.Value.GetValue();
                                    flagInfo.startDateTime = new DTime();
                                    flagInfo.startDateTime.dateTime = startDateTime;
                                    flagInfo.startDateTime.timeZone = "UTC";
                                }
                                if (canonicalName == "PidLidTaskDueDate")
                                {
                                    DateTime dueDateTime = (DateTime)prop.Value.GetValue();
                                    flagInfo.dueDateTime = new DTime();
                                    flagInfo.dueDateTime.dateTime = dueDateTime;
                                    flagInfo.dueDateTime.timeZone = "UTC";
                                }
                            }
                            if (canonicalName == "PidTagFlagCompleteTime")
                            {
                                DateTime completeDateTime = (DateTime)prop.Value.GetValue();
                                flagInfo.completedDateTime = new DTime();
                                flagInfo.completedDateTime.dateTime = completeDateTime;
                                flagInfo.completedDateTime.timeZone = "UTC";
                            }

                        }
                    }
                }

                if(flagInfo != null)
                {
                    emailRequestBody.flag = flagInfo;
                }

            }
            catch(Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While getting Email Flags: {0}: {1}", strMessage, DateTime.Now));
            }
           
        }

        /// <summary>
        /// To Set Attachments in EmailRequestBody
        /// </summary>
        /// <param name="mapiMessage"></param>
        /// <param name="emailRequestBody"></param>
        /// <param name="remainingAttachmentlist"></param>
        private void GetAttachments(MapiMessage mapiMessage, CEmailProperty emailRequestBody, List<Attachments> remainingAttachmentlist)
        {
            // Converts each MAPI attachment to a Graph fileAttachment with base64 content. A named
            // attachment under 3,145,728 bytes goes into the post body. A larger one, or one
            // without a name, goes to remainingAttachmentlist for a later upload. For example,
            // 2,000,000 bytes is embedded, while exactly 3,145,728 is not. hasAttachments is set
            // only when at least one attachment is embedded; otherwise attachments stays an empty
            // list.
            try
            {
                List<Attachments> attachmentsList = new List<Attachments>();
                emailRequestBody.attachments = new List<Attachments>();

                if (mapiMessage.Attachments.Count > 0)
                {
                    foreach (MapiAttachment Attachment in mapiMessage.Attachments)
                    {
                        try
                        {
                            Attachments attachment = new Attachments()
                            {
                                contentBytes = Convert.ToBase64String(Attachment.BinaryData),
                                odatamediaContentType = Attachment.MimeTag,
                                name = Attachment.FileName,
                                contentType = Attachment.MimeTag,
                                odataType = "#microsoft.graph.fileAttachment",
                            };

                            // A missing MIME tag becomes an empty string for both content-type
                            // fields instead of null.
                            if (Attachment.MimeTag == null)
                            {
                                attachment.odatamediaContentType = "";
                                attachment.contentType = "";
                            }
                            // Optional properties read by numeric key: a content id and an inline
                            // marker. They are set only when present and non-null; the inline
                            // value is cast to bool.
                            if (Attachment.Properties.ContainsKey(923926559))
                            {
                                object contentId = Attachment.Properties[923926559].GetValue();
                                if (contentId != null)
                                {
                                    attachment.contentId = contentId.ToString();
                                }
                            }
                            if (Attachment.Properties.ContainsKey(2147352587))
                            {
                                object isInline = Attachment.Properties[2147352587].GetValue();
                                if (isInline != null)
                                {
                                    attachment.isInline = (bool)isInline;
                                }
                            }
                            // If either file name is missing, the display name is used instead. It
                            // may be null too, in which case the attachment is treated as
                            // nameless.
                            if (Attachment.FileName == null || Attachment.LongFileName == null)
                            {
                                attachment.name = Attachment.DisplayName;
                            }
                            if (attachment.name != null)
                            {
                                if (Attachment.BinaryData.Length < 3145728) //  (3 MB)
                                {
                                    //Attachments which has less than 3MB and has Name and Extension
                                    attachmentsList.Add(attachment);
                                }
                                else
                                {
                                    //Attachments which has more than 3MB and has Name and Extension [Will be uploaded sep]
                                    remainingAttachmentlist.Add(attachment);
                                }
                            }
                            else
                            {
                                //Attachments which has no Name and Extension [Will be uploaded sep]
                                remainingAttachmentlist.Add(attachment);
                            }

                        }
                        catch (Exception ex)
                        {
                            string strMessage = ex.Message;
                            CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While getting Email Attachments: {0}: {1}", strMessage, DateTime.Now));
                        }

                    }
                    if (attachmentsList.Count > 0)
                    {
                        emailRequestBody.attachments = attachmentsList;
                        emailRequestBody.hasAttachments = true;
                    }

                }
            }
            catch(Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While getting Email Attachments: {0}: {1}", strMessage, DateTime.Now));
            }

        }

         /// <summary>
         /// To Converstion-Id in EmailRequestBody
         /// </summary>
         /// <param name="mapiMessage"></param>
         /// <param name="emailRequestBody"></param>
        private void GetConverstionId(MapiMessage mapiMessage, CEmailProperty emailRequestBody)
        {
            // Copies the value stored under this numeric key as an untyped object, with no
            // conversion. If it is a byte array, Json.NET writes it as a base64 string.
            try
            {
                if(mapiMessage.Properties.ContainsKey(806551810))
                {
                    object value = mapiMessage.Properties[806551810].GetValue();
                    if(value != null)
                    {
                        emailRequestBody.conversationId = value;
                    }
                }
               
            }
            catch(Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Email Conversation Id: {0}: {1}", strMessage, DateTime.Now));
            }
           
        }

        /// <summary>
        /// Builds the extended properties that are always sent: the delivery time 0x0E06, when
        /// known, and 0x0E07 set to "4".
        /// </summary>
        private void setSingleExtendedProperty(MapiMessage mapiMessage, CEmailProperty emailRequestBody)
        {
            // receivedDateTime is the string GetMessageTime wrote earlier, so the delivery time is
            // sent in that same format. The 0x0E07 entry is added whether or not that string
            // exists.
            try
            {
                List<SingleExtendedProperty> singleValueExtendedProperty = new List<SingleExtendedProperty>();
                SingleExtendedProperty messageDeliveryTime = new SingleExtendedProperty();
                if (emailRequestBody.receivedDateTime != null)
                {
                    messageDeliveryTime.id = "SystemTime 0x0E06";
                    messageDeliveryTime.value = emailRequestBody.receivedDateTime;
                    singleValueExtendedProperty.Add(messageDeliveryTime);
                }

                SingleExtendedProperty messageFlag = new SingleExtendedProperty();
                messageFlag.id = "Integer 0x0E07";
                messageFlag.value = "4";
                singleValueExtendedProperty.Add(messageFlag);

                if (singleValueExtendedProperty.Count > 0)
                {
                    emailRequestBody.singleValueExtendedProperties = singleValueExtendedProperty;
                }
            }
            catch(Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Email Single Extended Property : {0}: {1}", strMessage, DateTime.Now));
            }

        }

        /// <summary>
        /// To Set Recipient in EmailRequestBody
        /// </summary>
        /// <param name="mapiMessage"></param>
        /// <param name="emailRequestBody"></param>
        private void GetAllTypeReciepients(MapiMessage mapiMessage, CEmailProperty emailRequestBody)
        {
            // All three recipient lists start empty, so the JSON carries [] for a type that has no
            // recipients. Each MAPI recipient becomes a Recipient with its address and display
            // name. Only the TO, CC and BCC types are kept; any other type is dropped. sender and
            // from are filled from the same sender address and name.
            try
            {
               
                emailRequestBody.bccRecipients = new List<Recipient>();
                emailRequestBody.ccRecipients = new List<Recipient>();
                emailRequestBody.toRecipients = new List<Recipient>();
                if (mapiMessage.Recipients.Count > 0)
                {
                    List<Recipient> todRecipients = new List<Recipient>();
                    List<Recipient> bccRecipients = new List<Recipient>();
                    List<Recipient> ccRecipients = new List<Recipient>();
                    foreach (MapiRecipient recipient in mapiMessage.Recipients)
                    {
                        EmailAdddress emailAdddress = new EmailAdddress();
                        emailAdddress.address = recipient.EmailAddress;
                        emailAdddress.name = recipient.DisplayName;
                        Recipient EmailRecipient = new Recipient();
                        EmailRecipient.emailAddress = emailAdddress;
                        // Each recipient is compared with all three types in turn; a recipient
                        // matches at most one of them.
                        if (recipient.RecipientType == MapiRecipientType.MAPI_TO)
                        {
                            todRecipients.Add(EmailRecipient);
                        }
                        if (recipient.RecipientType == MapiRecipientType.MAPI_CC)
                        {
                            ccRecipients.Add(EmailRecipient);
                        }
                        if (recipient.RecipientType == MapiRecipientType.MAPI_BCC)
                        {
                            bccRecipients.Add(EmailRecipient);
                        }
                    }
                    if(todRecipients.Count > 0)
                    {
                        emailRequestBody.toRecipients = todRecipients;
                    }
                    if(bccRecipients.Count > 0)
                    {
                        emailRequestBody.bccRecipients = bccRecipients;
                    }
                    if(ccRecipients.Count > 0)
                    {
                        emailRequestBody.ccRecipients = ccRecipients;
                    }
                }
                emailRequestBody.sender = new Recipient();
                emailRequestBody.sender.emailAddress = new EmailAdddress()
                {
                    address = mapiMessage.SenderSmtpAddress,
                    name = mapiMessage.SenderName
                };
                emailRequestBody.from = new Recipient()
                {
                    emailAddress = new EmailAdddress()
                };
                emailRequestBody.from.emailAddress.address = mapiMessage.SenderSmtpAddress;
                emailRequestBody.from.emailAddress.name = mapiMessage.SenderName;
            }
            catch(Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Email All Type Recipients: {0}: {1}", strMessage, DateTime.Now));
            }
        }

        /// <summary>
        /// Copies the single delivery-receipt flag when its numeric property is present; otherwise
        /// isDeliveryReceiptRequested keeps its default. A value that is not a bool throws in the
        /// cast and is logged.
        /// </summary>
        private void GetRemainingProperty(MapiMessage emailMessage, CEmailProperty emailRequestBody)
        {
            try
            {
                if (emailMessage.Properties.ContainsKey(2293771))
                {
                    emailRequestBody.isDeliveryReceiptRequested = (bool)emailMessage.Properties[2293771].GetValue();
                }
            }
            catch(Exception ex)
            {
                string strMessage = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Email Remaining Property: {0}: {1}", strMessage, DateTime.Now));
            }
        }

    }
}
