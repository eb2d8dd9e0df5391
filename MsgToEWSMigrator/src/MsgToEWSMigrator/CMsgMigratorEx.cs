/*
 * Copies a tree of .msg files on disk into an Exchange mailbox through EWS.
 * MigrateFolderWithHierachy walks the directories depth-first and hands each one to MigrateFolder,
 * which calls MigrateFolderSequential. For each directory, GetMailFolderInfo reads FolderInfo.dat
 * to find the target mailbox and folder, and GetFolderURI resolves or creates that folder. Each
 * message is then appended on its own, and its file is deleted once the append succeeds. The
 * shared cancel state from CReadStatusHandler is checked between steps. PrepareMailMessageChunk,
 * MigrateMailMessageChunkParallel and AppendMessages form a batch path that groups messages into
 * lists of 1000 and appends whole lists with retries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Email;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Mapi;
using MsgToEWSDataStatus;

namespace MsgToEWSMigrator
{
    class CMsgMigratorEx
    {
        /// <summary>
        /// Collects the text of every per-file exception from MigrateFolderSequential, each
        /// followed by "\n", across all folders this instance handles. Nothing shown clears it.
        /// </summary>
        private string m_strErrMsg = "";

        /// <summary>
        /// Returns the accumulated per-file error text. It is empty if no message has failed yet.
        /// </summary>
        public string GetErrMsg()
        {
            return m_strErrMsg;
        }

        /// <summary>
        /// Visits the directory itself before its children, so a parent folder's messages are sent
        /// before any subfolder's. A subfolder's own errors are caught inside its recursive call
        /// and do not stop its siblings.
        /// </summary>
        public void MigrateFolderWithHierachy(string strSrcFolderName, CAccessParameters accessParameters)
        {


            if (CReadStatusHandler.GetInstance().GetReadStatus() == CReadStatusHandler.ReadStatus.READ_STATUS_CANCELED)
            {
                return;
            }

            try
            {
                MigrateFolder(strSrcFolderName, accessParameters);

                if (CReadStatusHandler.GetInstance().GetReadStatus() == CReadStatusHandler.ReadStatus.READ_STATUS_CANCELED)
                {
                    return;
                }

                // EnumerateDirectories is lazy, so an I/O error can surface during the foreach
                // below. That error lands in this call's catch and skips the remaining siblings.
                IEnumerable<string> subFolders = Directory.EnumerateDirectories(strSrcFolderName, "*", SearchOption.TopDirectoryOnly);

                if (CReadStatusHandler.GetInstance().GetReadStatus() == CReadStatusHandler.ReadStatus.READ_STATUS_CANCELED)
                {
                    return;
                }

                foreach (string subFolder in subFolders)
                {
                    // Cancellation is checked before each child, so a cancel stops the walk at the
                    // next folder boundary.
                    if (CReadStatusHandler.GetInstance().GetReadStatus() == CReadStatusHandler.ReadStatus.READ_STATUS_CANCELED)
                    {
                        return;
                    }
                    MigrateFolderWithHierachy(subFolder, accessParameters);
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, so the caller cannot tell that this
                // subtree was cut short.
                string s = e.ToString();
                CLogger.Write("Exception occured in, start migration. Exception: " + s);
            }
        }

        /// <summary>
        /// This is the per-directory step that MigrateFolderWithHierachy calls. Because it is
        /// virtual, a subclass can replace the sequential strategy.
        /// </summary>
        protected virtual void MigrateFolder(string strSrcFolderName, CAccessParameters accessParameters)
        {
            if (CReadStatusHandler.GetInstance().GetReadStatus() == CReadStatusHandler.ReadStatus.READ_STATUS_CANCELED)
            {
                return;
            }

            MigrateFolderSequential(strSrcFolderName, accessParameters);
        }

        /// <summary>
        /// Sends the prepared chunks in parallel, one AppendMessages call per chunk, with at most
        /// one worker per processor. msgFiles is used only for the total in the log.
        /// </summary>
        private static void MigrateMailMessageChunkParallel(string strSrcFolderName, IEWSClient client, string strFolderURI, IEnumerable<string> msgFiles, List<List<MailMessage>> listListOfMailMessage)
        {
            CLogger.Write("Start Writing msg");

            // These counters are captured by the lambda, which lifts them into a shared closure
            // object. Passing them by ref therefore lets every worker update the same values
            // through Interlocked.
            int iFailureCount = 0;
            int iFailureIterationCount = 0;
            System.Diagnostics.Stopwatch oStopWatch = new System.Diagnostics.Stopwatch();

            int iSuccessCount = 0;

            oStopWatch.Start();

            ParallelOptions parallelOption
                = new ParallelOptions {MaxDegreeOfParallelism = Environment.ProcessorCount };



            // Parallel.ForEach returns only after every chunk has finished, either appended or
            // given up after its retries, so the totals logged below are final.
            Parallel.ForEach(listListOfMailMessage, parallelOption, arrayMailMessage =>
            {

                AppendMessages(client, strFolderURI, arrayMailMessage, ref iFailureCount, ref iFailureIterationCount, ref iSuccessCount);
                
            });

            oStopWatch.Stop();

            // The seconds and minutes use integer division and are truncated. For example, 125000
            // ms logs as 125 s and 2 m.
            CLogger.Write(String.Format("Execution Time: [{0} ms],  [{1} s], [{2} m]",
                oStopWatch.ElapsedMilliseconds, oStopWatch.ElapsedMilliseconds / 1000,
                oStopWatch.ElapsedMilliseconds / (1000 * 60)));


            CLogger.Write(String.Format("Mail count: {0}, Failure count: [{1}]", msgFiles.Count(), iFailureCount)
                + String.Format(", Failure count: [{0}]", iFailureCount)
                + String.Format(", Success count: [{0}]", iSuccessCount));

            CLogger.Write(String.Format("Failled iteration count: {0}, Failure count: [{1}]", iFailureIterationCount, iFailureCount));


            CLogger.Write("Completed Writing msg for folder [" + strSrcFolderName + "]");
        }

        /// <summary>
        /// Appends one chunk as a single EWS call, making up to 100 attempts with a 100 ms pause
        /// after each failure. That adds about 10 s of sleep in the worst case.
        /// </summary>
        private static void AppendMessages(IEWSClient client, string strFolderURI, List<MailMessage> arrayMailMessage, ref int iFailureCount, ref int iFailureIterationCount, ref int iSuccessCount)
        {

            // The attempt counter is local to this chunk, but the three ref counters are shared
            // across threads, so they change only through Interlocked.
            int iFailedRetryCount = 0;
            while (iFailedRetryCount < 100)
            {
                try
                {
                    client.AppendMessages(strFolderURI, arrayMailMessage);
                    // A success counts the whole chunk at once. For example, a 1000-message chunk
                    // adds 1000 to iSuccessCount.
                    Interlocked.Add(ref iSuccessCount, arrayMailMessage.Count);
                }
                catch (Exception e)
                {
                    CLogger.Write(e.ToString());
                    iFailedRetryCount += 1;
                    // iFailureIterationCount counts every failed attempt. A chunk that succeeds on
                    // its third try therefore adds 2 here and nothing to iFailureCount.
                    Interlocked.Increment(ref iFailureIterationCount);

                    // Only the 100th failure marks the whole chunk as failed. The loop condition
                    // then ends the loop, because iFailedRetryCount is no longer below 100.
                    if (100 == iFailedRetryCount)
                    {
                        Interlocked.Add(ref iFailureCount, arrayMailMessage.Count);
                    }
                    Thread.Sleep(100);
                    continue;
                }

                // This is reached only after a successful append.
                break;
            }
        }

        /// <summary>
        /// Loads every .msg file into a MailMessage and appends them to listListOfMailMessage in
        /// groups of 1000. A file that fails to load is logged and skipped, and it does not count
        /// toward a group.
        /// </summary>
        private static void PrepareMailMessageChunk(string strSrcFolderName,
                                            IEnumerable<string> msgFiles, List<List<MailMessage>> listListOfMailMessage)
        {
            CLogger.Write("Start Preparing Mail Message chunk");

            CLogger.Write("Folder Name: " + strSrcFolderName + ", Msg count: " + msgFiles.Count().ToString());

            int iFailureCount = 0;

            int iChunkCount = 0;
            List<MailMessage> arrayMailMessages = new List<MailMessage>();

            System.Diagnostics.Stopwatch oStopWatch = new System.Diagnostics.Stopwatch();

            oStopWatch.Start();

            foreach (string msgFile in msgFiles)
            {
                try
                {
                    MailMessage mailMessage = MailMessage.Load(msgFile, new MsgLoadOptions());

                    arrayMailMessages.Add(mailMessage);

                    ++iChunkCount;

                    // This closes a full chunk and starts a fresh list. For example, 2500 good
                    // files give chunks of 1000, 1000 and 500. If 3 of them fail to load, the
                    // chunks are 1000, 1000 and 497.
                    if (iChunkCount >= 1000)
                    {
                        listListOfMailMessage.Add(arrayMailMessages);
                        iChunkCount = 0;
                        arrayMailMessages = new List<MailMessage>();
                    }


                }
                catch (Exception e)
                {
                    iFailureCount = iFailureCount + 1;
                    CLogger.Write(e.ToString());
                }
            }


            // Flushes the last partial chunk. When the file count is an exact multiple of 1000, or
            // is zero, nothing extra is added.
            if (iChunkCount != 0)
            {
                listListOfMailMessage.Add(arrayMailMessages);
                iChunkCount = 0;
                arrayMailMessages = null;
            }

            oStopWatch.Stop();

            CLogger.Write(String.Format("Execution Time: [{0} ms],  [{1} s], [{2} m]",
                oStopWatch.ElapsedMilliseconds, oStopWatch.ElapsedMilliseconds/1000,
                oStopWatch.ElapsedMilliseconds/(1000*60)));


            CLogger.Write(String.Format("Mail count: {0}, Failure count: [{1}],",
                              msgFiles.Count(), iFailureCount)
                              + String.Format("Chunk count: [{0}]", listListOfMailMessage.Count));

            CLogger.Write("Completed adding chunk msg to list for folder [" + strSrcFolderName + "]");
        }

        /// <summary>
        /// Migrates one directory file by file. It reads the folder metadata, obtains an EWS client
        /// for the mailbox, and resolves the target folder. It then appends each .msg file, deletes
        /// it on success, and reports progress after every file.
        /// </summary>
        private void MigrateFolderSequential(String strSrcFolderName, CAccessParameters accessParameters)
        {

            if (CReadStatusHandler.GetInstance().GetReadStatus() == CReadStatusHandler.ReadStatus.READ_STATUS_CANCELED)
            {
                return;
            }

            CLogger.Write("Migrating Sequential");

            string strFolderName = "";
            string strFolderType = "";
            string strIsSystemOrRootFolder = "";
            string strParentFolderName = "";
            string strMailboxEmail = "";
            string strRowIndex = "";

            bool bRet = GetMailFolderInfo(strSrcFolderName, out strFolderName, out strFolderType,
                out strIsSystemOrRootFolder, out strParentFolderName, out strMailboxEmail,
                out strRowIndex);

            // A missing FolderInfo.dat ends the folder here, before any EWS work. Its files stay
            // on disk and nothing is counted.
            if (!bRet)
            {
                CLogger.Write("Failed to get folder information.");
                return;
            }

            IEWSClient client = CAccessTokenManager.GetEWSClient(accessParameters, strMailboxEmail);

            string strFolderURI = "";
            if (bRet)
            {
                strFolderURI = GetFolderURI(strFolderName, strFolderType, strIsSystemOrRootFolder, strParentFolderName,
                    client);
            }

            // An empty URI means the target folder could neither be found nor created. The folder
            // is skipped with its files left in place.
            if ("" == strFolderURI)
            {
                CLogger.Write("Failed to get folder URI information.");
                return;
            }



            // ToList takes a snapshot of the file list. The loop and the final count therefore see
            // the same files, even though each file is deleted once it is migrated.
            IEnumerable<string> msgFiles = Directory.EnumerateFiles(strSrcFolderName, "*.msg", SearchOption.TopDirectoryOnly).ToList();

            CFolderStatusInfo folderStatusInfo = CMsgFolderDictionary.GetInstance().GetMsgFolderInfo(strSrcFolderName).m_folderStatusInfo;
            // An empty or non-numeric rowindex makes Convert.ToInt32 throw here, outside the
            // per-file try. The exception then reaches MigrateFolderWithHierachy's catch, so this
            // folder's subfolders are not visited either.
            folderStatusInfo.m_iRowIndex = Convert.ToInt32(strRowIndex);

            CStatusUpdater statusUpdater = new CStatusUpdater();

            CLogger.Write("Folder Name: " + strSrcFolderName + ", Msg count: " + msgFiles.Count<string>().ToString());
            CLogger.Write("Start Writing msg");

            System.Diagnostics.Stopwatch oStopWatch = new System.Diagnostics.Stopwatch();

            oStopWatch.Start();

            foreach (var msgFile in msgFiles)
            {
                try
                {
                    // Open the MSG file using MapiMessage
                    Aspose.Email.Mapi.MapiMessage msg = Aspose.Email.Mapi.MapiMessage.FromFile(msgFile);

                    // Each file gets fresh conversion options, so the TNEF choice depends only on
                    // the folder type.
                    MailConversionOptions mailconversionOptions = new MailConversionOptions();

                    // Each double negation reduces to an equality test on the lowercased type.
                    // TNEF conversion is therefore used only when the folder type is exactly
                    // ipf.appointment, ipf.contact, ipf.task or ipf.journal, in any case. Any
                    // other value converts as a plain mail message.
                    if (
                        ((false == (strFolderType.ToLower() != "ipf.appointment"))
                         || (false == (strFolderType.ToLower() != "ipf.contact"))
                         || (false == (strFolderType.ToLower() != "ipf.task"))
                         || (false == (strFolderType.ToLower() != "ipf.journal")))
                        )
                    {
                        mailconversionOptions.ConvertAsTnef = true;
                    }

                    // Convert the MapiMessage to a MailMessage
                    MailMessage message = msg.ToMailMessage(mailconversionOptions);

                    client.AppendMessage(strFolderURI, message);
                    // The file is deleted only after the append succeeds, so a rerun picks up only
                    // files that have not been migrated. A failed delete is just logged, which
                    // leaves the file to be sent again on a later run.
                    DeleteMsgFile(msgFile);

                    ++folderStatusInfo.m_iSuccessCount;
                }
                catch(Exception e)
                {

                    // A failed file is counted and left on disk, and the loop goes on to the next
                    // file.
                    ++folderStatusInfo.m_iFailedCount;

                    m_strErrMsg = m_strErrMsg + e.ToString() + "\n";
                    CLogger.Write(e.ToString());
                }

                // Processed is incremented for every file, success or failure, so it always equals
                // the success count plus the failure count for this pass. The status is pushed
                // after each file.
                ++folderStatusInfo.m_iProcessedCount;
                statusUpdater.UpdateStatus(folderStatusInfo);

                // Cancellation is checked only after a file is fully handled, so a message is
                // never left half-appended and undeleted by a cancel.
                if (CReadStatusHandler.GetInstance().GetReadStatus() == CReadStatusHandler.ReadStatus.READ_STATUS_CANCELED)
                {
                    break;
                }

            }

            oStopWatch.Stop();

            CLogger.Write(String.Format("Execution Time: [{0} ms],  [{1} s], [{2} m]",
                oStopWatch.ElapsedMilliseconds, oStopWatch.ElapsedMilliseconds/1000,
                oStopWatch.ElapsedMilliseconds/(1000*60)));

            CLogger.Write(String.Format("Mail count: {0}, Failure count: [{1}]", msgFiles.Count<string>()
                            , folderStatusInfo.m_iFailedCount));

            CLogger.Write("Completed Writing msg for folder [" + strSrcFolderName + "]");
            
        }



        /// <summary>
        /// Deletes a migrated .msg file; a failure is only logged.
        /// </summary>
        protected static void DeleteMsgFile(string msgFile)
        {
            try
            {
                File.Delete(msgFile);
            }
            catch (Exception e)
            {
                string logMsg = "Failed to delete msg file." +  e.ToString() + "\n";
                CLogger.Write(logMsg);
                CLogger.WriteInfoLog(logMsg);
            }
        }

        /// <summary>
        /// Reads the metadata for one source folder from its FolderInfo.dat. Every output starts as
        /// "", and the method returns false only when that file is missing.
        /// </summary>
        protected bool GetMailFolderInfo(string strSrcFolderName, out string rstrFolderName, out string rstrFolderType, out string rstrIsSystemOrRootFolder,
                                       out string rstrParentFolderName, out string rstrMailboxEmail, out string rstrRowIndex)
        {
            bool bRet = true;
            rstrFolderName = "";
            rstrFolderType = "";
            rstrIsSystemOrRootFolder = "";
            rstrParentFolderName = "";
            rstrMailboxEmail = "";
            rstrRowIndex = "";

            string strFolderInfoFilePath = strSrcFolderName;

            // A trailing backslash is added only when absent, so both "C:\m" and "C:\m\" give
            // "C:\m\FolderInfo.dat".
            if (!strFolderInfoFilePath.EndsWith("\\"))
            {
                strFolderInfoFilePath = strFolderInfoFilePath + "\\";
            }
            strFolderInfoFilePath = strFolderInfoFilePath + "FolderInfo.dat";

            if (!File.Exists(strFolderInfoFilePath))
            {
                bRet = false;
                return bRet;
            }

            // Windows does not allow a backslash in a named mutex name, except in a namespace
            // prefix, so backslashes are replaced. For example, "C:\m\FolderInfo.dat" becomes
            // "mut_C:_m_FolderInfo.dat". The name is system-wide, so other processes that read
            // the same info file share this lock.
            string strMutex = "mut_" + strFolderInfoFilePath;
            strMutex = strMutex.Replace("\\", "_");

            IEnumerable<string> lines;
            // The mutex is held only while the file is read. The lines are parsed after the lock
            // is released.
            using (Mutex mutex = new Mutex(false, strMutex))
            {
                mutex.WaitOne();
                try
                {
                    lines = File.ReadAllLines(strFolderInfoFilePath);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }

            foreach (string line in lines)
            {
                // The line splits at the first '=', so "mailboxemail=a=b" gives the value "a=b". A
                // line with no '=' gets an empty key and is ignored.
                int position = line.IndexOf('=');

                string key = "";
                string value = "";
                if (position >= 0)
                {
                    key = line.Remove(position);
                    value = line.Remove(0, position + 1);
                }

                // Keys match regardless of case, but values keep their case and spacing. When a
                // key repeats, the last line wins, and unknown keys are ignored.
                key = key.ToLower();

                switch (key)
                {
                    case "foldername":
                        rstrFolderName = value;
                        break;

                    case "foldertype":
                        rstrFolderType = value;
                        break;

                    case "mailboxemail":
                        rstrMailboxEmail = value;
                        break;

                    case "rowindex":
                        rstrRowIndex = value;
                        break;

                    default:
                        break;
                }
            }

            if (rstrFolderName != "")
            {
                // The stored name is "parent<<LFPTag>>child". For example,
                // "Inbox<<LFPTag>>Projects" gives the parent "Inbox" and the folder "Projects".
                // The split happens at the first tag; later tags become backslashes, so
                // "Inbox<<LFPTag>>A<<LFPTag>>B" gives the folder "A\B".
                int userFoderSeperatorPostion = rstrFolderName.IndexOf("<<LFPTag>>");
                if (userFoderSeperatorPostion >= 0)
                {
                    rstrParentFolderName = rstrFolderName.Remove(userFoderSeperatorPostion);
                    rstrFolderName = rstrFolderName.Remove(0, userFoderSeperatorPostion + "<<LFPTag>>".Length);
                }

                rstrFolderName = rstrFolderName.Replace("<<LFPTag>>", "\\");
            }

            // The parent comes only from the tag inside foldername, never from a key of its own. A
            // name with no tag is therefore treated as a system or root folder.
            rstrIsSystemOrRootFolder = "No";
            if ("" == rstrParentFolderName)
            {
                rstrIsSystemOrRootFolder = "Yes";
            }

            return bRet;
        }

        /// <summary>
        /// First tries the well-known folder mapping when the folder is flagged as a system folder.
        /// An unknown name or a non-system folder then falls through to the user-defined lookup,
        /// which may create the folder. It returns "" when both fail.
        /// </summary>
        private string GetFolderURI(string strFolderName, string strFolderType, string strIsSystemFolder, string strParentFolderName,
                                    IEWSClient client)
        {
            string strFolderURI = "";

            strIsSystemFolder = strIsSystemFolder.ToLower();
            if ("true" == strIsSystemFolder || "yes" == strIsSystemFolder)
            {
                strFolderURI = GetSystemFolderURI(strFolderName, client);
            }

            if ("" == strFolderURI)
            {
                strFolderURI = GetUserDefinedFolderURI(strFolderName, strFolderType, strParentFolderName, client);
            }

            return strFolderURI;
        }

        /// <summary>
        /// Maps a well-known folder name to the mailbox's URI for it. The match is exact and
        /// case-sensitive, so "inbox" or "Sent Items" return "". A null name would throw here.
        /// </summary>
        private string GetSystemFolderURI(string strFolderName, IEWSClient client)
        {
            string strFolderURI = "";

            switch (strFolderName)
            {
                case "Calendar":
                    strFolderURI = client.MailboxInfo.CalendarUri;
                    break;

                case "Contacts":
                    strFolderURI = client.MailboxInfo.ContactsUri;
                    break;

                case "DeletedItems":
                    strFolderURI = client.MailboxInfo.DeletedItemsUri;
                    break;

                case "Drafts":
                    strFolderURI = client.MailboxInfo.DraftsUri;
                    break;

                case "Inbox":
                    strFolderURI = client.MailboxInfo.InboxUri;
                    break;

                case "Journal":
                    strFolderURI = client.MailboxInfo.JournalUri;
                    break;

                case "Submission":
                    strFolderURI = client.MailboxInfo.SubmissionUri;
                    break;

                case "Notes":
                    strFolderURI = client.MailboxInfo.NotesUri;
                    break;

                case "Outbox":
                    strFolderURI = client.MailboxInfo.OutboxUri;
                    break;

                case "Root":
                    strFolderURI = client.MailboxInfo.RootUri;
                    break;

                case "SentItems":
                    strFolderURI = client.MailboxInfo.SentItemsUri;
                    break;

                case "Tasks":
                    strFolderURI = client.MailboxInfo.TasksUri;
                    break;

                case "JunkeMails":
                    strFolderURI = client.MailboxInfo.JunkeMailsUri;
                    break;

                default:
                    strFolderURI = "";
                    break;
            }

            return strFolderURI;
        }

        /// <summary>
        /// Works like GetUserDefinedFolderURI but in two separate steps: it first tries to create
        /// the folder, then looks it up. It creates the folder only when the parent is a well-known
        /// folder and the name is not empty, and it creates it without a folder type. Each step's
        /// exception is logged on its own, so a failed create, such as when the folder already
        /// exists, still allows the lookup.
        /// </summary>
        private string GetUserDefinedFolderURI1(string strFolderName, string strFolderType, string strParentFolderName,
                                               IEWSClient client)
        {
            string strFolderURI = "";
            string strParentFolderURI = "";


            // This setting stays on the client after the method returns.
            client.UseSlashAsFolderSeparator = true;

            try
            {
                strParentFolderURI = GetSystemFolderURI(strParentFolderName, client);
                if ("" != strParentFolderURI && "" != strFolderName)
                {
                    client.CreateFolder(strParentFolderURI, strFolderName);
                }
            }
            catch (Exception e)
            {
                CLogger.Write(e.ToString());
            }

            try
            {
                ExchangeFolderInfo folderInfo = null;
                if (client.FolderExists(strParentFolderURI, strFolderName, out folderInfo))
                {
                    strFolderURI = folderInfo.Uri;
                }
            }
            catch (Exception e)
            {
                CLogger.Write(e.ToString());
            }

            return strFolderURI;
        }

        /// <summary>
        /// Finds the folder under its parent or creates it with a type derived from strFolderType,
        /// and returns its URI. The parent must be one of the names GetSystemFolderURI knows. Any
        /// exception, in the lookup or the create, is logged and gives "". That empty result makes
        /// MigrateFolderSequential skip the folder.
        /// </summary>
        private string GetUserDefinedFolderURI(string strFolderName, string strFolderType, string strParentFolderName, IEWSClient client)
        {
            string strFolderURI = "";
            string strParentFolderURI = "";


            // This setting stays on the client after the method returns.
            client.UseSlashAsFolderSeparator = true;

            try
            {
                strParentFolderURI = GetSystemFolderURI(strParentFolderName, client);
                ExchangeFolderInfo folderInfo = null;
                if (!client.FolderExists(strParentFolderURI, strFolderName, out folderInfo))
                {
                    ExchangeFolderType ft = GetFolderType(strFolderType);

                    CLogger.Write("creating folder: FolderName:[" + strFolderName + "]FolderrType:[" + strFolderType + "]-[" + ft.ToString() +
                        "], ParentFolder:Name[" + strParentFolderName + "], URI[" + strParentFolderURI + "]");

                    folderInfo = client.CreateFolder(strParentFolderURI, strFolderName, ft);
                }
                // folderInfo comes either from FolderExists or from CreateFolder. If neither
                // yields a value, the result stays "".
                if (folderInfo != null)
                {
                    strFolderURI = folderInfo.Uri;
                }
            }
            catch (Exception e)
            {
                CLogger.Write(e.ToString());
                CLogger.Write("Error in creating folder: ParentFolder:[" + strParentFolderName + "], FolderName:[" + strFolderName + "], FolderrType:[" + strFolderType + "]");
            }

            return strFolderURI;
        }


        /// <summary>
        /// Maps a folder type name to an ExchangeFolderType after trimming it and lowercasing it.
        /// For example, " Appointment " gives Calendar. Any value not listed, including "" and
        /// names with an "ipf." prefix, falls to Mail.
        /// </summary>
        private ExchangeFolderType GetFolderType(string strFolderType)
        {
            ExchangeFolderType ft = ExchangeFolderType.Mail;
            strFolderType = strFolderType.Trim();
            strFolderType = strFolderType.ToLower();
            switch (strFolderType)
            {
                // "note" is listed, but it maps to Mail, the same as the default.
                case "note":
                    ft = ExchangeFolderType.Mail;
                    break;

                case "rssfeeds":
                    ft = ExchangeFolderType.RssFeeds;
                    break;

                case "appointment":
                    ft = ExchangeFolderType.Calendar;
                    break;

                case "contact":
                    ft = ExchangeFolderType.Contacts;
                    break;

                case "quickcontacts":
                    ft = ExchangeFolderType.QuickContacts;
                    break;

                case "imcontactslist":
                    ft = ExchangeFolderType.ImContactsList;
                    break;

                case "documentlibraries":
                    ft = ExchangeFolderType.DocumentLibraries;
                    break;

                case "journal":
                    ft = ExchangeFolderType.Journal;
                    break;

                case "stickynote":
                    ft = ExchangeFolderType.StickyNote;
                    break;

                case "task":
                    ft = ExchangeFolderType.Tasks;
                    break;

                case "imap":
                    ft = ExchangeFolderType.Imap;
                    break;

                default:
                    break;
            }

            return ft;
        }
    }

}
