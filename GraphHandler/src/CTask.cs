/*
 * Copies an Aspose MAPI task into a Microsoft Graph To Do list that belongs to a user. The caller
 * first calls GetListFolderId. It finds the list whose display name matches the given folder
 * names, or creates one, and returns its id. The caller then calls CreateTask with that id.
 * CreateTask has GetRequestBody build the task JSON from the field helpers, posts it with retries,
 * and then has AttachFiles post each attachment to the new task. The class holds no fields, so
 * calls share no state. Each method builds its own RestClient, reports failures through ref
 * strings and the migration log, and catches its own exceptions instead of throwing them.
 */
using Aspose.Email.Mapi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphHandler
{
    /// <summary>
    /// Has no fields or constructor logic, so one instance can serve any number of users and lists.
    /// Every Graph call gets its user id, token and list id as arguments.
    /// </summary>
    public class CTask
    {
        /// <summary>
        /// Returns the id of the To Do list named after folderNameList, or an empty string when it
        /// can neither find nor create one. strDestinationFolderName is written only when an id was
        /// found, so on failure it keeps the caller's value.
        /// </summary>
        public String GetListFolderId(List<string> folderNameList, string AcessToken, string UserEmail, ref string strDestinationFolderName, ref string strErrorMessage)
        {
            string toDoFolderId = string.Empty;
            try
            {
                Boolean bCreated = false;
                string FolderName = string.Empty;
                // Joins the names as "first (second) (third)". For example, ["Tasks", "Work",
                // "2020"] gives "Tasks (Work) (2020)". An empty list leaves FolderName empty.
                for (int j = 0; j < folderNameList.Count; j++)
                {
                    if (j == 0)
                    {
                        FolderName = folderNameList[j];
                    }
                    else
                    {
                        FolderName = FolderName + " (" + folderNameList[j] + ")";
                    }
                }
                List<TodoListProperty> TaskList = new List<TodoListProperty>();
                // The error text from the listing is not checked here. A failed or partial listing
                // simply leaves fewer candidates, so the code may go on to create a list.
                GetTodoList(AcessToken, ref strErrorMessage, UserEmail, TaskList);
                // Display names are compared lower-cased and trimmed at both ends, so "  tasks
                // (work)" matches "Tasks (Work)". When several lists match, the first one returned
                // by the paging order wins.
                TodoListProperty toDoObj = TaskList.Where(x => x.displayName.ToLower().Trim() == FolderName.ToLower().Trim()).FirstOrDefault();
                if (toDoObj != null)
                {
                    toDoFolderId = toDoObj.id;
                }
                else
                {
                    CreateToDoList(AcessToken, UserEmail, FolderName, ref bCreated, ref strErrorMessage, ref toDoFolderId);
                }
                if (!string.IsNullOrEmpty(toDoFolderId))
                {
                    strDestinationFolderName = FolderName;
                }


            }
            catch (Exception ex)
            {
                // An exception here ends the lookup. The method then returns whatever id was set
                // before the throw, which is empty unless the lookup or creation had already
                // finished.
                string strError = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Task List folder Id: {0}: {1}", strError, DateTime.Now));
            }
            return toDoFolderId;

        }
        /// <summary>
        /// Appends every To Do list of the user to listProperty, page by page, and follows each
        /// next link until none is left. Lists are only added and never cleared, so the caller
        /// should pass an empty list to avoid duplicates.
        /// </summary>
        public void GetTodoList(string AcessToken, ref string strError, string UserId, List<TodoListProperty> listProperty)
        {
            try
            {
                // The first request goes to the delta() function of the lists collection. Later
                // pages use the next link returned by Graph.
                string url = "https://graph.microsoft.com/v1.0/Users/" + UserId + "/todo/lists/delta()";
                string nextURL = string.Empty;
                do
                {
                    // A new client is built for each page because the next link is a full URL that
                    // replaces the base address.
                    RestClient _client = new RestClient(url);
                    RestRequest _request = new RestRequest(Method.GET);
                    _request.AddHeader("Authorization", "Bearer " + AcessToken);
                    _request.AddParameter("Content-Type", "application/json");
                    IRestResponse _response = _client.Execute(_request);
                    if (_response.IsSuccessful)
                    {
                        TodoList todoListObj = JsonConvert.DeserializeObject<TodoList>(_response.Content);
                        // A response with a next link keeps the loop going. A response without one
                        // sets nextURL empty, which ends the do-while after this page's items are
                        // added.
                        if (todoListObj.odatanextLink != null)
                        {
                            nextURL = todoListObj.odatanextLink;
                            url = nextURL;
                        }
                        else
                        {
                            nextURL = string.Empty;
                        }
                        // Items from every successful page stay in listProperty even if a later
                        // page fails.
                        foreach (TodoListProperty todoListPropertyObj in todoListObj.value)
                        {
                            listProperty.Add(todoListPropertyObj);
                        }

                    }
                    else
                    {
                        // A failed response stores its raw body as the error and stops paging.
                        // Pages already read stay in the list.
                        strError = _response.Content;
                        nextURL = string.Empty;
                    }

                } while (!string.IsNullOrEmpty(nextURL));
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown. strError is left unchanged, so the
                // caller sees only what listProperty holds.
                string strErro = e.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Task List folder: {0}: {1}", strErro, DateTime.Now));
            }
        }
        /// <summary>
        /// Posts a new To Do list whose only field is DisplayName. On success it sets ListId and
        /// bCreated. On an error response it sets bCreated to false and fills strError. After an
        /// exception, all ref outputs keep the values they had before the call.
        /// </summary>
        public void CreateToDoList(string AcessToken, string UserId, string DisplayName, ref Boolean bCreated, ref string strError, ref string ListId)
        {
            CGraphLogger Logger = CGraphLogger.GetInstance();
            try
            {
                string url = "https://graph.microsoft.com/v1.0/Users/" + UserId + "/todo/lists";
                // An anonymous object keeps the body to one field, for example
                // {"displayName":"Tasks (Work)"}.
                string requestBody = JsonConvert.SerializeObject(new { displayName = DisplayName });
                RestClient _client = new RestClient(url);
                RestRequest _request = new RestRequest(Method.POST);
                _request.AddHeader("Authorization", "Bearer " + AcessToken);
                _request.AddParameter("Content-Type", "application/json");
                _request.AddParameter("application/json", requestBody, ParameterType.RequestBody);
                IRestResponse _response = _client.Execute(_request);
                if (_response.IsSuccessful)
                {
                    // Only the id is taken from the created list. Its other returned fields are
                    // dropped.
                    TodoListProperty toDoPropertyObj = JsonConvert.DeserializeObject<TodoListProperty>(_response.Content);
                    ListId = toDoPropertyObj.id;
                    bCreated = true;
                }
                else
                {
                    bCreated = false;
                    // The error body is read as Graph's JSON error object. A body that is not
                    // JSON, or that has no error.code or error.message, throws here, and the catch
                    // below logs it with strError unchanged.
                    var o = JObject.Parse(_response.Content);
                    var errorCode = o["error"]["code"].ToString();
                    var errorMessage = o["error"]["message"].ToString();
                    var statusCode = _response.StatusCode.ToString();
                    var statusDescription = _response.StatusDescription.ToString();
                    // Puts the Graph error code and message together with the HTTP status name and
                    // description into one text. The same text is written to the migration log.
                    strError = "ErrorCode: " + errorCode + "\r\nErrorMessage: " + errorMessage + "StatusCode:" + statusCode + "\r\nStatusDescription:" + statusDescription;

                    Logger.WriteMigrationLog(string.Format("Error Occur WHile Creating Task List folder {0} :{1}", strError, DateTime.Now));
                }

            }
            catch (Exception e)
            {
                string strErro = e.Message;
                Logger.WriteMigrationLog(string.Format("Error Occur While Creating Task List folder: {0}: {1}", strErro, DateTime.Now));
            }
        }
        /// <summary>
        /// Returns true once Graph has accepted the task itself, whatever happens to its
        /// attachments. Error ends up empty, or holds the last failure text or the appended
        /// attachment errors. UploadingTime is only passed on as the per-attachment timeout in
        /// minutes.
        /// </summary>
        public bool CreateTask(string userEmail, string accessToken, string taskListId, MapiTask TaskMessage, int UploadingTime, ref string Error)
        {
            bool bResult = false;
            CGraphLogger Logger = CGraphLogger.GetInstance();
            try
            {
                string RequestBody = "";
                int iCountRetrying = 0;
                Boolean bRetry = false;
                List<TodoAttachments> attachments = new List<TodoAttachments>();
                // GetRequestBody fills RequestBody and also collects the task's attachments. The
                // attachments are held back here and posted only after the task exists, because
                // their URL needs the new task id.
                GetRequestBody(TaskMessage, ref RequestBody, attachments);
                // An empty body means the body could not be built. The method then returns false
                // without any request and without touching Error.
                if (!string.IsNullOrEmpty(RequestBody))
                {
                    do
                    {
                        // Each attempt builds a new client and request but sends the same
                        // RequestBody text.
                        var client = new RestSharp.RestClient("https://graph.microsoft.com/v1.0/Users/" + userEmail + "/todo/lists/" + taskListId + "/tasks");
                        var request = new RestSharp.RestRequest(RestSharp.Method.POST);
                        request.AddHeader("Authorization", String.Format("Bearer {0}", accessToken));
                        request.AddParameter("Content-Type", "application/json");
                        request.AddParameter("application/json", RequestBody, RestSharp.ParameterType.RequestBody);                        
                        var response = client.Execute(request);
                        if (response.IsSuccessful)
                        {
                            bResult = true;
                            // Clearing Error on success drops the failure text of earlier
                            // attempts. Only attachment errors appended after this point can then
                            // make the log call below fire.
                            Error = string.Empty;
                            bRetry = false;
                            string taskId = "";
                            var jo = JObject.Parse(response.Content);
                            // The new task's id is read from the response JSON and used to build
                            // the attachment URL.
                            taskId = jo["id"].ToString();

                            if (attachments.Count > 0)
                            {
                                // Attachment failures are appended to Error, but bResult stays true.
                                // The task counts as created even if some files did not upload,
                                // and the appended text is still logged below.
                                AttachFiles(attachments, userEmail, taskListId, taskId, accessToken, UploadingTime, ref Error);
                            }
                        }
                        else
                        {
                            bResult = false;
                            // The error response is expected to be Graph's JSON error object.
                            // Anything else throws, which leaves the retry loop through the catch
                            // below with bResult false.
                            var o = JObject.Parse(response.Content);
                            var statusCode = response.StatusCode.ToString();
                            var statusDescription = response.StatusDescription.ToString();
                            var errorCode = o["error"]["code"].ToString();
                            var errorMessage = o["error"]["message"].ToString();
                            Error = "ErrorCode: " + errorCode + "\r\nErrorMessage: " + errorMessage + "\r\nStatusCode: " + statusCode + "\r\nStatusDescription: " + statusDescription;
                            bRetry = true;
                            // Trace: attempt 0 fails and iCountRetrying becomes 1, attempt 1 fails
                            // and it becomes 2, attempt 2 fails and bRetry turns false. Only the
                            // last attempt's error text is kept in Error.
                            if (iCountRetrying >= 2)
                            {
                                bRetry = false;
                            }
                            Logger.WriteMigrationLog( $"Error Occur While Creating Task Retrying: {iCountRetrying}: {DateTime.Now}");
                            // After a failed post the thread waits 10 seconds before the loop
                            // condition is checked. The post is made at most three times.
                            System.Threading.Thread.Sleep(10000);
                            iCountRetrying++;
                        }
                    } while (bRetry);
                }
                else
                {
                    return false;
                }


                // A non-empty Error here means either that the final attempt failed or that some
                // attachments were rejected.
                if ( !string.IsNullOrEmpty(Error))
                {
                    Logger.WriteMigrationLog(string.Format("Error Occur While Creating Task : {0}: {1}", Error, DateTime.Now));
                }
            }
            catch (Exception ex)
            {
                // An exception is logged but not copied into Error. The return value is whatever
                // bResult held when it was thrown.
                string strError = ex.Message;
                Logger.WriteMigrationLog(string.Format("Error Occur While Creating Task : {0}: {1}", strError, DateTime.Now));
            }
            return bResult;
        }
        /// <summary>
        /// Posts each collected attachment, one request at a time, to the attachments collection of
        /// the created task. A rejected attachment adds its Graph error to error. An attachment
        /// that throws is only logged. In both cases the loop goes on to the next attachment.
        /// </summary>
        private void AttachFiles(List<TodoAttachments> attachments, string userEmail, string taskListId, string taskId, string accessToken, int uploadingTime, ref string error)
        {
            try
            {
                CGraphLogger Logger = CGraphLogger.GetInstance();
                foreach (TodoAttachments attachObj in attachments)
                {
                    try
                    {
                        string finalerrorMessage = string.Empty;
                        // The attachment object is sent as it is, with its base64 content, name
                        // and content type, as built by GetAttachments.
                        string strRequestbody = JsonConvert.SerializeObject(attachObj);
                        var client = new RestSharp.RestClient("https://graph.microsoft.com/v1.0/Users/" + userEmail + "/todo/lists/" + taskListId + "/tasks/" + taskId + "/attachments");
                        var request = new RestSharp.RestRequest(RestSharp.Method.POST);
                        request.AddHeader("Authorization", String.Format("Bearer {0}", accessToken));
                        request.AddParameter("Content-Type", "application/json");
                        // Converts minutes to milliseconds. For example, 5 gives 5 × 60 × 1000 =
                        // 300000. The int product fits only up to 35791 minutes.
                        request.Timeout = uploadingTime * 60 * 1000;
                        request.AddParameter("application/json", strRequestbody, RestSharp.ParameterType.RequestBody);
                        var Response = client.Execute(request);
                        if (!Response.IsSuccessful)
                        {
                            var o = JObject.Parse(Response.Content);
                            var errorCode = o["error"]["code"].ToString();
                            var errorMessage = o["error"]["message"].ToString();
                            // finalerrorMessage is new for each attachment, so each rejected file
                            // adds one "\r\nError_Code: …\r\nError_Message: …" block to error, in
                            // attachment order.
                            finalerrorMessage += "Error_Code: " + errorCode + "\r\nError_Message: " + errorMessage;
                            error = error + "\r\n" + finalerrorMessage;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions, including an error body that is not JSON, reach only the log
                        // and never error. CreateTask therefore cannot see them.
                        string strError = ex.Message;
                        Logger.WriteMigrationLog( $"Error Occur While Attaching file With Task: {strError}: {DateTime.Now}");
                    }

                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds the JSON text of a To Do task from the MAPI task and fills attachments as a side
        /// effect. strRequestbody is assigned only once the task object has been serialized, so an
        /// exception before that leaves the caller's value, the empty string from CreateTask.
        /// </summary>
        private void GetRequestBody(MapiTask Mapitaskobj, ref string strRequestbody, List<TodoAttachments> attachments)
        {
            CGraphLogger Logger = CGraphLogger.GetInstance();
            try
            {
                CTaskProperty taskObj = new CTaskProperty();
                taskObj.title = Mapitaskobj.Subject;
                // isReminderOn copies the MAPI flag even when no reminder time is sent, for
                // example when the flag is set but the time is the minimum date.
                taskObj.isReminderOn = Mapitaskobj.ReminderSet;
                taskObj.recurrence = null;
                // The order matters for the pruning below. GetAllTime always creates the four date
                // holders and GetExternalProperty always creates checklistItems, so the checks
                // there can read .dateTime and .Count.
                GetAllTime(Mapitaskobj, taskObj);
                GetStatus(Mapitaskobj, taskObj);
                GetCategory(Mapitaskobj, taskObj);
                GetImportance(Mapitaskobj, taskObj);
                // Attachments go into the caller's list and not into taskObj, so they are never
                // part of the task body.
                GetAttachments(Mapitaskobj, attachments);
                GetContentBody(Mapitaskobj, taskObj);
                GetExternalProperty(Mapitaskobj, taskObj);
                // The first serialization includes every field. Empty date holders and an empty
                // checklist are then removed from the parsed copy o.
                strRequestbody = JsonConvert.SerializeObject(taskObj);
                var o = JObject.Parse(strRequestbody);
                // Drops each empty date and an empty checklist key from the JSON. For example, a
                // task with only a due date loses checklistItems, reminderDateTime, startDateTime
                // and completedDateTime but keeps dueDateTime. When nothing is empty, the first
                // serialization is kept.
                if (taskObj.checklistItems.Count <= 0 || taskObj.reminderDateTime.dateTime == null || taskObj.dueDateTime.dateTime == null || taskObj.startDateTime.dateTime == null || taskObj.completedDateTime.dateTime == null)
                {
                    if (taskObj.checklistItems.Count <= 0)
                    {
                        o.Remove("checklistItems");
                    }
                    if (taskObj.reminderDateTime.dateTime == null)
                    {
                        o.Remove("reminderDateTime");
                    }
                    if (taskObj.dueDateTime.dateTime == null)
                    {
                        o.Remove("dueDateTime");
                    }
                    if (taskObj.startDateTime.dateTime == null)
                    {
                        o.Remove("startDateTime");
                    }
                    if (taskObj.completedDateTime.dateTime == null)
                    {
                        o.Remove("completedDateTime");
                    }
                    // The body is serialized again only when at least one key could have been
                    // removed.
                    strRequestbody = JsonConvert.SerializeObject(o);
                }
            }
            catch (Exception ex)
            {
                // If the exception comes after the first serialization, strRequestbody keeps the
                // unpruned JSON and CreateTask still posts it.
                string Error = ex.Message;
                Logger.WriteMigrationLog(string.Format("Error Occur While Creating Task RequestBody: {0}: {1}", Error, DateTime.Now));
            }
        }
        /// <summary>
        /// Fills the start, due, completed and reminder dates as UTC text with a "UTC" zone, plus
        /// the created and last-modified stamps. Each of the four date fields first gets an empty
        /// holder, so a date that is unset, or a throw partway through, still leaves a non-null
        /// holder for GetRequestBody to test.
        /// </summary>
        private void GetAllTime(MapiTask mapitaskobj, CTaskProperty taskPropertyobj)
        {
            try
            {

                taskPropertyobj.startDateTime = new DTime();
                DateTime dt = mapitaskobj.StartDate;
                // A MAPI date equal to DateTime.MinValue formats as exactly this text and counts
                // as unset. Such a date keeps the empty holder from the line above.
                if (dt.ToString("yyyy-MM-ddTHH:mm:ssZ") != "0001-01-01T00:00:00Z")
                {
                    DTime startTime = new DTime();
                    // The value is converted to UTC (a Local or Unspecified Kind counts as local
                    // time) before the literal "Z" is written, for example 2021-03-04T09:30:00Z.
                    startTime.dateTime = dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    // The zone sent is therefore always "UTC".
                    startTime.timeZone = "UTC";
                    taskPropertyobj.startDateTime = startTime;
                }

                taskPropertyobj.dueDateTime = new DTime();
                dt = mapitaskobj.DueDate;
                if (dt.ToString("yyyy-MM-ddTHH:mm:ssZ") != "0001-01-01T00:00:00Z")
                {
                    DTime dueTime = new DTime();
                    dueTime.dateTime = dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    dueTime.timeZone = "UTC";
                    taskPropertyobj.dueDateTime = dueTime;
                }

                taskPropertyobj.completedDateTime = new DTime();
                dt = mapitaskobj.DateCompleted;
                if (dt.ToString("yyyy-MM-ddTHH:mm:ssZ") != "0001-01-01T00:00:00Z")
                {
                    DTime completedTime = new DTime();
                    completedTime.dateTime = dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    completedTime.timeZone = "UTC";
                    taskPropertyobj.completedDateTime = completedTime;
                }

                taskPropertyobj.reminderDateTime = new DTime();
                dt = mapitaskobj.ReminderTime;
                // A reminder time is written only when the reminder flag is on, so a stored time
                // with the flag off is dropped.
                if (mapitaskobj.ReminderSet == true)
                {
                    if (dt.ToString("yyyy-MM-ddTHH:mm:ssZ") != "0001-01-01T00:00:00Z")
                    {
                        DTime reminderTime = new DTime();
                        reminderTime.dateTime = dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                        reminderTime.timeZone = "UTC";
                        taskPropertyobj.reminderDateTime = reminderTime;
                    }
                }
                // When the MAPI property with this key is present, its value is cast to DateTime
                // and formatted as it stands, with no UTC conversion. A value of another type
                // throws, which ends the method, and the catch below logs it.
                if (mapitaskobj.Properties.ContainsKey(805830720))
                {
                    DateTime dateTime = (DateTime)mapitaskobj.Properties[805830720].GetValue();
                    taskPropertyobj.lastModifiedDateTime = dateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
                }
                if (mapitaskobj.Properties.ContainsKey(805765184))
                {
                    DateTime createdDate = (DateTime)mapitaskobj.Properties[805765184].GetValue();
                    taskPropertyobj.createdDateTime = createdDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
                }

            }
            catch (Exception ex)
            {
                string strError = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Task Time: {0}: {1}", strError, DateTime.Now));
            }
        }
        /// <summary>
        /// Maps the MAPI status name to a To Do status string, with "Waiting" becoming
        /// "waitingOnOthers" and "Complete" becoming "completed". Any unlisted name becomes
        /// "notStarted".
        /// </summary>
        private void GetStatus(MapiTask mapitaskobj, CTaskProperty taskPropertyobj)
        {
            try
            {
                string taskStatus = string.Empty;
                // The match works on the enum's name text, so a renamed or new member falls
                // through to the default.
                string Status = mapitaskobj.Status.ToString();
                if (Status == "NotStarted")
                {
                    taskStatus = "notStarted";
                }
                else if (Status == "InProgress")
                {
                    taskStatus = "inProgress";
                }
                else if (Status == "Complete")
                {
                    taskStatus = "completed";
                }
                else if (Status == "Waiting")
                {
                    taskStatus = "waitingOnOthers";
                }
                else if (Status == "Deferred")
                {
                    taskStatus = "deferred";
                }
                else
                {
                    taskStatus = "notStarted";
                }
                taskPropertyobj.status = taskStatus;
            }
            catch (Exception ex)
            {
                string strError = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Task Status: {0}: {1}", strError, DateTime.Now));
            }
        }
        /// <summary>
        /// Copies the MAPI categories into a new list. categories is set to an empty list first, so
        /// it is never null, even when the MAPI task has none.
        /// </summary>
        private void GetCategory(MapiTask mapitaskobj, CTaskProperty taskPropertyobj)
        {
            try
            {
                List<string> listCategory = new List<string>();
                taskPropertyobj.categories = new List<string>();
                if (mapitaskobj.Categories != null)
                {
                    foreach (string strCategory in mapitaskobj.Categories)
                    {
                        listCategory.Add(strCategory);
                    }
                    taskPropertyobj.categories = listCategory;
                }
            }
            catch (Exception ex)
            {
                string strError = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Task Category: {0}: {1}", strError, DateTime.Now));
            }
        }
        /// <summary>
        /// Reads the integer in the MAPI property with this key: 0 gives "low", 1 gives "normal"
        /// and 2 gives "high". When the property is absent, "normal" is used. Any other number
        /// leaves importance as the empty string.
        /// </summary>
        private void GetImportance(MapiTask mapitaskobj, CTaskProperty taskPropertyobj)
        {
            try
            {
                string taskImportance = string.Empty;
                if (mapitaskobj.Properties.ContainsKey(1507331))
                {
                    // A value that is not a boxed int throws here. importance is then never
                    // assigned, and the catch below logs the error.
                    int importance = (int)mapitaskobj.Properties[1507331].GetValue();
                    if (importance == 0)
                    {
                        taskImportance = "low";
                    }
                    else if (importance == 1)
                    {
                        taskImportance = "normal";
                    }
                    else if (importance == 2)
                    {
                        taskImportance = "high";
                    }
                }
                else
                {
                    taskImportance = "normal";
                }
                taskPropertyobj.importance = taskImportance;
            }
            catch (Exception ex)
            {
                string strError = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Task Importance: {0}: {1}", strError, DateTime.Now));
            }
        }
        /// <summary>
        /// Turns each MAPI attachment into a To Do attachment, with its binary data in base64, its
        /// display name and its MIME tag, and appends it to attachments in the MAPI order.
        /// </summary>
        private void GetAttachments(MapiTask mapitaskobj, List<TodoAttachments> attachments)
        {
            try
            {
                if (mapitaskobj.Attachments.Count > 0)
                {
                    foreach (MapiAttachment attachment in mapitaskobj.Attachments)
                    {
                        try
                        {
                            TodoAttachments attachmentObj = new TodoAttachments();
                            // Base64 makes the JSON body about four thirds the size of the file.
                            // For example, 3000 bytes become 4000 characters.
                            attachmentObj.contentBytes = Convert.ToBase64String(attachment.BinaryData);
                            attachmentObj.name = attachment.DisplayName;
                            attachmentObj.contentType = attachment.MimeTag;
                            attachments.Add(attachmentObj);

                        }
                        catch (Exception ex)
                        {
                            // One attachment that cannot be read is logged and skipped, and the
                            // rest are still collected.
                            string strError = ex.Message;
                            CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Task Attachments: {0}: {1}", strError, DateTime.Now));
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                string strError = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Task Attachments: {0}: {1}", strError, DateTime.Now));
            }

        }
        private void GetRecurrence(MapiTask mapitaskobj, CTaskProperty taskPropertyobj)
        {
            try
            {
                RecurrenceProperty recurrenceProperty = new RecurrenceProperty();
                if (mapitaskobj.Recurrence != null)
                {
                    if (mapitaskobj.Recurrence != null)
                    {
                        recurrencePattern pattern = new recurrencePattern();
                        pattern.daysOfWeek = new string[] { };
                        pattern.firstDayOfWeek = "sunday";
                        dynamic recurrencePatternDyn = mapitaskobj.Recurrence;
                        pattern.type = mapitaskobj.Recurrence.PatternType.ToString();
                        string frequency = mapitaskobj.Recurrence.Frequency.ToString();
                        if (pattern.type == "Day")
                        {
                            pattern.type = "daily";
                        }
                        else if (pattern.type == "Week")
                        {
                            pattern.type = "weekly";
                            pattern.firstDayOfWeek = mapitaskobj.Recurrence.WeekStartDay.ToString().ToLower();
                            if (recurrencePatternDyn.GetType().GetProperty("DayOfWeek") != null)
                            {
                                pattern.daysOfWeek = recurrencePatternDyn.DayOfWeek.ToString().ToLower().Split(',');
                            }
                        }
                        if (frequency == "Monthly")
                        {
                            if (pattern.type == "Month")
                            {
                                pattern.type = "absoluteMonthly";
                                if (recurrencePatternDyn.GetType().GetProperty("Day") != null)
                                {
                                    pattern.dayOfMonth = (Int32)recurrencePatternDyn.Day;
                                }

                            }
                            else if (pattern.type == "MonthNth")
                            {
                                pattern.type = "relativeMonthly";
                                if (recurrencePatternDyn.GetType().GetProperty("DayOfWeek") != null)
                                {
                                    pattern.daysOfWeek = recurrencePatternDyn.DayOfWeek.ToString().ToLower().Split(',');
                                }

                            }
                        }
                        else if (frequency == "Yearly")
                        {
                            if (pattern.type == "Month")
                            {
                                pattern.type = "absoluteYearly";
                                if (recurrencePatternDyn.GetType().GetProperty("Day") != null)
                                {
                                    pattern.dayOfMonth = (Int32)recurrencePatternDyn.Day;
                                }

                            }
                            else if (pattern.type == "MonthNth")
                            {
                                pattern.type = "relativeYearly";
                                if (recurrencePatternDyn.GetType().GetProperty("DayOfWeek") != null)
                                {
                                    pattern.daysOfWeek = recurrencePatternDyn.DayOfWeek.ToString().ToLower().Split(',');
                                }

                            }
                            pattern.month = mapitaskobj.Recurrence.StartDate.Month;
                        }
                        if (recurrencePatternDyn.GetType().GetProperty("Position") != null)
                        {
                            dynamic position = recurrencePatternDyn.Position.ToString();
                            if (position == "None")
                            {
                                pattern.index = "first";
                            }
                            else if (position == "First")
                            {
                                pattern.index = "first";
                            }
                            else if (position == "Second")
                            {
                                pattern.index = "second";
                            }
                            else if (position == "Third")
                            {
                                pattern.index = "third";
                            }
                            else if (position == "Fourth")
                            {
                                pattern.index = "fourth";
                            }
                            else if (position == "Fifth")
                            {
                                pattern.index = "fifth";
                            }
                            else if (position == "Last")
                            {
                                pattern.index = "last";
                            }
                        }
                        else
                        {
                            pattern.index = "first";
                        }
                        if (recurrencePatternDyn.GetType().GetProperty("Period") != null)
                        {
                            pattern.interval = (Int32)recurrencePatternDyn.Period;
                        }

                        recurrenceRange range = new recurrenceRange();
                        string endOfRecurrence = mapitaskobj.Recurrence.EndType.ToString();
                        if (endOfRecurrence == "NeverEnd")
                        {
                            range.type = "noEnd";
                            range.endDate = new DateTime().ToString("yyyy-MM-dd");
                        }
                        else if (endOfRecurrence == "EndAfterDate")
                        {
                            range.type = "endDate";
                            range.endDate = mapitaskobj.Recurrence.EndDate.ToString("yyyy-MM-dd");
                        }
                        else if (endOfRecurrence == "EndAfterNOccurrences")
                        {
                            range.type = "numbered";
                            range.numberOfOccurrences = (int)mapitaskobj.Recurrence.OccurrenceCount;
                            range.endDate = new DateTime().ToString("yyyy-MM-dd");
                        }
                        range.startDate = mapitaskobj.Recurrence.StartDate.Date.ToString("yyyy-MM-dd");
                        recurrenceProperty.pattern = pattern;
                        recurrenceProperty.range = range;
                        taskPropertyobj.recurrence = recurrenceProperty;
                    }
                    else
                    {
                        recurrenceProperty = null;
                        taskPropertyobj.recurrence = recurrenceProperty;
                    }

                }
            }
            catch (Exception ex)
            {
                string strError = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Task Recurrence: {0}: {1}", strError, DateTime.Now));
            }

        }
        /// <summary>
        /// Looks for the MAPI property that carries To Do subtasks as JSON and turns its entries
        /// into checklist items. The items are stored only if at least one was read. Otherwise
        /// checklistItems stays the empty list that GetRequestBody later removes.
        /// </summary>
        private void GetExternalProperty(MapiTask MapiTaskobj, CTaskProperty taskPropertyobj)
        {
            try
            {
                List<CheckListProperty> propertyList = new List<CheckListProperty>();
                taskPropertyobj.checklistItems = new List<CheckListProperty>();
                if (MapiTaskobj.Properties != null)
                {
                    foreach (KeyValuePair<long, MapiProperty> keyValue in MapiTaskobj.Properties)
                    {
                        try
                        {
                            // Properties are matched by descriptor name. Their numeric key is not
                            // used.
                            if (keyValue.Value.Descriptor.Name == "IOpenTypedFacet.Com_Microsoft_Todo_Subtasks")
                            {
                                string json = keyValue.Value.GetValue()?.ToString();
                                if (json != null)
                                {
                                    // DateParseHandling.None keeps date-like strings as text, so
                                    // CompletedDateTime passes through unchanged instead of being
                                    // parsed and reformatted.
                                    checkProperty checkListProperyObj = JsonConvert.DeserializeObject<checkProperty>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                                    if (checkListProperyObj.value.Count > 0)
                                    {
                                        foreach (CheckListDesrializeProperty desrialObj in checkListProperyObj.value)
                                        {
                                            CheckListProperty checkListPropery = new CheckListProperty();
                                            checkListPropery.displayName = desrialObj.Subject;
                                            checkListPropery.isChecked = desrialObj.IsCompleted;
                                            // CompletedDateTime is read as the text it stands as
                                            // (dates are not parsed above), and is sent only for a
                                            // checked item.
                                            checkListPropery.checkedDateTime = desrialObj.IsCompleted ? desrialObj.CompletedDateTime : null;
                                            propertyList.Add(checkListPropery);
                                        }
                                        // The search stops after the first matching property that
                                        // has at least one entry. A match with an empty value list
                                        // does not stop it, so a later match can still provide
                                        // items.
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A property that throws is logged and the scan goes on. Items already
                            // added from it stay in propertyList, and because the break was
                            // skipped, a later match can add more.
                            string strError = ex.Message;
                            CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Task Extended Property: {0}: {1}", strError, DateTime.Now));
                        }
                    }
                    if (propertyList.Count > 0)
                    {
                        taskPropertyobj.checklistItems = propertyList;
                    }
                }
            }
            catch (Exception ex)
            {
                string strError = ex.Message;
                CGraphLogger.GetInstance().WriteMigrationLog(string.Format("Error Occur While Getting Task Extented Property: {0}: {1}", strError, DateTime.Now));
            }

        }
        /// <summary>
        /// Chooses the task body from the MAPI body type. PlainText sends Body as "text". Html, Rtf
        /// and any other type send BodyHtml as "html".
        /// </summary>
        private void GetContentBody(MapiTask mapitaskobj, CTaskProperty taskPropertyobj)
        {
            CGraphLogger Logger = CGraphLogger.GetInstance();
            try
            {
                ContentBody cntntBody = new ContentBody();
                // The type is matched by its enum name, for example "PlainText", and then replaced
                // with the To Do value.
                cntntBody.contentType = mapitaskobj.BodyType.ToString();
                if (cntntBody.contentType == "PlainText")
                {
                    cntntBody.contentType = "text";
                    cntntBody.content = mapitaskobj.Body;
                }
                else if (cntntBody.contentType == "Html")
                {
                    cntntBody.contentType = "html";
                    cntntBody.content = mapitaskobj.BodyHtml;
                }
                else if (cntntBody.contentType == "Rtf")
                {
                    // Rtf has no To Do counterpart here, so the HTML form of the body is sent
                    // instead.
                    cntntBody.content = mapitaskobj.BodyHtml;
                    cntntBody.contentType = "html";
                }
                else
                {
                    cntntBody.content = mapitaskobj.BodyHtml;
                    cntntBody.contentType = "html";
                }
                taskPropertyobj.body = cntntBody;
            }
            catch (Exception ex)
            {
                string strError = ex.Message;
                Logger.WriteMigrationLog(string.Format("Error Occur While Getting Task Body: {0}: {1}", strError, DateTime.Now));
            }
        }
    }
}
