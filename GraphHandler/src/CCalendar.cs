/*
 * Reads calendar items from Aspose MAPI objects and recreates them as events in a user's mailbox
 * through Microsoft Graph REST calls made with RestSharp. GetCalenderFolderId joins a folder-name
 * path into one calendar name, looks it up among the calendars that GetCalendar pages through, and
 * calls CreateCalendar when no name matches. CreateAppointment gets a JSON event body from
 * GetRequestBody, which fills one CEventProperty through a fixed series of private mapper methods.
 * It posts that body to the chosen calendar and then posts the collected attachments one at a time
 * through AttachFiles, using the new event's id. Most failures are caught, logged through
 * CGraphLogger and reported through ref strings, returned ids or flags rather than thrown.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading;

namespace GraphHandler
{
    /// <summary>
    /// Holds no fields, so every method builds its own RestClient and gets the access token and
    /// mailbox as arguments; calls can be made in any order, except that CreateAppointment needs a
    /// calendar id such as the one GetCalenderFolderId returns.
    /// </summary>
    public class CCalendar
    {
        /// <summary>
        /// Returns the id of the calendar named after the joined folder path, creating that
        /// calendar when no name matches. It returns an empty string when neither the lookup nor
        /// the creation gives an id. strDestinationFolderName is written only when an id was found.
        /// strErrorMessage can be filled by GetCalendar or CreateCalendar.
        /// </summary>
        public string GetCalenderFolderId(List<string> folderNameList, string AcessToken, string UserEmail, ref string strDestinationFolderName, ref string strErrorMessage)
        {
            string folderId = string.Empty;
            try
            {
                string FolderName = string.Empty;
                bool Created = false;
                // Builds the name from the first entry, with each later entry wrapped in brackets.
                // For ["Team", "Archive", "Old"]: i=0 gives "Team", i=1 gives "Team (Archive)",
                // i=2 gives "Team (Archive) (Old)". An empty list leaves the name empty, and the
                // lookup and creation then run with "".
                for (int i = 0; i < folderNameList.Count; i++)
                {
                    if (i == 0)
                    {

                        FolderName = folderNameList[i];

                    }
                    else
                    {
                        FolderName = FolderName + " (" + folderNameList[i] + ")";
                    }
                }

                Created = false;
                // Both sides are lowered and trimmed, so " team " matches "Team". FirstOrDefault
                // takes the first of several calendars with the same name. If GetCalendar stopped
                // early, the search covers only the pages it got. A calendar whose name is null
                // makes the lambda throw, and the catch below then logs it and returns an empty
                // id.
                CCalendarProperty calendarFolder = (GetCalendar(UserEmail, AcessToken, ref strErrorMessage).Where(x => x.name.ToLower().Trim() == FolderName.ToLower().Trim()).FirstOrDefault());
                if (calendarFolder != null)
                {
                    folderId = calendarFolder.id;
                }
                else
                {
                    // Folder not found, create a new folder
                    CreateCalendar(UserEmail, AcessToken, FolderName, ref Created, ref folderId, "User", ref strErrorMessage);
                }


                // The Created flag from CreateCalendar is not read here; a non-empty id is the
                // only sign of success, whether the calendar was found or newly created.
                if (!string.IsNullOrEmpty(folderId))
                {
                    strDestinationFolderName = FolderName;
                }

            }
            catch (Exception ex)
            {
                // Whatever id was obtained before the exception is still returned; the log line
                // joins the message, the stack trace and the current local time.
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Calendar Id:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
            return folderId;
        }

        public List<CCalendarProperty> GetCalendar(string UserId, string AcessToken, ref string strErrorMessage)
        {
            // Set up the request

            string url = "https://graph.microsoft.com/v1.0/users/" + UserId + "/calendars?$top=999";
            List<CCalendarProperty> Calendarlist = new List<CCalendarProperty>();

            try
            {


                string nextlink = string.Empty;
                // The loop runs again only while nextlink is non-empty; both the last page and a
                // failed request clear it.
                do
                {
                    // A new client is made for each page because url changes to the absolute
                    // nextLink, which already carries its own query string.
                    RestClient client = new RestClient(url);

                    // Create the request
                    RestRequest request = new RestRequest();
                    request.Method = Method.GET;
                    request.AddHeader("Authorization", "Bearer " + AcessToken);

                    // Execute the request
                    IRestResponse response = client.Execute(request);


                    if (response.IsSuccessful)
                    {


                        // Parse the response JSON
                        JObject responseJson = JObject.Parse(response.Content);

                        // Each JSON item becomes one CCalendarProperty. The string casts give null
                        // for a field that is absent. The owner's name and address are read from
                        // the nested "owner" object, and allowedOnlineMeetingProviders is turned
                        // into a list of strings.
                        responseJson["value"].Select(userDetail => new CCalendarProperty
                        {

                            id = (string)userDetail["id"],
                            name = (string)userDetail["name"],
                            color = (string)userDetail["color"],
                            hexColor = (string)userDetail["hexColor"],
                            isDefaultCalendar = (bool)userDetail["isDefaultCalendar"],
                            changeKey = (string)userDetail["changeKey"],
                            canShare = (bool)userDetail["canShare"],
                            canViewPrivateItems = (bool)userDetail["canViewPrivateItems"],
                            canEdit = (bool)userDetail["canEdit"],
                            isTallyingResponses = (bool)userDetail["isTallyingResponses"],
                            isRemovable = (bool)userDetail["isRemovable"],
                            defaultOnlineMeetingProvider = (string)userDetail["defaultOnlineMeetingProvider"],
                            owner = new OwnerProperty
                            {
                                name = (string)userDetail["owner"]["name"],
                                address = (string)userDetail["owner"]["address"]
                            },

                            allowedOnlineMeetingProviders = userDetail["allowedOnlineMeetingProviders"].Value<JArray>().ToObject<List<string>>()

                        }).ToList().ForEach(CalDetail =>
                        {
                            // Appends to the list shared across all pages, so items keep the order
                            // in which Graph returned them, page by page.
                            Calendarlist.Add(CalDetail);

                        });

                        // Check if there is a next page of results and update the URL accordingly
                        if (responseJson.ContainsKey("@odata.nextLink"))
                        {
                            // The link is used as given, with no extra $top added, since Graph
                            // puts the paging state into this URL.
                            nextlink = responseJson["@odata.nextLink"].ToString();

                            url = nextlink;
                        }
                        else
                        {
                            // Clearing both values ends the do-while after this page.
                            nextlink = string.Empty;
                            url = "";
                        }
                    }
                    else
                    {
                        // The body is stored unparsed, so callers see Graph's error JSON text or
                        // an empty string when there is no body.
                        strErrorMessage = response.Content;
                        nextlink = string.Empty;
                        url = "";
                    }


                } while (!string.IsNullOrEmpty(nextlink));

            }

            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Calendars List:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }

            return Calendarlist;
        }

        /// <summary>
        /// Works like GetCalendar but reads the user's calendar groups, and keeps only id, name and
        /// changeKey for each. It has no error parameter: a failed response just ends paging, and
        /// the empty catch discards any exception. Either way the method returns whatever groups
        /// were gathered before.
        /// </summary>
        public List<CCalendarProperty> GetGroupCalendar(string UserId, string AcessToken)
        {
            // Set up the request

            string url = "https://graph.microsoft.com/v1.0/users/" + UserId + "/calendarGroups?$top=999";
            List<CCalendarProperty> Calendarlist = new List<CCalendarProperty>();

            try
            {
                string nextlink = string.Empty;
                do
                {
                    RestClient client = new RestClient(url);

                    // Create the request
                    RestRequest request = new RestRequest();
                    request.Method = Method.GET;
                    request.AddHeader("Authorization", "Bearer " + AcessToken);

                    // Execute the request
                    IRestResponse response = client.Execute(request);


                    if (response.IsSuccessful)
                    {


                        // Parse the response JSON
                        JObject responseJson = JObject.Parse(response.Content);

                        responseJson["value"].Select(userDetail => new CCalendarProperty
                        {

                            id = (string)userDetail["id"],
                            name = (string)userDetail["name"],
                            changeKey = (string)userDetail["changeKey"]
                           
                        }).ToList().ForEach(CalDetail =>
                        {
                            Calendarlist.Add(CalDetail);

                        });

                        // Check if there is a next page of results and update the URL accordingly
                        if (responseJson.ContainsKey("@odata.nextLink"))
                        {
                            nextlink = responseJson["@odata.nextLink"].ToString();

                            url = nextlink;
                        }
                        else
                        {
                            nextlink = string.Empty;
                            url = "";
                        }
                    }
                    else
                    {
                        // Only nextlink is cleared here; url is left as it was, but the loop
                        // condition checks nextlink alone, so paging stops.
                        nextlink = string.Empty;
                    }


                } while (!string.IsNullOrEmpty(nextlink));

            }

            catch (Exception)
            {
            }

            return Calendarlist;
        }

        /// <summary>
        /// Creates a calendar, or a calendar group when Type is anything other than "User", with
        /// the given name. On success it writes the new id to CalendarId and sets bCreated to true.
        /// On a failure response it writes a formatted error to strErrorMessage and logs it;
        /// CalendarId and bCreated are left unchanged.
        /// </summary>
        public void CreateCalendar(string userEmail, string AccessToken, string CalendarName, ref bool bCreated, ref string CalendarId, string Type,ref string strErrorMessage)
        {
            CGraphLogger logger = CGraphLogger.GetInstance();
            try
            {
                string url = "";
                if (Type == "User")
                {
                    url = "https://graph.microsoft.com/v1.0/Users/" + userEmail + "/calendars";
                }
                else
                {
                    url = "https://graph.microsoft.com/v1.0/Users/" + userEmail + "/calendarGroups";
                }
                // Serializes an anonymous object, so the body is {"name":"..."}; a null name
                // becomes an empty string and is not left out.
                string requestbody = JsonConvert.SerializeObject(new { name = CalendarName ?? string.Empty });
                // Set up the request
                RestClient client = new RestClient(url);
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Bearer " + AccessToken);
                request.AddParameter("Content-Type", "application/json");
                // In RestSharp's body parameter the name is used as the content type, so the JSON
                // string goes out as an application/json request body.
                request.AddParameter("application/json", requestbody, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);

                if (response.IsSuccessful)
                {
                    JObject responseJson = JObject.Parse(response.Content);
                    // Graph answers a created calendar with its JSON representation; only its "id"
                    // is kept.
                    CalendarId = responseJson["id"].ToString();
                    bCreated = true;
                    return;
                }
                else
                {
                    // Expects Graph's error shape {"error":{"code","message"}}. A body that is
                    // empty or shaped differently makes the parse or the indexers throw, and the
                    // outer catch then logs it, leaving strErrorMessage as it was.
                    JObject responseJson = JObject.Parse(response.Content);
                    var statuscode = response.StatusCode.ToString();
                    var statusdescription = response.StatusDescription.ToString();
                    var errorcode = responseJson["error"]["code"].ToString();
                    var errormsg = responseJson["error"]["message"].ToString();

                    // Gives four labelled lines joined by CRLF, for example "ErrorCode:
                    // X\r\nErrorMessage: Y\r\nStatusCode: BadRequest\r\nStatusDescription: Bad
                    // Request".
                    strErrorMessage = "ErrorCode: " + errorcode + "\r\nErrorMessage: " + errormsg + "\r\nStatusCode: " + statuscode + "\r\nStatusDescription: " + statusdescription;
                    logger.WriteMigrationLog(string.Format("Error Occur While Creating Calendar:  {0} {1}", strErrorMessage, DateTime.Now));

                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                logger.WriteMigrationLog(string.Format("Error Occur While Creating Calendar:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));

            }

        }

        /// <summary>
        /// Posts one MAPI appointment as an event in the calendar calendarfolderId and returns true
        /// once the event has been created. Error is reset on success and may then gather
        /// attachment messages from AttachFiles. UploadingTime is a count of minutes, passed on as
        /// the timeout of each attachment upload. When no body could be built, nothing is posted
        /// and false is returned.
        /// </summary>
        public bool CreateAppointment(string userEmail, string accessToken, string calendarfolderId, MapiCalendar calendarMessage,int UploadingTime, ref string Error)
        {
            bool bCreated = false;
            CGraphLogger logger = CGraphLogger.GetInstance();
            try
            {
                string requestBody = string.Empty;
                List<Attachments> attachmentsList = new List<Attachments>();
                // attachmentsList is filled here as a side output; GetRequestBody leaves
                // requestBody empty when its own catch is hit before the body is serialized.
                GetRequestBody(calendarMessage, ref requestBody, attachmentsList, ref Error);
                int RetryCount = 0;
                Boolean RetrySend = false;

                // An empty body means building failed, so no request is made and the method
                // returns false right away.
                if (requestBody != string.Empty)
                {
                   // The loop repeats only while RetrySend is true: a failed POST is made
                   // again, at most six times in all.
                   do
                    { 
                        RestClient client = new RestClient("https://graph.microsoft.com/v1.0/Users/" + userEmail + "/calendars/" + calendarfolderId + "/events");
                        RestRequest request = new RestRequest(Method.POST);
                        request.AddHeader("Authorization", "Bearer " + accessToken);
                        request.AddParameter("Content-Type", "application/json");
                        request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
                        IRestResponse response = client.Execute(request);


                        if (response.IsSuccessful)
                        {
                            bCreated = true;
                            Error = string.Empty;
                            // Attachments go out in separate requests after the event exists,
                            // because their URL needs the id of the created event.
                            if (attachmentsList.Count > 0)
                            {
                                JObject responseJson = JObject.Parse(response.Content);
                                string appointmentId = responseJson["id"].ToString();

                                AttachFiles(userEmail, accessToken, calendarfolderId, appointmentId, attachmentsList,UploadingTime, ref Error);
                            }
                        }
                        else
                        {
                            bCreated = false;
                            // The failure body is parsed as Graph error JSON. If that parse or the
                            // field lookups throw, the catch below logs the exception, ends the
                            // attempts early and returns false.
                            JObject responseJson = JObject.Parse(response.Content);
                            var statuscode = response.StatusCode.ToString();
                            var statusdescription = response.StatusDescription.ToString();
                            var errorcode = responseJson["error"]["code"].ToString();
                            var errormsg = responseJson["error"]["message"].ToString();
                            Error = "ErrorCode: " + errorcode + "\r\nErrorMessage: " + errormsg + "\r\nStatusCode: " + statuscode + "\r\nStatusDescription: " + statusdescription;
                            logger.WriteMigrationLog(string.Format("Error Occur While Creating Calendar Appointment:  {0}   {1}", Error, DateTime.Now));
                            RetrySend = true;
                            // RetryCount starts at 0 and is raised after every failure. Failures
                            // seen at counts 0 to 4 set RetrySend, while the failure at count 5
                            // clears it.
                            if (RetryCount >= 5)
                            {
                                RetrySend = false;
                            }
                           
                            
                            // Waits ten seconds after every failed post, the last one included, so
                            // an event that fails every time holds the calling thread for about
                            // sixty seconds.
                            Thread.Sleep(10000);
                            logger.WriteMigrationLog(string.Format("Error Occur While Creating Contact Retrying {0}: {1}", RetryCount.ToString(), DateTime.Now));
                            RetryCount = RetryCount + 1;
                        }
                    } while (RetrySend);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                logger.WriteMigrationLog(string.Format("Error Occur While Creating Calendar Appointment:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }

            // bCreated stays false when an exception stopped the method before a successful post.
            return bCreated;
        }

        /// <summary>
        /// Uploads every collected attachment to the event as its own POST. Each item has its own
        /// try, so one failed or throwing upload does not stop the rest. Failure messages are
        /// appended to Error, separated by CRLF, and logged once after the loop. Nothing is
        /// retried, and the event is kept even when its attachments fail.
        /// </summary>
        private void AttachFiles(string userEmail, string accessToken, string calendarfolderId, string appointmentId, List<Attachments> attachmentsList, int uploadingTime, ref string Error)
        {
            CGraphLogger logger = CGraphLogger.GetInstance();
            try
            {
                foreach (var attachments in attachmentsList)
                {
                    try
                    {
                        string error = string.Empty;
                        // The whole attachment, including its base64 content, is sent in a single
                        // JSON body rather than in an upload session.
                        string requestBody = JsonConvert.SerializeObject(attachments);
                        RestClient client = new RestClient("https://graph.microsoft.com/v1.0/Users/" + userEmail + "/calendars/" + calendarfolderId + "/events/" + appointmentId + "/attachments");
                        RestRequest request = new RestRequest(Method.POST);
                        request.AddHeader("Authorization", "Bearer " + accessToken);
                        request.AddParameter("Content-Type", "application/json");
                        // Converts minutes to milliseconds: 5 gives 5 * 60 * 1000 = 300000. The
                        // product is an int, so values above 35791 overflow and wrap in the
                        // default unchecked context.
                        request.Timeout = uploadingTime * 60 * 1000;
                        request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
                        IRestResponse attachmentResponse = client.Execute(request);
                        if (!attachmentResponse.IsSuccessful)
                        {
                            if (!string.IsNullOrEmpty(attachmentResponse.Content))
                            {
                                JObject responseJson = JObject.Parse(attachmentResponse.Content);
                                var errorcode = responseJson["error"]["code"].ToString();
                                var errormsg = responseJson["error"]["message"].ToString();
                                error = "ErrorCode: " + errorcode + "\r\nErrorMessage: " + errormsg;
                                // Error starts empty when CreateAppointment calls this after a
                                // successful post, so the first appended entry begins with a CRLF.
                                Error = Error + "\r\n" + error;

                            }
                            else
                            {
                                // Covers failures with no body, such as a timeout or a dropped
                                // connection, where no Graph error JSON can be read.
                                Error = Error + "\r\n Unknown Error Occured While Attaching file with Appintmnets.";
                            }
                        }
                    }

                    catch (Exception ex)
                    {
                        string err = ex.Message;
                        logger.WriteMigrationLog(string.Format("Error Occur While Attaching file with  Appointment:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
                    }
                }
                // Error holds only attachment messages at this point, because CreateAppointment
                // clears it before the call.
                if (!string.IsNullOrEmpty(Error))
                {
                    logger.WriteMigrationLog(string.Format("Error Occur While Attaching file with Appointment: {0} {1}", Error, DateTime.Now));
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                logger.WriteMigrationLog(string.Format("Error Occur While Attaching file with Appointment:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Builds the event JSON from one MAPI calendar item and collects its attachments into
        /// attachmentsList. Each mapper catches and logs its own exceptions, so a failing mapper
        /// leaves only its own fields unset and the rest still run. After serializing, the JSON is
        /// reparsed so that empty timestamp and extended-property fields can be taken out before
        /// the final string is written.
        /// </summary>
        private void GetRequestBody(MapiCalendar mapiCalendarobj, ref string requestBody, List<Attachments> attachmentsList, ref string strerrorMessage)
        {
            CGraphLogger logger = CGraphLogger.GetInstance();
            try
            {
                CEventProperty eventPropertyobj = new CEventProperty();
                // isDraft, subject, reminder and new-time-proposal flags are copied before the
                // mappers run; no later mapper writes these four fields.
                eventPropertyobj.isDraft = true;
                eventPropertyobj.subject = mapiCalendarobj.Subject;
                eventPropertyobj.isReminderOn = mapiCalendarobj.ReminderSet;
                eventPropertyobj.allowNewTimeProposals = mapiCalendarobj.AppointmentCounterProposal;
                GetAllTime(mapiCalendarobj, eventPropertyobj);
                GetProperty(mapiCalendarobj, eventPropertyobj);
                GetOrganizar(mapiCalendarobj, eventPropertyobj);
                GetAttendees(mapiCalendarobj, eventPropertyobj);
                GetLocations(mapiCalendarobj, eventPropertyobj);
                GetShowStatus(mapiCalendarobj, eventPropertyobj);
                GetImportance(mapiCalendarobj, eventPropertyobj);
                GetRecurrence(mapiCalendarobj, eventPropertyobj);
                GetCalendarBody(mapiCalendarobj, eventPropertyobj);
                GetResposneStatus(mapiCalendarobj, eventPropertyobj);
                GetSingleExtendedProperty(mapiCalendarobj, eventPropertyobj);
                // Unlike the other calls, this one fills the caller's attachment list, not the
                // event object, so attachments never appear in the event body.
                GetAttachments(attachmentsList, mapiCalendarobj);
                GetCategories(mapiCalendarobj, eventPropertyobj);

                // requestBody is already set here, so an exception during the pruning below leaves
                // this unpruned JSON in it, and CreateAppointment still posts it.
                requestBody = JsonConvert.SerializeObject(eventPropertyobj);
                JObject myObject = JObject.Parse(requestBody);

                // Both timestamps are removed together when either one is missing, so the body
                // never carries just one of them.
                if (eventPropertyobj.lastModifiedDateTime == null || eventPropertyobj.createdDateTime == null)
                {
                    myObject.Remove("lastModifiedDateTime");
                    myObject.Remove("createdDateTime");
                }
                // An empty list is removed entirely rather than sent as an empty array.
                if (eventPropertyobj.singleValueExtendedProperties.Count <= 0)
                {
                    myObject.Remove("singleValueExtendedProperties");
                }
                requestBody = JsonConvert.SerializeObject(myObject);

            }
            catch (Exception ex)
            {
                string err = ex.Message;
                logger.WriteMigrationLog(string.Format("Error Occur While Creating Appointment RequestBody:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Copies the category names; a null array is replaced with an empty one, so the JSON has
        /// [] instead of null.
        /// </summary>
        private void GetCategories(MapiCalendar mapiCalendarobj, CEventProperty eventPropertyobj)
        {
            try
            {
                if (mapiCalendarobj.Categories != null)
                {
                    eventPropertyobj.categories = mapiCalendarobj.Categories;
                }
                else
                {
                    eventPropertyobj.categories = new string[0];
                }

            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Categories:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Fills the two timestamps from tagged MAPI properties when present, records the start and
        /// end zone key names, and sets start and end. Timed items keep their DateTime values with
        /// the DateTimeKind name as zone label. All-day items are sent as local-midnight strings
        /// with isAllDay set to true.
        /// </summary>
        private void GetAllTime(MapiCalendar mapiCalendarobj, CEventProperty eventPropertyobj)
        {
            try
            {
                if (mapiCalendarobj.Properties.ContainsKey(805830720L))
                {
                    DateTime lastModifiedDateTime = (DateTime)mapiCalendarobj.Properties[805830720L].GetValue();
                    // The trailing Z in the format is not a .NET format specifier, so it is copied
                    // as a literal letter whatever the value's Kind; T is copied the same way.
                    eventPropertyobj.lastModifiedDateTime = lastModifiedDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
                }

                if (mapiCalendarobj.Properties.ContainsKey(805765184L))
                {
                    DateTime createDateTime = (DateTime)mapiCalendarobj.Properties[805765184L].GetValue();
                    eventPropertyobj.createdDateTime = createDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
                }

                // starttime is read only by the all-day branch below, where it is the same value
                // as StartDate.
                DateTime starttime = mapiCalendarobj.StartDate;
                // The zone key names are stored only when both the zone object and its KeyName are
                // non-null; otherwise the original zone fields stay unset.
                if (mapiCalendarobj.StartDateTimeZone != null)
                {
                    if (mapiCalendarobj.StartDateTimeZone.KeyName != null)
                    {
                        eventPropertyobj.originalStartTimeZone = mapiCalendarobj.StartDateTimeZone.KeyName;
                    }
                }
                if (mapiCalendarobj.EndDateTimeZone != null)
                {
                    if (mapiCalendarobj.EndDateTimeZone.KeyName != null)
                    {
                        eventPropertyobj.originalEndTimeZone = mapiCalendarobj.EndDateTimeZone.KeyName;
                    }
                }
                if ((!mapiCalendarobj.IsAllDay))
                {
                    DTime startusertime = new DTime();
                    DTime endusertime = new DTime();
                    // The clock value is sent as it stands. The zone label is the DateTimeKind
                    // name ("Utc", "Local" or "Unspecified"), not a zone id.
                    startusertime.dateTime = mapiCalendarobj.StartDate;
                    startusertime.timeZone = mapiCalendarobj.StartDate.Kind.ToString();

                    // The end side mirrors the start: the raw EndDate value, labelled with its own
                    // Kind name.
                    endusertime.dateTime = mapiCalendarobj.EndDate;
                    endusertime.timeZone = mapiCalendarobj.EndDate.Kind.ToString();
                    eventPropertyobj.start = startusertime;
                    eventPropertyobj.end = endusertime;
                }
                else
                {
                    DTime startusertime = new DTime();
                    DTime endusertime = new DTime();
                    // The value is moved to the machine's local zone and then cut to midnight. For
                    // example, a Utc 23:00 on a machine two hours ahead of UTC becomes 01:00
                    // locally, so the date written is the next day at 00:00:00.
                    startusertime.dateTime = starttime.ToLocalTime().ToString("yyyy-MM-ddT00:00:00");
                    // The start is labelled with the Kind name, while the end on the line after
                    // next is always labelled "UTC".
                    startusertime.timeZone = mapiCalendarobj.StartDate.Kind.ToString();

                    endusertime.dateTime = mapiCalendarobj.EndDate.ToLocalTime().ToString("yyyy-MM-ddT00:00:00");
                    endusertime.timeZone = "UTC";
                    eventPropertyobj.start = startusertime;
                    eventPropertyobj.end = endusertime;
                    // isAllDay is set only in this branch; timed items leave it at its default.
                    eventPropertyobj.isAllDay = true;
                }

            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Times:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Picks the body text and a Graph content type from the MAPI body type name. PlainText
        /// becomes "Text" and uses Body. Html and every other type use BodyHtml; Rtf is then
        /// relabelled "Html", and any other name is sent as it stands.
        /// </summary>
        private void GetCalendarBody(MapiCalendar mapiCalendarobj, CEventProperty eventPropertyobj)
        {
            try
            {
                ContentBody contentBodyobj = new ContentBody();
                contentBodyobj.contentType = mapiCalendarobj.BodyType.ToString();
                if (contentBodyobj.contentType == "PlainText")
                {
                    contentBodyobj.contentType = "Text";
                    contentBodyobj.content = mapiCalendarobj.Body;
                }
                else if (contentBodyobj.contentType == "Html")
                {
                    contentBodyobj.content = mapiCalendarobj.BodyHtml;
                }
                else
                {
                    contentBodyobj.content = mapiCalendarobj.BodyHtml;
                }
                // Runs after the first choice, so an Rtf item gets BodyHtml as content and "Html"
                // as type.
                if (contentBodyobj.contentType == "Rtf")
                {
                    contentBodyobj.contentType = "Html";
                }
                eventPropertyobj.body = contentBodyobj;

            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Body:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Maps the tagged integer 0, 1 or 2 to "low", "normal" or "high". Any other value leaves
        /// the string empty, and a missing tag gives "normal". The unboxing cast needs a boxed int;
        /// another boxed type throws, and the catch logs it with importance left unset.
        /// </summary>
        private void GetImportance(MapiCalendar mapiCalendarobj, CEventProperty eventPropertyobj)
        {
            try
            {
                string importance = string.Empty;
                if (mapiCalendarobj.Properties.ContainsKey(1507331L))
                {
                    int importanceValue = (int)mapiCalendarobj.Properties[1507331L].GetValue();
                    if (importanceValue == 0)
                    {
                        importance = "low";
                    }
                    else if (importanceValue == 1)
                    {
                        importance = "normal";
                    }
                    else if (importanceValue == 2)
                    {
                        importance = "high";
                    }
                }
                else
                {
                    importance = "normal";
                }
                eventPropertyobj.importance = importance;

            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Importance:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Sets organizer even when the item has none, in which case its emailAddress stays null.
        /// When present, the organizer's email and display name are copied.
        /// </summary>
        private void GetOrganizar(MapiCalendar mapiCalendarobj, CEventProperty eventPropertyobj)
        {
            try
            {
                Recipient organizarobj = new Recipient();
                if (mapiCalendarobj.Organizer != null)
                {
                    EmailAdddress emailAdddressobj = new EmailAdddress();
                    emailAdddressobj.address = mapiCalendarobj.Organizer.EmailAddress;
                    emailAdddressobj.name = mapiCalendarobj.Organizer.DisplayName;
                    organizarobj.emailAddress = emailAdddressobj;
                }
                eventPropertyobj.organizer = organizarobj;
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Oragnizer:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Turns each appointment recipient into an attendee: MAPI_TO becomes "required", MAPI_CC
        /// "optional" and MAPI_BCC "resource". Any other recipient type leaves type unset. The list
        /// is assigned even when there are no attendees, so the JSON gets an empty array.
        /// </summary>
        private void GetAttendees(MapiCalendar mapiCalendarobj, CEventProperty eventPropertyobj)
        {
            try
            {
                List<AttendeesProperty> attendeesPropertyobj = new List<AttendeesProperty>();
                if (mapiCalendarobj.Attendees != null)
                {
                    foreach (MapiRecipient mailRecipient in mapiCalendarobj.Attendees.AppointmentRecipients)
                    {
                        EmailAdddress emailAdddressobj = new EmailAdddress();
                        emailAdddressobj.address = mailRecipient.EmailAddress;
                        emailAdddressobj.name = mailRecipient.DisplayName;
                        AttendeesProperty attendeesProperty = new AttendeesProperty();
                        if (mailRecipient.RecipientType.ToString() == "MAPI_TO")
                        {
                            attendeesProperty.type = "required";
                        }
                        else if (mailRecipient.RecipientType.ToString() == "MAPI_CC")
                        {
                            attendeesProperty.type = "optional";
                        }
                        else if (mailRecipient.RecipientType.ToString() == "MAPI_BCC")
                        {
                            attendeesProperty.type = "resource";
                        }
                        attendeesProperty.emailAddress = emailAdddressobj;
                        attendeesPropertyobj.Add(attendeesProperty);
                    }
                }
                eventPropertyobj.attendees = attendeesPropertyobj;
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Attendees:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Maps the busy status name to Graph's showAs. An enum value with no named member prints
        /// as its number, which is why the value 4 is compared as the string "4" and mapped to
        /// "workingElsewhere". Any other name becomes "unknown".
        /// </summary>
        private void GetShowStatus(MapiCalendar mapiCalendarobj, CEventProperty eventPropertyobj)
        {
            try
            {
                string busyStatustype = string.Empty;
                string busyStatus = mapiCalendarobj.BusyStatus.ToString();
                if (busyStatus == "Free")
                {
                    busyStatustype = "free";
                }
                else if (busyStatus == "Tentative")
                {
                    busyStatustype = "tentative";
                }
                else if (busyStatus == "Busy")
                {
                    busyStatustype = "busy";
                }
                else if (busyStatus == "OutOfOffice")
                {
                    busyStatustype = "oof";
                }
                else if (busyStatus == "4")
                {
                    busyStatustype = "workingElsewhere";
                }
                else
                {
                    busyStatustype = "unknown";
                }
                eventPropertyobj.showAs = busyStatustype;

            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Status:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Copies two tagged booleans when present and maps the tagged sensitivity 0 to 3 to
        /// normal, personal, private or confidential. A missing tag gives "normal"; a value outside
        /// 0 to 3 gives an empty string. It then scans every property by descriptor name for the
        /// hide-attendees flag, the transaction id and the change key.
        /// </summary>
        private void GetProperty(MapiCalendar mapiCalendarobj, CEventProperty eventPropertyobj)
        {
            try
            {
                string sensitivityStatustype = string.Empty;
                if (mapiCalendarobj.Properties.ContainsKey(6488075L))
                {
                    eventPropertyobj.responseRequested = mapiCalendarobj.Properties[6488075L].GetBoolean();
                }
                if (mapiCalendarobj.Properties.ContainsKey(236650507L))
                {
                    eventPropertyobj.hasAttachments = mapiCalendarobj.Properties[236650507L].GetBoolean();
                }
                if (mapiCalendarobj.Properties.ContainsKey(3538947L))
                {
                    // Comparing the ToString text accepts the value whatever numeric type it is
                    // boxed as.
                    string sensitivityStatus = mapiCalendarobj.Properties[3538947L].GetValue().ToString();
                    if (sensitivityStatus == "0")
                    {
                        sensitivityStatustype = "normal";
                    }
                    else if (sensitivityStatus == "1")
                    {
                        sensitivityStatustype = "personal";
                    }
                    else if (sensitivityStatus == "2")
                    {
                        sensitivityStatustype = "private";
                    }
                    else if (sensitivityStatus == "3")
                    {
                        sensitivityStatustype = "confidential";
                    }
                    eventPropertyobj.sensitivity = sensitivityStatustype;
                }
                else
                {
                    sensitivityStatustype = "normal";
                    eventPropertyobj.sensitivity = sensitivityStatustype;
                }

                foreach (var item in mapiCalendarobj.Properties)
                {

                    // This check runs for every property, before the CanonicalName gate, so
                    // HideAttendeeList is read even when CanonicalName is null.
                    if (item.Value.Descriptor.Name == "HideAttendeeList")
                    {
                        eventPropertyobj.hideAttendees = item.Value.GetBoolean();
                    }
                    // Only properties with a non-null CanonicalName are checked for the names
                    // below; the change key is matched by CanonicalName and the others by Name.
                    if (item.Value.Descriptor.CanonicalName != null) {
                        if (item.Value.Descriptor.Name == "SkypeTeamsMeetingUrl")
                        {
                            onlineMeetingInfo On = new onlineMeetingInfo();
                            On.joinUrl = item.Value.GetValue().ToString();
                        }
                        if (item.Value.Descriptor.Name == "EventClientId")
                        {
                            // The null-conditional keeps a null value as a null transactionId
                            // instead of throwing.
                            eventPropertyobj.transactionId = item.Value.GetValue()?.ToString();

                        }
                        if (item.Value.Descriptor.CanonicalName == "PidTagChangeKey")
                        {
                            eventPropertyobj.changeKey = item.Value.GetValue()?.ToString();

                        }
                    }



                }

            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Property:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Converts the MAPI recurrence into Graph's pattern and range. When Recurrence or its
        /// pattern is null, eventPropertyobj.recurrence is not touched. Members that exist only on
        /// some pattern subclasses are read through dynamic, after a reflection check that the
        /// runtime type has them.
        /// </summary>
        private void GetRecurrence(MapiCalendar mapiCalendarobj, CEventProperty eventPropertyobj)
        {
            try
            {
                RecurrenceProperty recurrenceobj = new RecurrenceProperty();
                if (mapiCalendarobj.Recurrence != null)
                {
                    if (mapiCalendarobj.Recurrence.RecurrencePattern != null)
                    {
                        recurrencePattern patternobj = new recurrencePattern();
                        patternobj.firstDayOfWeek = mapiCalendarobj.Recurrence.RecurrencePattern.WeekStartDay.ToString();
                        // Starts from the Aspose pattern type name; names not mapped below, such
                        // as any other type, are sent unchanged.
                        patternobj.type = mapiCalendarobj.Recurrence.RecurrencePattern.PatternType.ToString();
                        string Frequency = mapiCalendarobj.Recurrence.RecurrencePattern.Frequency.ToString();
                        //Daily: 'daily',Weekly: 'weekly',Monthly: 'absoluteMonthly'or 'relativeMonthly',Yearly: 'absoluteYearly' or 'relativeYearly'
                        if (patternobj.type == "Day")
                        {
                            patternobj.type = "daily";
                        }
                        else if (patternobj.type == "Week")
                        {
                            patternobj.type = "weekly";
                        }
                        // Month and MonthNth are split by Frequency. For example, MonthNth with
                        // Yearly gives "relativeYearly", and Month with Monthly gives
                        // "absoluteMonthly". Month or MonthNth under any other frequency keeps its
                        // raw name.
                        if (Frequency == "Monthly")
                        {
                            if (patternobj.type == "Month")
                            {
                                patternobj.type = "absoluteMonthly";
                            }
                            else if (patternobj.type == "MonthNth")
                            {
                                patternobj.type = "relativeMonthly";
                            }
                        }
                        else if (Frequency == "Yearly")
                        {
                            if (patternobj.type == "Month")
                            {
                                patternobj.type = "absoluteYearly";
                            }
                            else if (patternobj.type == "MonthNth")
                            {
                                patternobj.type = "relativeYearly";
                            }
                        }

                        // The declared pattern type lacks some members, so the runtime object is
                        // used through dynamic. Each GetType().GetProperty check asks the concrete
                        // class, which keeps a missing member from throwing at run time.
                        dynamic recurrencePatternDyn = mapiCalendarobj.Recurrence.RecurrencePattern;
                        
                        if (recurrencePatternDyn.GetType().GetProperty("Position") != null)
                        {
                            var index = recurrencePatternDyn.Position.ToString();
                            // "None" is treated like "First", so a pattern with no position is
                            // sent with index "first"; any other unlisted name leaves index unset.
                            if (index == "None")
                            {
                                patternobj.index ="first";
                            }
                            else if (index == "First")
                            {
                                patternobj.index = "first";
                            }
                            else if (index == "Second")
                            {
                                patternobj.index = "second";
                            }
                            else if (index == "Third")
                            {
                                patternobj.index = "third";
                            }
                            else if (index == "Fourth")
                            {
                                patternobj.index = "fourth";
                            }
                            else if (index == "Fifth")
                            {
                                patternobj.index = "fifth";
                            }
                            else if (index == "Last")
                            {
                                patternobj.index = "last";
                            }
                        }
                        if (recurrencePatternDyn.GetType().GetProperty("Period") != null)
                        {
                            patternobj.interval = (int)recurrencePatternDyn.Period;
                        }
                        // month is always taken from the pattern start date, even for daily or
                        // weekly patterns.
                        patternobj.month = mapiCalendarobj.Recurrence.RecurrencePattern.StartDate.Month;
                        if (recurrencePatternDyn.GetType().GetProperty("Day") != null)
                        {
                            patternobj.dayOfMonth = (int)recurrencePatternDyn.Day;
                        }
                        if (recurrencePatternDyn.GetType().GetProperty("DayOfWeek") != null)
                        {
                            // DayOfWeek is a flags value, and its combined ToString lists the
                            // names separated by ", "; each name is trimmed.
                            string[] daysOfWeek = ((string)recurrencePatternDyn.DayOfWeek.ToString()).Split(',').Select(x => x.Trim()).ToArray();
                            patternobj.daysOfWeek = daysOfWeek;
                        }
                        recurrenceobj.pattern = patternobj;

                        recurrenceRange recurrenceobjRange = new recurrenceRange();
                        // startDate keeps only the date part; endDate is formatted whatever the
                        // end type, so a never-ending series still sends the stored EndDate.
                        recurrenceobjRange.startDate = mapiCalendarobj.Recurrence.RecurrencePattern.StartDate.Date.ToString("yyyy-MM-dd");
                        recurrenceobjRange.endDate = mapiCalendarobj.Recurrence.RecurrencePattern.EndDate.ToString("yyyy-MM-dd");
                        if (mapiCalendarobj.Recurrence.AppointmentTimeZoneDefinitionRecur != null)
                        {
                            if (mapiCalendarobj.Recurrence != null)
                            {
                                recurrenceobjRange.recurrenceTimeZone = mapiCalendarobj.Recurrence.AppointmentTimeZoneDefinitionRecur.KeyName;

                            }
                        }
                        // NeverEnd, EndAfterDate and EndAfterNOccurrences become noEnd, endDate
                        // and numbered; any other name leaves the range type unset.
                        var endType = mapiCalendarobj.Recurrence.RecurrencePattern.EndType.ToString();
                        if (endType == "NeverEnd")
                        {
                            recurrenceobjRange.type = "noEnd";
                        }
                        else if (endType == "EndAfterDate")
                        {
                            recurrenceobjRange.type = "endDate";
                        }
                        else if (endType == "EndAfterNOccurrences")
                        {
                            recurrenceobjRange.type = "numbered";
                        }
                        // The occurrence count is copied for every end type, not only for numbered
                        // ranges.
                        recurrenceobjRange.numberOfOccurrences = (int)mapiCalendarobj.Recurrence.RecurrencePattern.OccurrenceCount;
                        recurrenceobj.range = recurrenceobjRange;
                        eventPropertyobj.recurrence = recurrenceobj;
                    }
                    else
                    {
                        recurrenceobj = null;
                    }
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Recurrence:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Builds the Graph locations list. It first looks for a property named "Locations" whose
        /// value is a JSON array of location entries, and maps only the first such property. When
        /// that yields nothing, it falls back to the plain Location text as one entry with just a
        /// display name.
        /// </summary>
        private void GetLocations(MapiCalendar mapiCalendarobj, CEventProperty eventPropertyobj)
        {
            try
            {
                
                List<Location> locationsList = new List<Location>();
                // Starts from an empty list, so the fallback check below sees Count 0 when no
                // structured locations were found.
                eventPropertyobj.locations = new List<Location>();
               
                foreach (var item in mapiCalendarobj.Properties)
                {
                    if (item.Value.Descriptor.Name == "Locations")
                    {
                        // A null deserialization result makes Count throw; the catch then logs it
                        // and the fallback below is skipped, leaving the empty list.
                        var locationEntries = JsonConvert.DeserializeObject<List<DesrializeLoc>>(item.Value.GetValue().ToString());
                        // An empty array stops the scan without changing the locations, and the
                        // plain-text fallback then runs.
                        if(locationEntries.Count <= 0)
                        {
                            break;
                        }
                        foreach(var res in locationEntries)
                        {
                            Location locations = new Location();
                            locations.displayName = res.DisplayName;
                            locations.address = new LocAddress();
                            locations.address.city = res.LocationCity;
                            locations.address.countryOrRegion = res.LocationCountry;
                            locations.address.postalCode = res.LocationPostalCode;
                            locations.address.state = res.LocationState;
                            locations.address.street = res.LocationStreet;
                            locations.coordinates = new locCordinates();
                            locations.coordinates.latitude = Convert.ToDouble(res.Latitude);
                            locations.coordinates.longitude = Convert.ToDouble(res.Longitude);
                            locations.locationUri = res.LocationUri;
                            locationsList.Add(locations);

                        }
                        eventPropertyobj.locations = locationsList;
                        break;

                    }
                    
                }
               if(eventPropertyobj.locations.Count == 0)
                {
                    string LocationName = mapiCalendarobj.Location;
                    // Only the empty string is excluded, so a null Location gives one entry with a
                    // null displayName.
                    if(LocationName != string.Empty)
                    {
                        Location locations = new Location();
                        locations.displayName = LocationName;
                        locationsList.Add(locations);
                        eventPropertyobj.locations = locationsList;
                    }
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Locations:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Maps the tagged response value 0 to 5 to Graph's response names: none, organizer,
        /// tentativelyAccepted, accepted, declined or notResponded. Any other value, or a missing
        /// tag, leaves response null. The status object is still attached whenever the item has at
        /// least one property; an item with no properties gets no responseStatus.
        /// </summary>
        private void GetResposneStatus(MapiCalendar mapiCalc, CEventProperty eventPropertyobj)
        {
            try
            {
                ResposneStatus resposneStatusobj = new ResposneStatus();
                if (mapiCalc.Properties.Count > 0)
                {

                    if (mapiCalc.Properties.ContainsKey(2150760451L))
                    {
                        int propertyvalue = mapiCalc.Properties[2150760451L].GetInt32();
                        if (propertyvalue == 0)
                        {
                            resposneStatusobj.response = "none";
                        }
                        else if (propertyvalue == 1)
                        {
                            resposneStatusobj.response = "organizer";
                        }
                        else if (propertyvalue == 2)
                        {
                            resposneStatusobj.response = "tentativelyAccepted";
                        }
                        else if (propertyvalue == 3)
                        {
                            resposneStatusobj.response = "accepted";
                        }
                        else if (propertyvalue == 4)
                        {
                            resposneStatusobj.response = "declined";
                        }
                        else if (propertyvalue == 5)
                        {
                            resposneStatusobj.response = "notResponded";
                        }
                    }
                    eventPropertyobj.responseStatus = resposneStatusobj;
                }


            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Response Status:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Copies six named meeting properties into Graph single-value extended properties, passing
        /// each value as read. Each property has its own try, so one that cannot be read is logged
        /// and skipped. The list is assigned even when empty, and GetRequestBody then removes it
        /// from the JSON.
        /// </summary>
        private void GetSingleExtendedProperty(MapiCalendar mapiCalendarobj, CEventProperty eventPropertyobj)
        {
            try
            {
                List<SingleExtendedProperty> sinleExtendedPropertiesList = new List<SingleExtendedProperty>();
                foreach (var item in mapiCalendarobj.Properties)
                {
                    try
                    {
                        if (item.Value.Descriptor.Name == "SkypeTeamsMeetingUrl")
                        {
                            SingleExtendedProperty singleExtendedProperties = new SingleExtendedProperty();
                            // The id follows Graph's form for a named string property, "String
                            // {property-set GUID} Name <name>"; every entry below uses the same
                            // GUID with its own name.
                            singleExtendedProperties.id = "String {00020329-0000-0000-c000-000000000046} Name SkypeTeamsMeetingUrl";
                            singleExtendedProperties.value = item.Value.GetValue();
                            sinleExtendedPropertiesList.Add(singleExtendedProperties);
                        }
                        if (item.Value.Descriptor.Name == "OnlineMeetingConfLink")
                        {
                            SingleExtendedProperty singleExtendedProperties = new SingleExtendedProperty();
                            singleExtendedProperties.id = "String {00020329-0000-0000-c000-000000000046} Name OnlineMeetingConfLink";
                            singleExtendedProperties.value = item.Value.GetValue();
                            sinleExtendedPropertiesList.Add(singleExtendedProperties);
                        }
                        if (item.Value.Descriptor.Name == "SkypeTeamsMeetingETag")
                        {
                            SingleExtendedProperty singleExtendedProperties = new SingleExtendedProperty();
                            singleExtendedProperties.id = "String {00020329-0000-0000-c000-000000000046} Name SkypeTeamsMeetingETag";
                            singleExtendedProperties.value = item.Value.GetValue();
                            sinleExtendedPropertiesList.Add(singleExtendedProperties);
                        }
                        if (item.Value.Descriptor.Name == "SchedulingServiceUpdateUrl")
                        {
                            SingleExtendedProperty singleExtendedProperties = new SingleExtendedProperty();
                            singleExtendedProperties.id = "String {00020329-0000-0000-c000-000000000046} Name SchedulingServiceUpdateUrl";
                            singleExtendedProperties.value = item.Value.GetValue();
                            sinleExtendedPropertiesList.Add(singleExtendedProperties);
                        }
                        if (item.Value.Descriptor.Name == "SchedulingServiceMeetingOptionsUrl")
                        {
                            SingleExtendedProperty singleExtendedProperties = new SingleExtendedProperty();
                            singleExtendedProperties.id = "String {00020329-0000-0000-c000-000000000046} Name SchedulingServiceMeetingOptionsUrl";
                            singleExtendedProperties.value = item.Value.GetValue();
                            sinleExtendedPropertiesList.Add(singleExtendedProperties);
                        }
                        if (item.Value.Descriptor.Name == "SkypeTeamsProperties")
                        {
                            SingleExtendedProperty singleExtendedProperties = new SingleExtendedProperty();
                            singleExtendedProperties.id = "String {00020329-0000-0000-c000-000000000046} Name SkypeTeamsProperties";
                            singleExtendedProperties.value = item.Value.GetValue();
                            sinleExtendedPropertiesList.Add(singleExtendedProperties);
                        }
                    }
                    catch (Exception ex)
                    {
                        string err = ex.Message;
                        CGraphLogger logger = CGraphLogger.GetInstance();
                        logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Single Extended Property::  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
                    }
                }
                eventPropertyobj.singleValueExtendedProperties = sinleExtendedPropertiesList;
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Single Extended Property:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Turns each MAPI attachment into a Graph fileAttachment with its bytes in base64 and
        /// appends it to the caller's list. An attachment that throws, for example because
        /// Convert.ToBase64String gets null BinaryData, is logged and left out while the others
        /// continue. A null MimeTag becomes empty strings for both content-type fields.
        /// </summary>
        private void GetAttachments(List<Attachments> attachments, MapiCalendar mapiCalendarobj)
        {
            try
            {
                // A null Attachments collection makes this check throw; the outer catch logs it
                // and no attachments are added.
                if (mapiCalendarobj.Attachments.Count > 0)
                {
                    foreach (MapiAttachment attachment in mapiCalendarobj.Attachments)
                    {
                        try
                        {
                            Attachments attachmentobj = new Attachments()
                            {
                                contentBytes = Convert.ToBase64String(attachment.BinaryData),
                                name = attachment.DisplayName,
                                odataType = "#microsoft.graph.fileAttachment",
                            };
                            // The same MIME tag is written to both the OData media type and the
                            // contentType field.
                            if(attachment.MimeTag != null)
                            {
                                attachmentobj.odatamediaContentType = attachment.MimeTag;
                                attachmentobj.contentType = attachment.MimeTag;

                            }
                            else
                            {
                                attachmentobj.odatamediaContentType = "";
                                attachmentobj.contentType = "";
                            }
                            attachments.Add(attachmentobj);
                        }
                        catch (Exception ex)
                        {
                            string err = ex.Message;
                            CGraphLogger logger = CGraphLogger.GetInstance();
                            logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Attachments:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                CGraphLogger logger = CGraphLogger.GetInstance();
                logger.WriteMigrationLog(string.Format("Error Occur While Getting Appointment Attachments:  {0} {1}  {2}", err, ex.StackTrace, DateTime.Now));
            }

        }
    }
}
