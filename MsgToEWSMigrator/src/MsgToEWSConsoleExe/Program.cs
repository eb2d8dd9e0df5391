/*
 * Console entry point for one migration run over a folder of MSG files. Main passes the arguments
 * to InstanceHandlerNew. That method checks the argument count, applies the Aspose license and
 * copies the status file path, source folder and duplicate-items setting into CGlobalData statics
 * for the status code to read. It then hands the folder to CMsgMigratorUsingGraph. The exit code
 * reports the outcome: 1 for too few arguments, 2 for a license failure, 4 for a failed migration
 * or any exception, and 0 when InstanceHandlerNew returns normally.
 */
using MsgToEWSCommunicator;
using MsgToEWSMigrator;
using System;
using System.Diagnostics;
using GraphHandler;
using MsgToEWSGlobalData;

namespace MsgToEWSConsoleExe
{
    class Program
    {
        /// <summary>
        /// Builds access parameters from fixed tenant, client and secret values and asks
        /// CAccessTokenManager for an EWS client for one mailbox.
        /// </summary>
        public static void Test()
        {
            string tenantId = "<tenant-id>";
            string ClientId = "<client-id>";
            string clientSecret = "<client-secret>";
            string strMailboxName = "mailbox.user@tenant.example";
            CAccessParameters accessParameters = new CAccessParameters(tenantId, ClientId, clientSecret);
            CAccessTokenManager.GetEWSClient(accessParameters, strMailboxName);
        }

        /// <summary>
        /// Looks up two top-level windows by exact title and sends each the string "Test Msg" with
        /// message id 1 through CMessagePasser, showing a message box before and after each send.
        /// </summary>
        public static void MsgTest()
        {
            IntPtr lpntHndWnd = CNativeMethods.FindWindow(null, "Kernel Exchange Suite - Evaluation Version");
            System.Windows.MessageBox.Show("Window found, sending message.");
            int iMessage = 1;
            CMessagePasser.SendString(lpntHndWnd, iMessage, "Test Msg");
            System.Windows.MessageBox.Show("Message send.");

            lpntHndWnd = CNativeMethods.FindWindow(null, "MFC Test App");
            System.Windows.MessageBox.Show("Window <MFC Test App> found, sending message.");
            iMessage = 1;
            CMessagePasser.SendString(lpntHndWnd, iMessage, "Test Msg");
            System.Windows.MessageBox.Show("Message send to <MFC Test App>.");
        }

        /// <summary>
        /// Any exception that escapes InstanceHandlerNew is written to both the error log and the
        /// console, and the process exits with code 4. A normal return leaves the exit code at 0.
        /// </summary>
        static void Main(string[] args)
        {
            CLogger.WriteInfoLog("Process started.");
            try
            {
                InstanceHandlerNew(args);

            }
            catch (Exception e)
            {
                string strLog = e.ToString();
                CLogger.Write(strLog);
                Console.WriteLine(strLog);

                Environment.Exit(4);
            }
        }

        /// <summary>
        /// Expects nine positional arguments: tenant id, client id, client secret, operation type,
        /// MSG source folder, mailbox name, output file, status file and duplicate-items setting.
        /// It returns normally only after a successful migration, and every failure ends the
        /// process through Environment.Exit. Its own catch handles exceptions here, so Main's
        /// handler rarely runs.
        /// </summary>
        private static void InstanceHandlerNew(string[] args)
        {
            try
            {
                CLogger.WriteInfoLog(String.Format("No of Arguments: {0}", args.Length));
                // With fewer than nine arguments the process ends with code 1 before anything else
                // is touched. Arguments beyond the ninth are ignored.
                if (args.Length < 9)
                {
                    CLogger.Write("Invalid aruments.");
                    Environment.Exit(1);
                    return;
                }

                CLogger.WriteInfoLog("Validating aspose license");
                // Uses the overload that loads license text held in code, so no license file is
                // needed beside the executable.
                if (!CAsposeLicenseHandler.ValidateLicense())
                {
                    CLogger.Write("Failed to validate Aspose License.");
                    Environment.Exit(2);
                    return;
                }

                string tenantId = args[0];
                string clientId = args[1];
                string clientSecret = args[2];
                string operationType = args[3];
                string srcMsgFolderPath = args[4];
                string mailboxName = args[5];
                string outputFilePath = args[6];
                string statusFilePath = args[7];
                string duplicateItems = args[8];

                // These statics must be set before migration starts, because the status writer and
                // the read-status reader take their file paths from CGlobalData rather than from
                // parameters.
                CGlobalData.m_strStatusFileName = statusFilePath;
                CGlobalData.m_strMigSessionFolderPath = srcMsgFolderPath;
                CGlobalData.m_strDuplicateItems = duplicateItems;

                // The client secret at index 2 and the duplicate-items value at index 8 are left
                // out of the info log.
                CLogger.WriteInfoLog("Parameter Info:");
                CLogger.WriteInfoLog("Parameter[0], TenantId      : [" + tenantId + "]");
                CLogger.WriteInfoLog("Parameter[1], ClientId      : [" + clientId + "]");
                CLogger.WriteInfoLog("Parameter[3], OperationType : [" + operationType + "]");
                CLogger.WriteInfoLog("Parameter[4], MSGFolderPath : [" + srcMsgFolderPath + "]");
                CLogger.WriteInfoLog("Parameter[5], MailboxName   : [" + mailboxName + "]");
                CLogger.WriteInfoLog("Parameter[6], OutputFilePath: [" + outputFilePath + "]");
                CLogger.WriteInfoLog("Parameter[7], StatusFilePath: [" + statusFilePath + "]");

                // The duplicate-items value travels both in Credentials and through CGlobalData.
                Credentials credentials = new Credentials()
                {
                    TenantId = tenantId,
                    ClientId = clientId,
                    ClientSecret = clientSecret,
                    strDuplicateItems = duplicateItems
                };
                CMsgMigratorUsingGraph mig = new CMsgMigratorUsingGraph();

                // A false result ends the process with code 4. A true result falls through, and
                // the process ends with code 0 when Main returns.
                if (!mig.StartMigration(credentials, srcMsgFolderPath))
                {
                    Environment.Exit(4);
                }
            }
            catch (Exception e)
            {
                CLogger.Write("Error Occur in Instance HandlerMthd: " + e.ToString());
                Console.WriteLine("Error Occur in Instance HandlerMthd: " + e.ToString());
                Environment.Exit(4);
            }
        }
       
        /// <summary>
        /// Eight-argument variant with the same order as InstanceHandlerNew, minus the
        /// duplicate-items setting. It uses the file-based license overload, hands the run to
        /// CMsgMigrationHandler with a CMsgMigratorEx worker, and always ends through
        /// Environment.Exit.
        /// </summary>
        private static void InstanceHandler(string[] args)
        {
            CLogger.WriteInfoLog(String.Format("No of Arguments: {0}", args.Length));
            if (args.Length < 8)
            {
                CLogger.Write("Invalid aruments.");
                Environment.Exit(1);
                return;
            }

            CLogger.WriteInfoLog("Validating aspose license");
            string strErrMsg = "";
            // On failure strErrMsg receives the exception text. The same variable is reused below
            // to collect the migration error message.
            if (!CAsposeLicenseHandler.ValidateLicense(ref strErrMsg))
            {
                CLogger.Write("Failed to validate Aspose License.");
                Environment.Exit(2);
                return;
            }

            Console.WriteLine("Parameter Count = [{0}]\n", args.Length);
            try
            {
                string tenantId = args[0];
                string clientId = args[1];
                string clientSecret = args[2];
                string operationType = args[3];
                string srcMsgFolderPath = args[4];
                string mailboxName = args[5];
                string outputFilePath = args[6];
                string statusFilePath = args[7];

                CGlobalData.m_strStatusFileName = statusFilePath;
                CGlobalData.m_strMigSessionFolderPath = srcMsgFolderPath;

                CLogger.WriteInfoLog("Parameter Info:");
                CLogger.WriteInfoLog("Parameter[0], TenantId      : [" + tenantId + "]");
                CLogger.WriteInfoLog("Parameter[1], ClientId      : [" + clientId + "]");
                CLogger.WriteInfoLog("Parameter[3], OperationType : [" + operationType + "]");
                CLogger.WriteInfoLog("Parameter[4], MSGFolderPath : [" + srcMsgFolderPath + "]");
                CLogger.WriteInfoLog("Parameter[5], MailboxName   : [" + mailboxName + "]");
                CLogger.WriteInfoLog("Parameter[6], OutputFilePath: [" + outputFilePath + "]");
                CLogger.WriteInfoLog("Parameter[7], StatusFilePath: [" + statusFilePath + "]");

                CAccessParameters accessParameters = new CAccessParameters(tenantId, clientId, clientSecret);
                CMsgMigratorEx msgMigratorEx = new CMsgMigratorEx();

                CMsgMigrationHandler migrationHandler = new CMsgMigrationHandler();
                // StartMigration keeps looping while the read status is in progress, so this call
                // returns only after reading completes or is canceled.
                if (!migrationHandler.StartMigration(accessParameters, msgMigratorEx, srcMsgFolderPath, mailboxName, ref strErrMsg))
                {
                    Environment.Exit(4);
                }
            }
            catch (Exception e)
            {
                string strLog = e.ToString();
                CLogger.Write(strLog);
                Console.WriteLine(strLog);

                Environment.Exit(4);
            }

            // Reached only after a successful migration, which exits with code 0.
            Environment.Exit(0);
        }

        private static void TestHandler()
        {
        }
    }
}
