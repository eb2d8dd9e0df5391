/*
 * Moves archived calendar and task MAPI items into one destination mailbox over Exchange Web
 * Services. The constructor only stores credentials and builds a connection helper, and
 * Intialization, which every public method calls first, gets the two clients from that helper and
 * rebuilds them when it reports expiry. GetDesFolderUriFromSourceHierarcy turns a source folder
 * path into the destination folder URI that the two migrate methods take. Calendar items are
 * imported as ICS through the EWS Managed API client, with Aspose appends as fallbacks, while
 * tasks use only the Aspose client. Errors come back as false or null with text in the ref error
 * string, since each public method catches its own exceptions.
 */
using System;
using System.Dynamic;
using RestSharp;
using Newtonsoft.Json.Linq;
using Aspose.Email.Mapi;
using Aspose.Email.Mime;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;

namespace GraphHandler
{
    /// <summary>
    /// Writes archived calendar and task items into one destination mailbox, using both an Aspose
    /// EWS client and an EWS Managed API client.
    /// </summary>
    public class PstO365
    {    
        /// <summary>
        /// Credentials for the destination tenant; after the constructor they are only used through
        /// m_desConnection.
        /// </summary>
        Credentials m_DesCredentials;
        /// <summary>
        /// The connection helper that hands out both clients and reports whether each has expired.
        /// </summary>
        CreateConnectionEWS m_desConnection = null;
        /// <summary>
        /// Aspose EWS client, used for mailbox info, folder lookup and creation, task creation,
        /// appends and moves.
        /// </summary>
        IEWSClient desIEWSClient = null;
        /// <summary>
        /// EWS Managed API client, used only for the ICS import of calendar items.
        /// </summary>
        Microsoft.Exchange.WebServices.Data.ExchangeService desEwsClient = null;
        /// <summary>
        /// Mailbox that all clients are opened for and whose default folders are used.
        /// </summary>
        string m_strDestinationMailbox;
        public PstO365(string strClientId,string strClientSecret,string strTenantId, string strDestinationMailbox)
        {           
            m_DesCredentials = null;
            m_DesCredentials = new Credentials()
            {
                ClientId = strClientId,
                ClientSecret = strClientSecret,
                TenantId = strTenantId
            };
            m_strDestinationMailbox = strDestinationMailbox;
            // Both clients start null; only Intialization assigns them, from this connection.
            m_desConnection = new CreateConnectionEWS(m_DesCredentials);
            desIEWSClient = null;
            desEwsClient = null;
        }

        /// <summary>
        /// Both clients are rebuilt whenever either connection reports it has expired. It fails if
        /// either client comes back null.
        /// </summary>
        bool Intialization(ref string strError)
        {
            try
            {
                // When neither check reports expiry, the current clients are reused and true is
                // returned without checking them for null.
                if (m_desConnection.CheckEWSExpired() || m_desConnection.CheckIEWSExpired())
                {
                    String strDesIewsClientErr = "";
                    String strDesEWSErrorMessage = "";                    
                    // Both clients are requested before either is checked, and each has its own
                    // error string, so each failure message reaches strError separately.
                    desIEWSClient = m_desConnection.GetAsposeEWSClient(m_strDestinationMailbox,ref strDesIewsClientErr);
                    desEwsClient = m_desConnection.GetEWSClient(m_strDestinationMailbox,ref strDesEWSErrorMessage);
                    // When both clients are null, only the Aspose client's error is reported,
                    // because this check comes first.
                    if (desIEWSClient == null)
                    {
                        strError = "Error in getting EWS aspose client. Error message: " + strDesIewsClientErr;
                        return false;
                    }
                    if (desEwsClient == null)
                    {
                        strError = "Error in getting EWS client. Error message: " + strDesEWSErrorMessage;
                        return false;
                    }
                }
                return true;
            }
            catch (Exception exp)
            {
                // ToString gives the type, the message, the inner exceptions and the stack trace,
                // not just the message.
                strError = "Error in getting clients. Error message: " + exp.ToString();
            }
            return false;
        }

        /// <summary>
        /// Returns false with Intialization's message when the clients can't be obtained, or with
        /// the save routine's last message when all attempts fail.
        /// </summary>
        public bool MigratePstCalendarsUsingEWS(Aspose.Email.Mapi.MapiMessage mapiMessage, string strdestinationFolderUri, ref string strError)
        {
            try
            {
                if (Intialization(ref strError))
                {
                    // The EWS Managed API client is passed in, but the fallbacks inside also use
                    // the Aspose client field, so both must be valid.
                    if (SaveCalendarToDestination(desEwsClient, strdestinationFolderUri, mapiMessage, ref strError))
                    {
                        return true;
                    }
                    return false;                    
                }
            }
            catch(Exception exp)
            {
                strError = "Error in migrating mapiCalendar. Error message: " + exp.ToString();
            }
            return false;
        }

        /// <summary>
        /// Maps the source folder path onto the destination Calendar or Tasks root, creating any
        /// missing subfolders. It returns the last folder's URI, or null on error, and appends the
        /// path to strDestinationFolderName.
        /// </summary>
        public string GetDesFolderUriFromSourceHierarcy(List<string> folderHierarcy, bool bCalendar, ref string strDestinationFolderName, ref string strError)
        {
            try
            {
                if (Intialization(ref strError))
                { 
                    string strMailboxFolderUri = "";
                    if (bCalendar)
                    {
                        // Calendar or Tasks root of the destination mailbox; the walk starts here.
                        strMailboxFolderUri = desIEWSClient.GetMailboxInfo(m_strDestinationMailbox).CalendarUri;
                        
                    }
                    else
                    {
                        strMailboxFolderUri = desIEWSClient.GetMailboxInfo(m_strDestinationMailbox).TasksUri;                   
                    }                    
                    
                    string strDestinationFolderUri = strMailboxFolderUri;
                    // Goes from 0 to 1 on the first element and never resets, so the
                    // default-folder check below applies to the first element only.
                    int iCount = 0;                       
                    foreach (string strFolderName in folderHierarcy)
                    {
                        try
                        {
                            String strDesFolderName = string.Empty;
                            // Only the first path element may name the default folder. If it does,
                            // that folder is reused instead of creating a "Calendar" or "Tasks"
                            // subfolder.
                            if (iCount == 0)
                            {                                
                                if (bCalendar)
                                {
                                    if (strFolderName.ToLower().Equals("calendar", StringComparison.OrdinalIgnoreCase))
                                    {
                                        strDestinationFolderUri = desIEWSClient.MailboxInfo.CalendarUri;
                                        strDesFolderName = desIEWSClient.GetFolderInfo(strDestinationFolderUri).DisplayName;
                                    }                                    
                                }
                                else
                                {
                                    if (strFolderName.ToLower().Equals("tasks", StringComparison.OrdinalIgnoreCase))
                                    {
                                        strDestinationFolderUri = desIEWSClient.MailboxInfo.TasksUri;
                                        strDesFolderName = desIEWSClient.GetFolderInfo(strDestinationFolderUri).DisplayName;
                                    }
                                }
                                // Example: ["Calendar","Work"] with bCalendar and an empty name
                                // gives a name of "Calendar\Work" (assuming the default folder's
                                // display name is "Calendar") and the URI of Work under the
                                // calendar root. ["Archive"] instead falls through and finds or
                                // creates Archive under that root.
                                if (!String.IsNullOrEmpty(strDesFolderName))
                                {
                                    // No separator is added here, so a caller passing a non-empty
                                    // name gets the default folder's name joined straight onto it.
                                    strDestinationFolderName += strDesFolderName;
                                    iCount++;
                                    continue;
                                }
                                else
                                {
                                    iCount++;
                                }                                
                            }

                            // Filled by FolderExists through its out parameter when a folder with
                            // this name is found under the current URI.
                            ExchangeFolderInfo existingFolder = null;
                            // When folder creation returns null, the URI stays on the parent, so
                            // later folders and items end up one level higher.
                            if (!desIEWSClient.FolderExists(strDestinationFolderUri, strFolderName, out existingFolder))
                            {
                                ExchangeFolderInfo createdFolder = null;
                                if (bCalendar)
                                {
                                    createdFolder = desIEWSClient.CreateFolder(strDestinationFolderUri, strFolderName, ExchangeFolderType.Calendar);
                                }
                                else
                                {
                                    createdFolder = desIEWSClient.CreateFolder(strDestinationFolderUri, strFolderName, ExchangeFolderType.Task);
                                }
                                if (createdFolder != null)
                                {
                                    strDestinationFolderUri = createdFolder.Uri;
                                    if(!String.IsNullOrEmpty(strDestinationFolderName))
                                    {
                                        // Each found or created level adds a backslash-separated
                                        // segment to the display path.
                                        strDestinationFolderName = strDestinationFolderName +"\\"+ strFolderName;
                                    }
                                    else
                                    {
                                        strDestinationFolderName += strFolderName;
                                    }
                                }
                            }
                            else
                            {
                                
                                if (existingFolder != null)
                                {
                                    strDestinationFolderUri = existingFolder.Uri;
                                    if(!String.IsNullOrEmpty(strDestinationFolderName))
                                    {
                                        strDestinationFolderName = strDestinationFolderName + "\\" + strFolderName;
                                    }
                                    else
                                    {
                                        strDestinationFolderName += strFolderName;
                                    }                                   
                                }
                                else
                                {
                                    // A folder reported as existing but without info stops the
                                    // whole walk, and the caller gets null.
                                    strError = "Existing folder found null.";
                                    return null;
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            // A failure on one element ends the walk at once, and folders already
                            // created for earlier elements stay in the mailbox.
                            strError = "Error in creating destination folder.Error message: " + exp.ToString();
                            return null;
                        }
                    }
                    // With an empty hierarchy the root Calendar or Tasks URI is returned
                    // unchanged.
                    return strDestinationFolderUri;
                }
            }
            catch(Exception exp)
            {
                strError = "Catch error in creating destination folder.Error message: " + exp.ToString();
            }            
            // Also reached when Intialization fails, and then strError holds its message.
            return null;
        }

        /// <summary>
        /// Up to three rounds. Each round tries an ICS import through EWS, then appends the item as
        /// a TNEF message to the folder, then appends it to the default folder and moves it. There
        /// is a 5 s pause between attempts.
        /// </summary>
        bool SaveCalendarToDestination(Microsoft.Exchange.WebServices.Data.ExchangeService desEwsClient, string strDesCalendarFolUri, MapiMessage message, ref string strError)
        {
            try
            {
                for (int iRetry = 0; iRetry < 3; iRetry++)
                {
                    try
                    {
                        // The cast throws for a message that isn't a calendar item, and that sends
                        // control straight to the append fallbacks.
                        Aspose.Email.Mapi.MapiCalendar mapiCalendar = (Aspose.Email.Mapi.MapiCalendar)message.ToMapiMessageItem();
                        MemoryStream calendarStream = new MemoryStream();
                        mapiCalendar.Save(calendarStream, Aspose.Email.Calendar.AppointmentSaveFormat.Ics);
                        // METHOD:REQUEST is removed from the ICS so the import is not handled as a
                        // meeting request; a null result skips this round without any fallback.
                        byte[] bytes = RemoveSomeCharaters("METHOD:REQUEST", calendarStream.ToArray(),ref strError);
                        if (bytes != null)
                        {
                            var appointment = new Microsoft.Exchange.WebServices.Data.Appointment(desEwsClient);
                            // The charset matches the UTF-8 re-encoding done in
                            // RemoveSomeCharaters.
                            appointment.MimeContent = new Microsoft.Exchange.WebServices.Data.MimeContent("UTF-8", bytes);                           

                            // The folder URI is read as "<length>:<id>…". The prefix before the
                            // first colon gives how many characters of the folder id to take after
                            // it.
                            string strFolderLen = strDesCalendarFolUri.Substring(0, strDesCalendarFolUri.IndexOf(':'));
                            // Example: for a URI starting "5:AbCdE", strFolderLen is "5" and
                            // strcalUri is the five characters "AbCdE". A missing colon or a
                            // non-numeric prefix throws, which leads to the fallbacks.
                            string strcalUri = strDesCalendarFolUri.Substring((strDesCalendarFolUri.IndexOf(':') + 1), Convert.ToInt32(strFolderLen));
                            // SendToNone saves the imported appointment without sending
                            // invitations to its attendees.
                            appointment.Save(new Microsoft.Exchange.WebServices.Data.FolderId(strcalUri), Microsoft.Exchange.WebServices.Data.SendInvitationsMode.SendToNone);
                            return true;
                        }
                    }
                    catch(Exception exp)
                    {
                        // This message is overwritten if a later step fails, so only the last
                        // failure's text survives.
                        strError = exp.Message;
                        Thread.Sleep(5000);
                        try
                        {
                            Aspose.Email.MailMessage mailMessage = message.ToMailMessage(new Aspose.Email.Mapi.MailConversionOptions() { ConvertAsTnef = true });
                            // Second attempt: the item is converted to a TNEF mail message and
                            // appended straight to the target folder.
                            desIEWSClient.AppendMessage(strDesCalendarFolUri, mailMessage);
                            return true;
                        }
                        catch (Exception exp2)
                        {
                            strError = exp2.Message;
                            Thread.Sleep(5000);

                            try
                            {
                                Aspose.Email.MailMessage mailMessage = message.ToMailMessage(new Aspose.Email.Mapi.MailConversionOptions() { ConvertAsTnef = true });
                                // Third attempt: appending without a folder puts the item in the
                                // client's default folder, and the returned URI is used to move it
                                // to the target.
                                string strUri = desIEWSClient.AppendMessage(mailMessage);
                                desIEWSClient.MoveItem(strUri, strDesCalendarFolUri);
                                return true;
                            }
                            catch (Exception exp3)
                            {
                                // After the third failure the loop goes on to the next round with
                                // no pause, so three failed rounds sleep six times, 30 s in all.
                                strError = " Inside catch error in creating calendar item in destination. Error message: " + exp3.ToString();
                            }
                        }
                    }
                }
            }
            catch(Exception exp)
            {
                strError = "Catch error in creating calendar item in destination. Error message: " + exp.ToString();
            }
            // Reached after three failed rounds, and strError then holds the last round's message.
            return false;
        }


        /// <summary>
        /// Decodes the bytes as UTF-8, removes every occurrence of the token, and re-encodes.
        /// Occurrences anywhere in the text are removed, not just the header line.
        /// </summary>
        byte[] RemoveSomeCharaters(string strCharToRemove, byte[] calBytes,ref string strError)
        {
            try
            {                
                string strCalBody = Encoding.UTF8.GetString(calBytes);
                // Compares against 1 rather than -1, so the replace runs on almost every input;
                // Replace simply leaves the text unchanged when the token is absent.
                if (strCalBody.IndexOf(strCharToRemove) != 1)
                {
                    strCalBody = strCalBody.Replace(strCharToRemove, "");
                    return Encoding.UTF8.GetBytes(strCalBody);
                }
                return calBytes;                
            }
            catch(Exception exp)
            {
                strError = "Catch error in removing string form calendar bytes. Error message: " + exp.ToString();
            }
            // Null means decoding or encoding failed, and the calendar save then skips this round.
            return null;
        }


        /// <summary>
        /// Same steps as the calendar migration: fails with Intialization's message when the
        /// clients can't be obtained, otherwise returns the task save's result.
        /// </summary>
        public bool MigratePstTasksUsingEWS(Aspose.Email.Mapi.MapiMessage message, string strdestinationFolderUri, ref string strError)
        {
            try
            {
                if (Intialization(ref strError))
                {                    
                    // The task path uses only the Aspose client, but Intialization still needs the
                    // EWS Managed API client to be non-null.
                    if (PstTaskTo365(strdestinationFolderUri, message, ref strError))
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception exp)
            {
                strError = "Error in migrating mapiTask. Error message: " + exp.ToString();
            }
            return false;
        }
        
        /// <summary>
        /// Same three-step fallback as for calendars, but starting with Aspose CreateItem on a
        /// MapiTask. Only the last step's error is kept in strError.
        /// </summary>
        bool PstTaskTo365(string strDesTaskFolUri, MapiMessage message, ref string strError)
        {
            try
            {
                for (int iRetry = 0; iRetry < 3; iRetry++)
                {
                    try
                    {
                        // The cast throws when the message is not a task, and that sends control
                        // straight to the append fallbacks.
                        MapiTask mapiTask = (MapiTask)message.ToMapiMessageItem();
                        // First attempt: Aspose creates the task item directly in the target
                        // folder.
                        desIEWSClient.CreateItem(strDesTaskFolUri, mapiTask);
                        return true;
                    }
                    catch (Exception)
                    {
                        // The first two failures are discarded without being recorded, and each is
                        // followed by a 5 s pause.
                        Thread.Sleep(5000);
                        try
                        {
                            Aspose.Email.MailMessage mailMessage = message.ToMailMessage(new Aspose.Email.Mapi.MailConversionOptions() { ConvertAsTnef = true });
                            desIEWSClient.AppendMessage(strDesTaskFolUri, mailMessage);
                            return true;
                        }
                        catch (Exception)
                        {
                            Thread.Sleep(5000);

                            try
                            {
                                Aspose.Email.MailMessage mailMessage = message.ToMailMessage(new Aspose.Email.Mapi.MailConversionOptions() { ConvertAsTnef = true });
                                string strUri = desIEWSClient.AppendMessage(mailMessage);
                                // Only this step records a message, and a failure here starts the
                                // next of the three rounds at once.
                                desIEWSClient.MoveItem(strUri, strDesTaskFolUri);
                                return true;
                            }
                            catch (Exception exp3)
                            {
                                strError = " Inside catch error in creating task item in destination. Error message: " + exp3.ToString();
                            }
                        }
                    }
                }
            }
            catch(Exception exp)
            {
                strError = "Catch error in creating task item in destination. Error message: " + exp.ToString();
            }
            // False after three failed rounds, with strError holding the last third-step message,
            // or unchanged if no round reached that step.
            return false;
        }

    }
}
