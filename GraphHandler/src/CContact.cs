/*
 * Copies contacts held as Aspose.Email MapiContact objects into a mailbox through Microsoft Graph
 * REST calls made with RestSharp. GetContactFolderId walks a list of folder names one level at a
 * time. It lists existing folders with GetContactFolder, creates missing ones with
 * CreateContactFolder, and returns either the id of the deepest folder or the literal "contacts"
 * for the default folder. CreateContact takes that value, builds a JSON body through
 * GetRequestBody, and posts it with retries. GetRequestBody passes one CContactProperty through a
 * fixed sequence of helpers, each filling its own group of fields. Failures are caught inside each
 * method, logged through the CGraphLogger instance, and reported to callers as an empty result,
 * false or a ref error message.
 */
using Aspose.Email.Mapi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;


namespace GraphHandler
{
    /// <summary>
    /// Has no fields, so each method works only from its arguments. The access token and user
    /// address are passed into every Graph call, and the CContactProperty built for one contact is
    /// handed between the private helpers rather than stored on the instance.
    /// </summary>
    public class CContact
    {   
        /// <summary>
        /// Resolves a folder path to a Graph contact folder id, creating levels that do not exist.
        /// contactId holds the id of the level reached so far and is the parent for the next
        /// lookup, while strDestinationFolderName collects the readable path. Example: "Team" is
        /// found at top level with id A, and "Sales" is missing under A, so it is created with id
        /// B; B is returned and the name becomes Team\Sales. An empty list returns an empty string,
        /// and a level that cannot be resolved stops the walk with an empty result.
        /// </summary>
        public string GetContactFolderId(string AccessToken,string UserEmail, List<string> FolderNameList,ref string strDestinationFolderName, ref string strErrorMessage)
        {
            string contactId = string.Empty;
            try
            {
                // intLoopCount stays 0 until a name has been resolved by listing, and it alone
                // decides between the first-level branch and the deeper branch.
                // blIsNewFolderCreated records that a level was created during this call, and the
                // deeper branch reads it to decide whether to list.
                int intLoopCount = 0;
                bool blIsNewFolderCreated = false;
                // A path made of the single name "contacts" (any case, spaces trimmed) means the
                // default contacts folder. Its display name is fetched into
                // strDestinationFolderName, and the literal "contacts" is returned because
                // CreateContact turns that exact value into the URL of the user's default contacts
                // collection. A failed lookup still returns "contacts", and the Graph error is
                // left in strErrorMessage.
                if (FolderNameList.Count == 1 && FolderNameList[0].ToLower().Trim() == "contacts")
                {
                   CMailFolderPropery contactFolderPropery = this.GetDefaultFolderDetail(AccessToken, UserEmail,ref strErrorMessage);
                   if(contactFolderPropery !=null)
                    {
                        contactId = contactFolderPropery.id;
                        strDestinationFolderName = contactFolderPropery.displayName;
                    }
                    return "contacts";
                }

                // Names are taken in list order, from the outermost folder inward. Each iteration
                // turns one name into a folder id under the current contactId.
                foreach (String folder in FolderNameList)
                {
                    try
                    {
                        // Taken while no name has yet been resolved by listing. That covers the
                        // first name, and also the name after a leading "contacts" entry, because
                        // that entry continues the loop without advancing intLoopCount.
                        if (intLoopCount == 0)
                        {                            
                            // A leading "contacts" in a longer path starts the walk at the default
                            // folder. Its id becomes contactId, so the next name is looked up
                            // among the default folder's children, still through this branch.
                            // GetDefaultFolderDetail returns an empty object rather than null on
                            // failure, so the id test is what detects failure; the loop then
                            // breaks with contactId still empty.
                            if (folder.Equals("contacts",StringComparison.OrdinalIgnoreCase))
                            {
                                CMailFolderPropery contactFolderPropery = this.GetDefaultFolderDetail(AccessToken, UserEmail, ref strErrorMessage);
                                if (contactFolderPropery != null && contactFolderPropery.id != null)
                                {
                                    contactId = contactFolderPropery.id;
                                    strDestinationFolderName = contactFolderPropery.displayName;
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            string strChildcontactfolderId = string.Empty;
                            // With contactId empty this lists the top-level contact folders; after
                            // a leading "contacts" it lists that folder's children. The name match
                            // ignores case and surrounding spaces, and the first match wins when
                            // several folders share a name.
                            List<ContactFolderProperty> lstcontactfolder = this.GetContactFolder(UserEmail,AccessToken,ref contactId, ref strErrorMessage);
                            ContactFolderProperty contactFolderDetail = lstcontactfolder.Where(x => x.displayName.ToLower().Trim() == folder.ToLower().Trim()).FirstOrDefault();
                            if (contactFolderDetail != null)
                            {
                                strChildcontactfolderId = contactFolderDetail.id;
                            }
                            else
                            {
                                // Reached by a name that trims to "contacts" but was not caught
                                // above because it carries spaces, for example " Contacts ". When
                                // no folder has that name, the parent id of the first listed
                                // folder is taken as the target instead of creating a folder.
                                if(folder.ToLower().Trim() == "contacts" && lstcontactfolder.Count>0)
                                {
                                    strChildcontactfolderId= lstcontactfolder[0].parentFolderId;
                                }
                                else
                                {
                                    // A missing first-level folder is created under the same
                                    // parent as the listed folders, taken from the first of them.
                                    // When nothing was listed, the parent stays empty and
                                    // CreateContactFolder posts to the top-level collection. The
                                    // flag is set even if creation fails, but in that case the id
                                    // stays empty and the walk stops just below.
                                    string parentFolderId = string.Empty;
                                    if (lstcontactfolder.Count > 0)
                                    {
                                        parentFolderId = lstcontactfolder[0].parentFolderId;
                                    }
                                    this.CreateContactFolder(UserEmail, AccessToken, parentFolderId, ref strChildcontactfolderId, folder, ref strErrorMessage);
                                    blIsNewFolderCreated = true;
                                }
                            }

                            // CreateContactFolder leaves the ref id untouched on failure, so an
                            // empty id here signals failure for both the found case and the
                            // created case, and the walk then ends with an empty result. On
                            // success the readable path restarts from this name, replacing any
                            // default-folder display name set earlier.
                            if (strChildcontactfolderId != string.Empty)
                            {
                                contactId = strChildcontactfolderId;
                                strDestinationFolderName = folder;
                                intLoopCount++;
                                continue;
                            }
                            else
                            {
                                contactId = string.Empty;
                                break;
                            }
                        }
                        else
                        {
                            string strChildcontactfolderId = string.Empty;
                            // objChildList is never used; all calls go through this instance.
                            // A folder created on this run has no children yet, so deeper levels
                            // skip the lookup and are created straight away, which saves one GET
                            // per level.
                            if (blIsNewFolderCreated)
                            {
                                this.CreateContactFolder(UserEmail, AccessToken, contactId, ref strChildcontactfolderId, folder, ref strErrorMessage);
                            }
                            else
                            {
                                // Without a creation earlier in this call, the children of the
                                // current level are listed and matched the same way as at the
                                // first level. A miss creates the folder under contactId and sets
                                // the flag.
                                List<ContactFolderProperty> lstcontactfolder = this.GetContactFolder(UserEmail, AccessToken, ref contactId, ref strErrorMessage);
                                ContactFolderProperty contactFolderDetail = lstcontactfolder.Where(x => x.displayName.ToLower().Trim() == folder.ToLower().Trim()).FirstOrDefault();
                                if (contactFolderDetail != null)
                                {
                                    strChildcontactfolderId = contactFolderDetail.id;
                                }
                                else
                                {                                   
                                    this.CreateContactFolder(UserEmail, AccessToken, contactId, ref strChildcontactfolderId, folder, ref strErrorMessage);
                                    blIsNewFolderCreated = true;
                                }
                            }
                            // Deeper names are appended with a backslash, so "Team" followed by
                            // "Sales" gives "Team\Sales". intLoopCount is not touched here, so all
                            // remaining names stay in this branch, and an empty id again ends the
                            // walk with an empty result.
                            if (strChildcontactfolderId != string.Empty)
                            {
                                contactId = strChildcontactfolderId;
                                strDestinationFolderName = strDestinationFolderName + "\\" + folder;

                            }
                            else
                            {
                                contactId = string.Empty;
                                break;

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception inside one level is logged and the loop goes on to the next
                        // name with contactId unchanged, so that name is looked up under the last
                        // level that did resolve.
                        string strErrMsg = ex.Message;
                        CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Contact Folder Id:  {0} {1}  {2}", strErrMsg, ex.StackTrace, DateTime.Now));

                    }
                }
            }

            catch (Exception)
            {
            }
            // Reached after the last name, after a break with an empty id, or after an exception
            // outside the loop, such as a null list, which the empty outer catch turns into an
            // empty result.
            return contactId;
        }
        /// <summary>
        /// Reads the user's default contacts folder. The result starts as an empty
        /// CMailFolderPropery and is replaced only on success, so on any failure callers get a
        /// non-null object with null fields and must test its id rather than the reference.
        /// </summary>
        public CMailFolderPropery GetDefaultFolderDetail(string AcessToken,string UserEmail, ref string strErrorMessage)
        {
            CMailFolderPropery objFolderProperty = new CMailFolderPropery();
            CGraphLogger objcGraphLogger = CGraphLogger.GetInstance();
            try
            {                
                // The folder is addressed by the name contacts on the beta endpoint rather than by
                // an id, and UserEmail is placed into the path as given.
                string strApplink = "https://graph.microsoft.com/beta/users/" + UserEmail + "/contactFolders/contacts";                
                var client = new RestClient(strApplink);                
                var request = new RestRequest();
                request.Method = RestSharp.Method.GET;
                request.AddHeader("Authorization", "Bearer " + AcessToken);                
                IRestResponse response = client.Execute(request);                
                if (response.IsSuccessful)
                {
                    // Only the members that CMailFolderPropery declares are filled from the JSON;
                    // the callers in this class read id and displayName.
                    objFolderProperty = JsonConvert.DeserializeObject<CMailFolderPropery>(response.Content);
                }
                else
                {

                    // The failure body is read as Graph's JSON error object. If it is not JSON or
                    // lacks error.code or error.message, the exception goes to the catch below,
                    // which logs it and leaves strErrorMessage as it was.
                    JObject responseJson = JObject.Parse(response.Content);
                    string strErrorCode = responseJson["error"]["code"].ToString();
                    string strErrMsg = responseJson["error"]["message"].ToString();
                    string strStatusCode = response.StatusCode.ToString();
                    string strStatusDescription = response.StatusDescription?.ToString();
                    strErrorMessage = "Error Occur While Getting Email Folders \r\n Error_Code: " + strErrorCode +
                        "\r\nError_Message: " + strErrMsg + "StatusCode:" + strStatusCode + "\r\nStatusDescription:" + strStatusDescription;
                    objcGraphLogger.WriteMigrationLog(string.Format("Error Occur While Getting Email Folders: {0}: {1}", strErrorMessage, DateTime.Now));
                }
            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message;
                objcGraphLogger.WriteMigrationLog(string.Format("Error Occur While Getting Email Folder Id: {0}: {1}", strErrMsg, DateTime.Now));
            }
            return objFolderProperty;
        }
        /// <summary>
        /// Lists contact folders and follows Graph paging. With an empty strContactfolderId it
        /// reads the user's top-level contact folders, and otherwise the child folders of that id.
        /// Only id, displayName and parentFolderId are kept from each entry. The folder id is
        /// passed by ref but is not changed here.
        /// </summary>
        public List<ContactFolderProperty> GetContactFolder(string UserEmail,string accessToken, ref string strContactfolderId, ref string Error)
        {
            List<ContactFolderProperty> contactfolderinfoslist = new List<ContactFolderProperty>();
            CGraphLogger objcGraphLogger = CGraphLogger.GetInstance();
            try
            {
                // $top=999 asks for up to 999 folders per request; any remainder arrives through
                // the @odata.nextLink pages handled by the loop.
                string nextLink = "https://graph.microsoft.com/v1.0/users/" + UserEmail + "/contactFolders?$top=999";
                if (!string.IsNullOrEmpty(strContactfolderId))
                {
                    nextLink = "https://graph.microsoft.com/v1.0/users/" + UserEmail + "/contactFolders/" + strContactfolderId + "/childfolders?$top=999";
                }
                var odataNextLink = string.Empty;
                // nextLink is the URL of the next request and odataNextLink decides whether the
                // loop repeats. Both are cleared together when paging ends or a page fails, so the
                // loop stops exactly then.
                do
                {
                    var client = new RestClient(nextLink);
                    var request = new RestRequest();
                    request.Method = RestSharp.Method.GET;                    
                    request.AddHeader("Authorization", "Bearer " + accessToken);
                    IRestResponse response = client.Execute(request);                    
                    if (response.IsSuccessful)
                    {                        
                        // Folders are appended page by page into one list in the order Graph
                        // returns them, so a caller that takes element 0, as GetContactFolderId
                        // does, gets the first folder of the first page.
                        JObject resp = JObject.Parse(response.Content);
                        (from folderDetail in resp["value"]
                         select new ContactFolderProperty()
                         {
                             id = (string)folderDetail["id"],
                             displayName = (string)folderDetail["displayName"],
                            parentFolderId = (string)folderDetail["parentFolderId"]
                         }).ToList().ForEach(folderDetail => {
                             contactfolderinfoslist.Add(folderDetail);

                         });
                        // The nextLink URL is requested exactly as given on the next pass, without
                        // rebuilding it from the user address or folder id.
                        if (resp.ContainsKey("@odata.nextLink"))
                        {
                            odataNextLink = resp["@odata.nextLink"].ToString();
                            nextLink = odataNextLink;
                        }
                        else
                        {
                            odataNextLink = string.Empty;
                            nextLink = "";
                        }
                    }
                    else
                    {
                        // A failed page ends paging but keeps the folders already collected from
                        // earlier pages, so a caller can get a partial list together with a set
                        // Error. If the body is not a JSON error object or StatusDescription is
                        // null, the outer catch logs instead and Error stays unchanged.
                        odataNextLink = string.Empty;
                        nextLink = "";
                        JObject responseJson = JObject.Parse(response.Content);
                        string strErrorCode = responseJson["error"]["code"].ToString();
                        string strErrMsg = responseJson["error"]["message"].ToString();
                        string strStatusCode = response.StatusCode.ToString();
                        string strStatusDescription = response.StatusDescription.ToString();
                        Error = "Error Occur While Getting Contact Folders \r\n ErrorCode: " + strErrorCode + "\r\nErrorMessage: " +
                            strErrMsg + "StatusCode:" + strStatusCode + "\r\nStatusDescription:" + strStatusDescription;
                        objcGraphLogger.WriteMigrationLog(string.Format("Error Occur While Getting Contact Folders:  {0}  {1}", Error, DateTime.Now));
                    }
                } while (!string.IsNullOrEmpty(odataNextLink));
            }
            catch (Exception ex)
            {
                // Any exception ends paging, and the folders gathered up to that point are still
                // returned.
                string strErrMsg = ex.Message;
                objcGraphLogger.WriteMigrationLog(string.Format("Error Occur While Getting Contact Folders:  {0} {1}  {2}", strErrMsg, ex.StackTrace, DateTime.Now));
            }
            return contactfolderinfoslist;
        }
        /// <summary>
        /// Creates one contact folder named folderName, at top level when strParentContactfolderId
        /// is empty and as a child of that folder otherwise, and writes the new id into
        /// strContactFolderId. On any failure the ref id keeps its incoming value;
        /// GetContactFolderId relies on this by passing an empty string and testing for it
        /// afterwards. The bool result mirrors success.
        /// </summary>
        public bool CreateContactFolder(string UserEmail,string accessToken, string strParentContactfolderId, ref string strContactFolderId, string folderName, ref string Error)
        {
            bool blcontactfolder = false;
            CGraphLogger objcGraphLogger = CGraphLogger.GetInstance();
            try
            {                
                string applink = "https://graph.microsoft.com/v1.0/Users/" + UserEmail + "/contactFolders";
                if (!string.IsNullOrEmpty(strParentContactfolderId))
                {
                    applink = "https://graph.microsoft.com/v1.0/Users/" + UserEmail + "/contactFolders/" + strParentContactfolderId + "/childFolders";
                }                
                // The name goes through JsonConvert, so quotes or backslashes in a folder name are
                // escaped in the body, and a null name becomes an empty string.
                string requestBody = JsonConvert.SerializeObject(new { displayName = folderName ?? string.Empty });
                var client = new RestClient(applink);
                var request = new RestRequest(RestSharp.Method.POST);
                request.AddHeader("Authorization", "Bearer " + accessToken);
                request.AddParameter("Content-Type", "application/json");
                // A RestSharp RequestBody parameter uses its name as the content type, so this
                // sends requestBody as application/json.
                request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);                
                if (response.IsSuccessful)
                {                    
                    JObject responseJson = JObject.Parse(response.Content);                    
                    // A successful response is expected to carry an id. If it is missing, ToString
                    // throws before the assignment, and the catch logs the error while the ref id
                    // and the false result stay as they were.
                    strContactFolderId = responseJson["id"].ToString();                   
                    blcontactfolder = true;
                }
                else
                {
                    blcontactfolder = false;
                    // Error parsing here has the same limits as in GetContactFolder: a body
                    // without a JSON error object or a null StatusDescription skips the Error
                    // assignment and is logged by the catch.
                    JObject responseJson = JObject.Parse(response.Content);
                    string strErrorCode = responseJson["error"]["code"].ToString();
                    string strErrMsg = responseJson["error"]["message"].ToString();
                    string strStatusCode = response.StatusCode.ToString();
                    string strStatusDescription = response.StatusDescription.ToString();
                    Error = "Error Occur While Creating Contact Folder \r\n ErrorCode: " + strErrorCode + "\r\nErrorMessage: " +
                        strErrMsg + "StatusCode:" + strStatusCode + "\r\nStatusDescription:" + strStatusDescription;
                    objcGraphLogger.WriteMigrationLog(string.Format("Error Occur While Creating Contact Folder:  {0} {1}", Error, DateTime.Now));
                }
            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message;
                objcGraphLogger.WriteMigrationLog(string.Format("Error Occur While Creating Contact Folder:  {0} {1}  {2}", strErrMsg, ex.StackTrace, DateTime.Now));
            }
            return blcontactfolder;
        }
        /// <summary>
        /// Posts one contact to Graph. contactfolderId is either a folder id from
        /// GetContactFolderId or the literal "contacts", which selects the user's default contacts
        /// collection. An empty body means the conversion failed, and the method returns false
        /// without sending any request.
        /// </summary>
        public bool CreateContact(string userEmail,string accessToken, string contactfolderId, MapiContact ContactMessage, int UploadingTime, ref string Error)
        {
            bool IscontactUploaded = false;
            CGraphLogger objcGraphLogger = CGraphLogger.GetInstance();
            try
            {
                string requestBody = string.Empty;
                // intRetryCount counts failed attempts. Every unsuccessful response is retried the
                // same way, whatever its status, until the failure that sees the count at 5, so at
                // most six POSTs are made.
                int intRetryCount = 0;
                bool blRetryCreateContact = false;
                // The body does not change between attempts, so it is built once before the loop
                // and reused for every POST.
                this.GetRequestBody(ContactMessage, ref requestBody);
                if (!string.IsNullOrEmpty(requestBody))
                {
                    do
                    {
                        string applink = "https://graph.microsoft.com/v1.0/Users/" + userEmail + "/contactFolders/" + contactfolderId + "/contacts";
                        // The literal "contacts" is mapped to the user's /contacts collection
                        // instead of a contactFolders path; any other value is used as a folder
                        // id.
                        if (contactfolderId == "contacts")
                        {
                            applink = "https://graph.microsoft.com/v1.0/Users/" + userEmail + "/contacts";
                        }
                        
                        var client = new RestClient(applink);
                        var request = new RestRequest(RestSharp.Method.POST);
                        request.AddHeader("Authorization", "Bearer " + accessToken);
                        request.AddParameter("Content-Type", "application/json");
                        request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
                        IRestResponse response = client.Execute(request);
                        if (response.IsSuccessful)
                        {
                            // A success clears any message left by an earlier failed attempt, so a
                            // non-empty Error after the loop means the final attempt failed.
                            IscontactUploaded = true;
                            blRetryCreateContact = false;
                            Error = string.Empty;
                        }
                        else
                        {
                            IscontactUploaded = false;
                            blRetryCreateContact = true;
                            // The error fields are read from the response body. A failure without
                            // a JSON error object, such as a timeout, is reported by its status
                            // and transport error instead, and the retries go on.
                            try
                            {
                                JObject responseJson = JObject.Parse(response.Content);
                                string strStatusCode = response.StatusCode.ToString();
                                string strStatusDescription = response.StatusDescription.ToString();
                                string strErrorCode = responseJson["error"]["code"].ToString();
                                string strErrMsg = responseJson["error"]["message"].ToString();
                                Error = "Error Occur While Creating Contact \r\n ErrorCode: " + strErrorCode + "\r\nErrorMessage: " +
                                    strErrMsg + "\r\nStatusCode: " + strStatusCode + "\r\nStatusDescription: " + strStatusDescription;
                            }
                            catch (Exception)
                            {
                                Error = "Error Occur While Creating Contact \r\n ErrorMessage: " + response.ErrorMessage + "\r\nStatusCode: " + response.StatusCode.ToString();
                            }
                            // Trace: failures with the count at 0 to 4 keep the loop going. The
                            // sixth failure sees 5 and clears the retry flag, but still sleeps and
                            // logs before the loop ends.
                            if(intRetryCount>=5)
                            {
                                blRetryCreateContact = false;
                            }                           
                            // The 10-second wait also follows the final failure, so a contact that
                            // never succeeds holds the thread for about 60 seconds plus request
                            // time.
                            Thread.Sleep(10000);
                            // Each retry is logged only with its count; the message of the last
                            // failure is logged once after the loop.
                            objcGraphLogger.WriteMigrationLog(string.Format("Error Occur While Creating Contact Retrying {0}: {1}", intRetryCount.ToString(), DateTime.Now));
                            intRetryCount++;
                        }
                    }
                    while (blRetryCreateContact == true);
                }
                else
                {
                    return false;
                }
                // Error is logged here only when the final attempt failed, carrying that attempt's
                // message.
                if (!string.IsNullOrEmpty(Error))
                {
                    objcGraphLogger.WriteMigrationLog(string.Format("Error Occur While Creating Contact:  {0}  {1}", Error, DateTime.Now));
                }
            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message;
                // An exception during an attempt ends all retries at once. IscontactUploaded is
                // still false at that point, so false is returned.
                objcGraphLogger.WriteMigrationLog(string.Format("Error Occur While Creating Contact:  {0} {1}  {2}", strErrMsg, ex.StackTrace, DateTime.Now));
            }
            return IscontactUploaded;
        }
        /// <summary>
        /// Builds the Graph contact JSON for one MapiContact by passing a single CContactProperty
        /// through the helpers in a fixed order, each filling its own group of fields.
        /// setfaxNumbers, setFreeBusyLocation and setPhoneNumbers all append to one shared
        /// extended-property list, so its order is fax numbers, then the free/busy location, then
        /// other phone numbers.
        /// </summary>
        private void GetRequestBody(Aspose.Email.Mapi.MapiContact mapiContactobj, ref string requestBody)
        {
            try
            {
                CContactProperty cContactProperty = new CContactProperty();
                this.GetEmail(mapiContactobj, cContactProperty);
                this.GetAllAddress(mapiContactobj, cContactProperty);
                this.GetCategories(mapiContactobj, cContactProperty);
                this.SetNamedPersonalInfo(mapiContactobj, cContactProperty);
                this.setPersonalInfo(mapiContactobj, cContactProperty);
                this.setEvents(mapiContactobj, cContactProperty);
                this.setProfessionalInfo(mapiContactobj, cContactProperty);
                this.setfaxNumbers(mapiContactobj, cContactProperty);
                this.setFreeBusyLocation(mapiContactobj, cContactProperty);
                this.setRemainingProperty(mapiContactobj, cContactProperty);
                this.setPhoneNumbers(mapiContactobj, cContactProperty);
                // The object is serialised first so that the empty-list case can be handled on the
                // JSON tree: when no extended property was produced, the key is removed and the
                // tree is serialised again. If the list is null at this point, Count throws, the
                // catch logs it, and requestBody keeps the text serialised just above.
                requestBody = JsonConvert.SerializeObject(cContactProperty);
                JObject jsonBodyobj = JObject.Parse(requestBody);
                if (cContactProperty.singleValueExtendedProperties.Count <= 0)
                {
                    jsonBodyobj.Remove("singleValueExtendedProperties");
                    requestBody = JsonConvert.SerializeObject(jsonBodyobj);
                }

            }
            catch (Exception ex)
            {
                // A failure before serialisation leaves requestBody as the caller passed it, an
                // empty string from CreateContact, which then skips the upload.
                string strErrMsg = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Creating Contact Request body {0}: {1}", strErrMsg, DateTime.Now));
            }
        }
        /// <summary>
        /// Copies the home, work and other postal addresses into the Graph address shape. City,
        /// Country, PostalCode, Street and StateOrProvince become city, countryOrRegion,
        /// postalCode, street and state, and the work address goes to businessAddress. Each address
        /// is set only when the source has it, so absent ones leave the target field unset.
        /// </summary>
        private void GetAllAddress(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                if (mapiContactobj.PhysicalAddresses != null)
                {
                    if (mapiContactobj.PhysicalAddresses.HomeAddress != null)
                    {
                        physicalAddressProperty homeAddress = new physicalAddressProperty();
                        homeAddress.city = mapiContactobj.PhysicalAddresses.HomeAddress.City;
                        homeAddress.countryOrRegion = mapiContactobj.PhysicalAddresses.HomeAddress.Country;
                        homeAddress.postalCode = mapiContactobj.PhysicalAddresses.HomeAddress.PostalCode;
                        homeAddress.street = mapiContactobj.PhysicalAddresses.HomeAddress.Street;
                        homeAddress.state = mapiContactobj.PhysicalAddresses.HomeAddress.StateOrProvince;
                        cContactProperty.homeAddress = homeAddress;
                    }
                    if (mapiContactobj.PhysicalAddresses.WorkAddress != null)
                    {
                        physicalAddressProperty businessAddress = new physicalAddressProperty();
                        businessAddress.city = mapiContactobj.PhysicalAddresses.WorkAddress.City;
                        businessAddress.countryOrRegion = mapiContactobj.PhysicalAddresses.WorkAddress.Country;
                        businessAddress.postalCode = mapiContactobj.PhysicalAddresses.WorkAddress.PostalCode;
                        businessAddress.street = mapiContactobj.PhysicalAddresses.WorkAddress.Street;
                        businessAddress.state = mapiContactobj.PhysicalAddresses.WorkAddress.StateOrProvince;
                        cContactProperty.businessAddress = businessAddress;
                    }
                    if (mapiContactobj.PhysicalAddresses.OtherAddress != null)
                    {
                        physicalAddressProperty otherAddress = new physicalAddressProperty();
                        otherAddress.city = mapiContactobj.PhysicalAddresses.OtherAddress.City;
                        otherAddress.countryOrRegion = mapiContactobj.PhysicalAddresses.OtherAddress.Country;
                        otherAddress.postalCode = mapiContactobj.PhysicalAddresses.OtherAddress.PostalCode;
                        otherAddress.street = mapiContactobj.PhysicalAddresses.OtherAddress.Street;
                        otherAddress.state = mapiContactobj.PhysicalAddresses.OtherAddress.StateOrProvince;
                        cContactProperty.otherAddress = otherAddress;
                    }
                }

            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Contact Getting  All Address {0}: {1}", strErrMsg, DateTime.Now));
            }
        }
        /// <summary>
        /// Always assigns a list, empty when the contact has no categories, so the body carries an
        /// empty categories array. An exception during the copy skips the assignment, so a partial
        /// list is never stored.
        /// </summary>
        private void GetCategories(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                List<string> categoriesList = new List<string>();
                if (mapiContactobj.Categories != null)
                {
                    foreach (var category in mapiContactobj.Categories)
                    {
                        categoriesList.Add(category);
                    }
                }
                cContactProperty.categories = categoriesList;
            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Contact Getting  Categories {0}: {1}", strErrMsg, DateTime.Now));
            }
        }
        /// <summary>
        /// Collects up to three addresses from Email1, Email2 and Email3 in that order, each with
        /// its display name. emailAddresses is first set to an empty list, so it is already a valid
        /// empty list when nothing is found or a later step throws. The collected list replaces it
        /// only when it has at least one entry.
        /// </summary>
        private void GetEmail(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                List<EmailAdddress> emailList = new List<EmailAdddress>();
                cContactProperty.emailAddresses = new List<EmailAdddress>();
                if (mapiContactobj.ElectronicAddresses != null)
                {
                    // A missing EmailN entry is skipped like one without an address.
                    if (mapiContactobj.ElectronicAddresses.Email1?.EmailAddress != null)
                    {
                        EmailAdddress emailadd = new EmailAdddress();
                        emailadd.address = mapiContactobj.ElectronicAddresses.Email1.EmailAddress?.ToString();
                        emailadd.name = mapiContactobj.ElectronicAddresses.Email1.DisplayName?.ToString();
                        emailList.Add(emailadd);
                    }
                    if (mapiContactobj.ElectronicAddresses.Email2?.EmailAddress != null)
                    {
                        EmailAdddress emailadd = new EmailAdddress();
                        emailadd.address = mapiContactobj.ElectronicAddresses.Email2.EmailAddress?.ToString();
                        emailadd.name = mapiContactobj.ElectronicAddresses.Email2.DisplayName?.ToString();
                        emailList.Add(emailadd);
                    }
                    if (mapiContactobj.ElectronicAddresses.Email3?.EmailAddress != null)
                    {
                        EmailAdddress emailadd = new EmailAdddress();
                        emailadd.address = mapiContactobj.ElectronicAddresses.Email3.EmailAddress?.ToString();
                        emailadd.name = mapiContactobj.ElectronicAddresses.Email3.DisplayName?.ToString();
                        emailList.Add(emailadd);
                    }
                }
                if (emailList.Count > 0)
                {
                    cContactProperty.emailAddresses = emailList;
                }
            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Contact Getting  All Emails Address {0}: {1}", strErrMsg, DateTime.Now));
            }
        }
        /// <summary>
        /// Maps a contact by reading raw MAPI properties by numeric key from the Properties
        /// collection rather than through the typed accessors. A string value replaces a field only
        /// when it is non-empty. The date keys are cast straight to DateTime, so a value of another
        /// type throws, and the catch skips every key checked after it.
        /// </summary>
        public void GetProperty(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                if (mapiContactobj.Properties != null)
                {
                    if (mapiContactobj.Properties.ContainsKey(805371935))
                    {
                        string propertyValue = mapiContactobj.Properties[805371935].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.displayName = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(973406239))
                    {
                        string propertyValue = mapiContactobj.Properties[973406239].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.generation = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(973471775))
                    {
                        string propertyValue = mapiContactobj.Properties[973471775].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.givenName = propertyValue;
                        }
                    }
                    // Each phone list is reset before its key is checked, so a contact without the
                    // key ends with an empty list. The second key is read only when the first has
                    // a non-empty value; for example a first value of "555" with no second key
                    // gives ["555"].
                    cContactProperty.businessPhones = new List<string>();
                    if (mapiContactobj.Properties.ContainsKey(973602847))
                    {
                        List<string> strBusinessPhones = new List<string>();
                        string propertyValue = mapiContactobj.Properties[973602847].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            strBusinessPhones.Add(propertyValue);
                            if (mapiContactobj.Properties.ContainsKey(974848031))
                            {
                                propertyValue = mapiContactobj.Properties[974848031].GetValue()?.ToString();
                                strBusinessPhones.Add(propertyValue);
                            }
                            cContactProperty.businessPhones = strBusinessPhones;
                        }
                    }
                    cContactProperty.homePhones = new List<string>();
                    if (mapiContactobj.Properties.ContainsKey(973668383))
                    {
                        List<string> strhomePhones = new List<string>();
                        string propertyValue = mapiContactobj.Properties[973668383].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            strhomePhones.Add(propertyValue);
                            if (mapiContactobj.Properties.ContainsKey(976158751))
                            {
                                propertyValue = mapiContactobj.Properties[976158751].GetValue()?.ToString();
                                strhomePhones.Add(propertyValue);
                            }
                            cContactProperty.homePhones = strhomePhones;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(974192671))
                    {
                        string propertyValue = mapiContactobj.Properties[974192671].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.surname = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(978386975))
                    {
                        string propertyValue = mapiContactobj.Properties[978386975].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.businessHomePage = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(974520351))
                    {
                        string propertyValue = mapiContactobj.Properties[974520351].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.companyName = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(977600543))
                    {
                        string propertyValue = mapiContactobj.Properties[977600543].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.title = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(976224287))
                    {
                        string propertyValue = mapiContactobj.Properties[976224287].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.assistantName = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(974913567))
                    {
                        string propertyValue = mapiContactobj.Properties[974913567].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.mobilePhone = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(974716959))
                    {
                        string propertyValue = mapiContactobj.Properties[974716959].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.officeLocation = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(974651423))
                    {
                        string propertyValue = mapiContactobj.Properties[974651423].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.department = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(977666079))
                    {
                        string propertyValue = mapiContactobj.Properties[977666079].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.profession = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(978190367))
                    {
                        string propertyValue = mapiContactobj.Properties[978190367].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.manager = propertyValue;
                        }
                    }
                    // The birthday is formatted as stored, with a literal Z appended and no UTC
                    // conversion, unlike setEvents, which converts first.
                    if (mapiContactobj.Properties.ContainsKey(977403968))
                    {
                        cContactProperty.birthday = ((DateTime)mapiContactobj.Properties[977403968].GetValue()).ToString("yyyy-MM-ddTHH:mm:ssZ");
                    }
                    if (mapiContactobj.Properties.ContainsKey(977338432))
                    {
                        string strAnniversary = ((DateTime)mapiContactobj.Properties[977338432].GetValue()).ToString("yyyy-MM-dd");
                    }
                    if (mapiContactobj.Properties.ContainsKey(977535007))
                    {
                        string propertyValue = mapiContactobj.Properties[977535007].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.middleName = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(978255903))
                    {
                        string propertyValue = mapiContactobj.Properties[978255903].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.nickName = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(977797151))
                    {
                        string propertyValue = mapiContactobj.Properties[977797151].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.spouseName = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(974585887))
                    {
                        string propertyValue = mapiContactobj.Properties[974585887].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.jobTitle = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(2148401183))
                    {
                        string propertyValue = mapiContactobj.Properties[2148401183].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.yomiGivenName = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(2148335647))
                    {
                        string propertyValue = mapiContactobj.Properties[2148335647].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.yomiSurname = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(2148270111))
                    {
                        string propertyValue = mapiContactobj.Properties[2148270111].GetValue()?.ToString();
                    }
                    // imAddresses is reset to an empty list, and a non-null value under the key
                    // becomes its only entry, converted with ToString.
                    cContactProperty.imAddresses = new List<string>();
                    if (mapiContactobj.Properties.ContainsKey(2149122079))
                    {
                        List<string> imAddress = new List<string>();

                        var objImAddress = mapiContactobj.Properties[2149122079].GetValue();
                        if (objImAddress != null)
                        {
                            imAddress.Add(objImAddress.ToString());
                            cContactProperty.imAddresses = imAddress;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(1709310210))
                    {
                        string propertyValue = mapiContactobj.Properties[1709310210].GetValue()?.ToString();
                    }
                    if (mapiContactobj.Properties.ContainsKey(2147876895))
                    {
                        string propertyValue = mapiContactobj.Properties[2147876895].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.fileAs = propertyValue;
                        }
                    }
                    // createdDateTime is produced the same way in setRemainingProperty: the stored
                    // time is formatted as it is, followed by a literal Z.
                    if (mapiContactobj.Properties.ContainsKey(805765184))
                    {
                        DateTime Details = (DateTime)mapiContactobj.Properties[805765184].GetValue();
                        cContactProperty.createdDateTime = Details.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    }
                    if (mapiContactobj.Properties.ContainsKey(805830720))
                    {
                        var strLastModified = ((DateTime)mapiContactobj.Properties[805830720].GetValue()).ToString("yyyy-MM-ddTHH:mm:ssZ");
                    }
                }
            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Contact Property {0}: {1}", strErrMsg, DateTime.Now));
            }
        }
        /// <summary>
        /// Copies the name parts from NameInfo. Each field is assigned directly, so a missing part
        /// becomes null rather than keeping an earlier value. Exceptions are dropped without
        /// logging, and fields assigned before the failing one stay set.
        /// </summary>
        private void SetNamedPersonalInfo(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                if (mapiContactobj.NameInfo != null)
                {
                    cContactProperty.displayName = mapiContactobj.NameInfo.DisplayName?.ToString();
                    // The name prefix is stored in title, while setProfessionalInfo later writes
                    // the professional title to jobTitle, so the two values do not collide.
                    cContactProperty.title = mapiContactobj.NameInfo.DisplayNamePrefix?.ToString();
                    cContactProperty.givenName = mapiContactobj.NameInfo.GivenName?.ToString();
                    cContactProperty.fileAs = mapiContactobj.NameInfo.FileUnder?.ToString();
                    cContactProperty.surname = mapiContactobj.NameInfo.Surname?.ToString();
                    cContactProperty.generation = mapiContactobj.NameInfo.Generation?.ToString();
                    cContactProperty.nickName = mapiContactobj.NameInfo.Nickname?.ToString();
                    cContactProperty.middleName = mapiContactobj.NameInfo.MiddleName?.ToString();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Splits the telephone numbers. Home, second home, business, second business and mobile go
        /// to typed fields, and each other kind with a non-empty value becomes an extended property
        /// under the id string written beside it. A null Telephones skips the whole method, so none
        /// of these fields is assigned on that path.
        /// </summary>
        private void setPhoneNumbers(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                if (mapiContactobj.Telephones != null)
                {
                    // Each kind is added only when its value is non-empty, in a fixed order from
                    // callback to assistant, so a position in the list does not identify the kind;
                    // only the id does.
                    List<SingleExtendedProperty> singleValueExtendedProperties = new List<SingleExtendedProperty>();
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.CallbackTelephoneNumber))
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A02";
                        phone.value = mapiContactobj.Telephones.CallbackTelephoneNumber;
                        singleValueExtendedProperties.Add(phone);
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.PrimaryTelephoneNumber))
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A1A";
                        phone.value = mapiContactobj.Telephones.PrimaryTelephoneNumber;
                        singleValueExtendedProperties.Add(phone);
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.OtherTelephoneNumber))
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A1F";
                        phone.value = mapiContactobj.Telephones.OtherTelephoneNumber;
                        singleValueExtendedProperties.Add(phone);
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.TtyTddPhoneNumber))
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A4B";
                        phone.value = mapiContactobj.Telephones.TtyTddPhoneNumber;
                        singleValueExtendedProperties.Add(phone);
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.RadioTelephoneNumber))
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A1D";
                        phone.value = mapiContactobj.Telephones.RadioTelephoneNumber;
                        singleValueExtendedProperties.Add(phone);
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.CompanyMainTelephoneNumber))
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A57";
                        phone.value = mapiContactobj.Telephones.CompanyMainTelephoneNumber;
                        singleValueExtendedProperties.Add(phone);
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.TelexNumber))
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A2C";
                        phone.value = mapiContactobj.Telephones.TelexNumber;
                        singleValueExtendedProperties.Add(phone);
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.PagerTelephoneNumber))
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A21";
                        phone.value = mapiContactobj.Telephones.PagerTelephoneNumber;
                        singleValueExtendedProperties.Add(phone);
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.IsdnNumber))
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A2D";
                        phone.value = mapiContactobj.Telephones.IsdnNumber;
                        singleValueExtendedProperties.Add(phone);
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.CarTelephoneNumber))
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A1E";
                        phone.value = mapiContactobj.Telephones.CarTelephoneNumber;
                        singleValueExtendedProperties.Add(phone);                       
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.AssistantTelephoneNumber))
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A2E";
                        phone.value = mapiContactobj.Telephones.AssistantTelephoneNumber;
                        singleValueExtendedProperties.Add(phone);
                    }
                    // The home and business lists are replaced by fresh lists here, with up to two
                    // entries each, in the order first number then second.
                    cContactProperty.homePhones = new List<string>();
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.HomeTelephoneNumber))
                    {
                        cContactProperty.homePhones.Add(mapiContactobj.Telephones.HomeTelephoneNumber);
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.Home2TelephoneNumber))
                    {
                        cContactProperty.homePhones.Add(mapiContactobj.Telephones.Home2TelephoneNumber);
                    }
                    cContactProperty.businessPhones = new List<string>();
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.BusinessTelephoneNumber))
                    {
                        cContactProperty.businessPhones.Add(mapiContactobj.Telephones.BusinessTelephoneNumber);
                    }
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.Business2TelephoneNumber))
                    {
                        cContactProperty.businessPhones.Add(mapiContactobj.Telephones.Business2TelephoneNumber);
                    }
                    // mobilePhone is overwritten only by a non-empty number, so an existing value
                    // survives an empty one.
                    if (!string.IsNullOrEmpty(mapiContactobj.Telephones.MobileTelephoneNumber))
                    {
                        cContactProperty.mobilePhone = mapiContactobj.Telephones.MobileTelephoneNumber;
                    }
                    // The merge rule is shared with setfaxNumbers and setFreeBusyLocation: append
                    // to an existing list, otherwise assign this one. Example: two fax entries
                    // already present, plus a callback and a pager number, give four entries with
                    // the faxes first.
                    if (singleValueExtendedProperties.Count > 0)
                    {
                        if (cContactProperty.singleValueExtendedProperties != null)
                        {
                            foreach (SingleExtendedProperty singleProperty in singleValueExtendedProperties)
                            {
                                cContactProperty.singleValueExtendedProperties.Add(singleProperty);
                            }
                        }
                        else
                        {
                            cContactProperty.singleValueExtendedProperties = new List<SingleExtendedProperty>();
                            cContactProperty.singleValueExtendedProperties = singleValueExtendedProperties;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void GetSingleExtendedProperty(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                List<SingleExtendedProperty> singleProperties = new List<SingleExtendedProperty>();
                cContactProperty.singleValueExtendedProperties = new List<SingleExtendedProperty>();
                if (mapiContactobj.Properties != null)
                {
                    if (mapiContactobj.Properties.ContainsKey(973209631))
                    {
                        string propertyValue = mapiContactobj.Properties[973209631].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A02";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(975372319))
                    {
                        string propertyValue = mapiContactobj.Properties[975372319].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A23";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(976093215))
                    {
                        string propertyValue = mapiContactobj.Properties[976093215].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A2E";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(975437855))
                    {
                        string propertyValue = mapiContactobj.Properties[975437855].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A24";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(975044639))
                    {
                        string propertyValue = mapiContactobj.Properties[975044639].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A1E";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(975503391))
                    {
                        string propertyValue = mapiContactobj.Properties[975503391].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A25";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(976027679))
                    {
                        string propertyValue = mapiContactobj.Properties[976027679].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A2D";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(975241247))
                    {
                        string propertyValue = mapiContactobj.Properties[975241247].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A21";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(974782495))
                    {
                        string propertyValue = mapiContactobj.Properties[974782495].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A1A";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(974979103))
                    {
                        string propertyValue = mapiContactobj.Properties[974979103].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A1D";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(975962143))
                    {
                        string propertyValue = mapiContactobj.Properties[975962143].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A2C";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(977993759))
                    {
                        string propertyValue = mapiContactobj.Properties[977993759].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A4B";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                    if (mapiContactobj.Properties.ContainsKey(975110175))
                    {
                        string propertyValue = mapiContactobj.Properties[975110175].GetValue()?.ToString();
                        SingleExtendedProperty singleValue = new SingleExtendedProperty();
                        singleValue.id = "string 0x3A1F";
                        singleValue.value = propertyValue;
                        singleProperties.Add(singleValue);
                    }
                }
                if (singleProperties.Count > 0)
                {
                    cContactProperty.singleValueExtendedProperties = singleProperties;
                }
            }
            catch (Exception ex)
            {
                string strErrMsg = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Contact Single Extended Property {0}: {1}", strErrMsg, DateTime.Now));
            }
        }
        /// <summary>
        /// Copies personal details. Spouse name and business home page are assigned directly, so
        /// missing values become null.
        /// </summary>
        private void setPersonalInfo(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                // The body is read before the PersonalInfo check, so notes are copied even when
                // PersonalInfo is null; a null body leaves personalNotes null.
                cContactProperty.personalNotes = mapiContactobj.Body?.ToString();
                if (mapiContactobj.PersonalInfo != null)
                {
                    cContactProperty.spouseName = mapiContactobj.PersonalInfo.SpouseName?.ToString();
                    cContactProperty.businessHomePage = mapiContactobj.PersonalInfo.BusinessHomePage?.ToString();
                    // imAddresses is reset here and gets at most one entry, the instant messaging
                    // address, and only when it is non-empty.
                    cContactProperty.imAddresses = new List<string>();
                    if (!string.IsNullOrEmpty(mapiContactobj.PersonalInfo.InstantMessagingAddress))
                    {
                        cContactProperty.imAddresses.Add(mapiContactobj.PersonalInfo.InstantMessagingAddress);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Copies professional details field by field, with missing values becoming null.
        /// Exceptions are discarded silently, leaving the fields assigned before the failure in
        /// place.
        /// </summary>
        private void setProfessionalInfo(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                if (mapiContactobj.ProfessionalInfo != null)
                {
                    // Title from ProfessionalInfo goes to jobTitle; assistant, company,
                    // department, profession, manager and office location map to the same-named
                    // target fields.
                    cContactProperty.assistantName = mapiContactobj.ProfessionalInfo.Assistant?.ToString();
                    cContactProperty.companyName = mapiContactobj.ProfessionalInfo.CompanyName?.ToString();
                    cContactProperty.department = mapiContactobj.ProfessionalInfo.DepartmentName?.ToString();
                    cContactProperty.profession = mapiContactobj.ProfessionalInfo.Profession?.ToString();
                    cContactProperty.manager = mapiContactobj.ProfessionalInfo.ManagerName?.ToString();
                    cContactProperty.officeLocation = mapiContactobj.ProfessionalInfo.OfficeLocation?.ToString();
                    cContactProperty.jobTitle = mapiContactobj.ProfessionalInfo.Title?.ToString();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The source birthday is a value and never null, so an unset one is recognised as
        /// DateTime.MinValue. Only other dates reach the body.
        /// </summary>
        private void setEvents(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                if (mapiContactobj.Events != null)
                {
                    string birthday;
                    // The literal "Z" in the format is not a time-zone conversion, so the date is
                    // made UTC first.
                    birthday = mapiContactobj.Events.Birthday.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    // The test uses the unconverted value, so an unset birthday is excluded
                    // whatever the local time-zone offset; in that case the converted string is
                    // computed but not stored.
                    if (mapiContactobj.Events.Birthday != DateTime.MinValue)
                    {
                        cContactProperty.birthday = birthday;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Adds the home, business and primary fax numbers as extended properties under the id
        /// strings written below, then merges them into the shared list like setPhoneNumbers does.
        /// </summary>
        private void setfaxNumbers(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                List<SingleExtendedProperty> singleValueExtendedProperties = new List<SingleExtendedProperty>();
                if (mapiContactobj.ElectronicAddresses != null)
                {
                    // Presence is judged by the fax object, not by its number, so an entry whose
                    // number is null is still added, with a null value.
                    if (mapiContactobj.ElectronicAddresses.HomeFax != null)
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A25";
                        phone.value = mapiContactobj.ElectronicAddresses.HomeFax.FaxNumber?.ToString();
                        singleValueExtendedProperties.Add(phone);
                    }
                    if (mapiContactobj.ElectronicAddresses.BusinessFax != null)
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A24";
                        phone.value = mapiContactobj.ElectronicAddresses.BusinessFax.FaxNumber?.ToString();
                        singleValueExtendedProperties.Add(phone);
                    }
                    if (mapiContactobj.ElectronicAddresses.PrimaryFax != null)
                    {
                        SingleExtendedProperty phone = new SingleExtendedProperty();
                        phone.id = "string 0x3A23";
                        phone.value = mapiContactobj.ElectronicAddresses.PrimaryFax.FaxNumber?.ToString();
                        singleValueExtendedProperties.Add(phone);
                    }
                }
                if (singleValueExtendedProperties.Count > 0)
                {
                    if (cContactProperty.singleValueExtendedProperties != null)
                    {
                        foreach (SingleExtendedProperty singleProperty in singleValueExtendedProperties)
                        {
                            cContactProperty.singleValueExtendedProperties.Add(singleProperty);
                        }
                    }
                    else
                    {
                        cContactProperty.singleValueExtendedProperties = new List<SingleExtendedProperty>();
                        cContactProperty.singleValueExtendedProperties = singleValueExtendedProperties;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Sets the creation time and the yomi names from raw MAPI properties by numeric key. The
        /// creation value is cast straight to DateTime and formatted without UTC conversion. If the
        /// cast fails, the exception is swallowed and the yomi keys checked after it are skipped.
        /// </summary>
        private void setRemainingProperty(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                if (mapiContactobj.Properties != null)
                {
                    if (mapiContactobj.Properties.ContainsKey(805765184))
                    {
                        DateTime Details = (DateTime)mapiContactobj.Properties[805765184].GetValue();
                        cContactProperty.createdDateTime = Details.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    }
                    // The given and surname readings replace the fields only when non-empty, so a
                    // blank value leaves them as they were.
                    if (mapiContactobj.Properties.ContainsKey(2148401183))
                    {
                        string propertyValue = mapiContactobj.Properties[2148401183].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.yomiGivenName = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(2148335647))
                    {
                        string propertyValue = mapiContactobj.Properties[2148335647].GetValue()?.ToString();
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            cContactProperty.yomiSurname = propertyValue;
                        }
                    }
                    if (mapiContactobj.Properties.ContainsKey(2148270111))
                    {
                        // Unlike the two names above, the company reading is assigned even when it
                        // is null or empty.
                        string strYomiCompanyName = mapiContactobj.Properties[2148270111].GetValue()?.ToString();
                        cContactProperty.yomiCompanyName = strYomiCompanyName;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Adds the free/busy location as one extended property under the id string below when it
        /// is non-empty, merging into the shared list like the other extended-property helpers.
        /// PersonalInfo is read without a null test; when it is null the exception is swallowed and
        /// nothing is added.
        /// </summary>
        public void setFreeBusyLocation(Aspose.Email.Mapi.MapiContact mapiContactobj, CContactProperty cContactProperty)
        {
            try
            {
                List<SingleExtendedProperty> singleValueExtendedProperties = new List<SingleExtendedProperty>();
                if (!string.IsNullOrEmpty(mapiContactobj.PersonalInfo.FreeBusyLocation))
                {
                    SingleExtendedProperty phone = new SingleExtendedProperty();
                    phone.id = "string {00062004-0000-0000-c000-000000000046} Id 0x80D8";
                    phone.value = mapiContactobj.PersonalInfo.FreeBusyLocation;
                    singleValueExtendedProperties.Add(phone);
                }
                if (singleValueExtendedProperties.Count > 0)
                {
                    if (cContactProperty.singleValueExtendedProperties != null)
                    {
                        foreach (SingleExtendedProperty singleProperty in singleValueExtendedProperties)
                        {
                            cContactProperty.singleValueExtendedProperties.Add(singleProperty);
                        }
                    }
                    else
                    {
                        cContactProperty.singleValueExtendedProperties = new List<SingleExtendedProperty>();
                        cContactProperty.singleValueExtendedProperties = singleValueExtendedProperties;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
