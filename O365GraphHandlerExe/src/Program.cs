/*
 * A command-line tool that signs in to a tenant with a client id and secret, lists its users,
 * mailboxes or group mailboxes, and writes the list to a destination file. Main reads seven
 * positional arguments, trims them and checks them with Validateargs, then maps the operation text
 * to CEnumOperationType with GetOperationType. Each operation branch fetches a list, writes it out
 * and ends the process with Environment.Exit. The exit code is also written, with a status text,
 * to the status file through CLogger. The failure texts passed to ReturnExitCode decide the exit
 * code, so each message string is part of the exit-code contract.
 */
using DataWriting;
using logHandler;
using O365GraphHelper;
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;

namespace O365GraphHandlerExe
{
    /// <summary>
    /// Numeric values 0 to 3 are what the operation argument must hold. Validateargs bounds them by
    /// EnumrateUsers and MigrateMessage, and GetOperationType matches the literal strings "0" to
    /// "3", so both must change if members are added or reordered.
    /// </summary>
    public enum CEnumOperationType
    {
        EnumrateUsers = 0
        , EnumrateMailBox
        , EnumrateGroupMailBox
        , MigrateMessage
    }

    public class Program
    {
        /// <summary>
        /// Arguments by position: 0 tenant id, 1 client id, 2 client secret, 3 user id, 4 operation
        /// type, 5 destination path, 6 status file path. Any arguments after the seventh are
        /// ignored.
        /// </summary>
        static void Main(string[] args)
        {
            CLogger.GetInstance().processInfoLog("Process started");
            CLogger.GetInstance().processInfoLog("Total argument recived: " + args.Length);

            #region arg
            int ExitCode = 0;
            // With fewer than seven arguments there is no status file path yet, so this failure
            // goes only to the log and the exit code (1).
            if (args.Length < 7)
            {
                string strArgErrorMessage = "Less arguments";
                CLogger.GetInstance().processInfoLog("less argumnt recived");
                ReturnExitCode(strArgErrorMessage, ref ExitCode);
                CLogger.GetInstance().processInfoLog("process failed. Exit Code: " + ExitCode);
                Environment.Exit(ExitCode);
                return;
            }
            // Trimming here means an argument of only spaces becomes empty and fails the emptiness
            // checks in Validateargs.
            string strTenantId = args[0].Trim();
            string strClientId = args[1].Trim();
            string strClientSecret = args[2].Trim();
            string strUserId = args[3].Trim();
            string strOperationType = args[4].Trim();
            string strDestinationPath = args[5].Trim();
            string strErrorFilePath = args[6].Trim();
            string strErrorMessage = "";
            // Leaves ExitCode at 0 when every checked argument is present and the operation is
            // valid, so the test below treats any positive value as a validation failure.
            Validateargs(strTenantId, strClientId, strClientSecret, strUserId, strOperationType, strDestinationPath, strErrorFilePath, ref ExitCode, ref strErrorMessage);

            if (ExitCode > 0)
            {
                // The message box blocks until the user closes it, so the status file is written
                // and the process exits only after that.
                MessageBox.Show(strErrorMessage);
                CLogger.GetInstance().processInfoLog(strErrorMessage);
                CLogger.GetInstance().processInfoLog("process failed. Exit Code: " + ExitCode);
                // The status file gets the exit code and a two-line text: a failed status and the
                // readable prompt set by Validateargs.
                CLogger.GetInstance().UpdatestatusFile(strErrorFilePath, ExitCode.ToString(), ("Status: Failed\r\nStatus_Message: " + strErrorMessage));
                Environment.Exit(ExitCode);
            }
            // Validation has already passed here, so the operation text parses to a number from 0
            // to 3.
            CEnumOperationType eOpType = GetOperationType(strOperationType);

            CLogger.GetInstance().processInfoLog("After Getting Inputs From Command Line Arguments" + "\n" + "Type of Operation: " + eOpType);
            #endregion

            if (eOpType == CEnumOperationType.EnumrateUsers)
            {
                #region EnumeratingUsers
                string strErrMsgUser = string.Empty;

                CGetUsers objCGetUsers = new CGetUsers();
                // Client id, secret and tenant id are passed in that order here and in
                // GetMailBoxUSer, but GetGroupMailbox below takes the tenant id first.
                List<CUserDetail> lstOfUsers = objCGetUsers.GetUsers(strClientId, strClientSecret, strTenantId, ref strErrMsgUser, strErrorFilePath);

                // Failure is either an empty list or any error text. With an empty list and no
                // text, ReturnExitCode gets "" and yields 8, and the status message ends after
                // "Status_Message: ". A text such as "Error while getting access token" yields 2.
                if (lstOfUsers.Count <= 0 || !string.IsNullOrEmpty(strErrMsgUser))
                {
                    CLogger.GetInstance().processInfoLog("retrieving user failed");
                    ExitCode = 0;
                    ReturnExitCode(strErrMsgUser, ref ExitCode);
                    CLogger.GetInstance().processInfoLog("process failed. Exit Code: " + ExitCode);
                    // On retrieval failure the status file gets the exit code with a failed
                    // status and the retrieval message.
                    CLogger.GetInstance().UpdatestatusFile(strErrorFilePath, ExitCode.ToString(), ("Status: Failed\r\nStatus_Message: " + strErrMsgUser));
                    Environment.Exit(ExitCode);
                    return;
                }
                else
                {
                    // The same writer type serves users and mailboxes, because both lists hold
                    // CUserDetail; only group mailboxes use WriteGroupCSVFile.
                    CWriteUserDetail objCCSVFileWriter = new CWriteUserDetail();
                    if (!objCCSVFileWriter.WriteCSVFile(lstOfUsers, strDestinationPath, strErrorFilePath))
                    {
                        // This text must stay identical to one of the write-error strings in
                        // ReturnExitCode to get exit code 5; any change falls through to 8.
                        string ErrMsg = "Error while Writing User details in destination file";
                        CLogger.GetInstance().processInfoLog("Error while Writing User details in destination file" + "\n" + "retrieving Users failed");
                        ExitCode = 0;
                        ReturnExitCode(ErrMsg, ref ExitCode);
                        CLogger.GetInstance().UpdatestatusFile(strErrorFilePath, ExitCode.ToString(), ("Status: Failed\r\nStatus_Message: " + ErrMsg));
                        CLogger.GetInstance().processInfoLog("process failed. Exit Code: " + ExitCode);
                        Environment.Exit(ExitCode);
                        return;
                    }
                    // A success writes exit code 0 and this fixed text, with nothing after
                    // "Status_Message:".
                    string statusMessage = "Status: Sucess\r\nStatus_Message:";
                    CLogger.GetInstance().processInfoLog("retrieving user done");
                    ExitCode = 0;
                    CLogger.GetInstance().processInfoLog("process Completed. Exit Code: " + ExitCode);
                    CLogger.GetInstance().UpdatestatusFile(strErrorFilePath, ExitCode.ToString(), statusMessage);
                    Environment.Exit(ExitCode);
                    return;
                }
                #endregion
            }

            else if (eOpType == CEnumOperationType.EnumrateMailBox)
            {
                #region EnumeratingMailBox
                string strErrMsgEMailBox = string.Empty;
                CGetMailBox objCGetMailBox = new CGetMailBox();

                // Same flow as the users branch: a list and an error text by reference, then the
                // same empty-or-error test.
                List<CUserDetail> lstOfMailBoxes = objCGetMailBox.GetMailBoxUSer(strClientId, strClientSecret, strTenantId, ref strErrMsgEMailBox, strErrorFilePath);
                if (lstOfMailBoxes.Count <= 0 || !string.IsNullOrEmpty(strErrMsgEMailBox))
                {
                    CLogger.GetInstance().processInfoLog("retrieving mailbox failed");
                    ExitCode = 0;
                    // A mailbox retrieval error text of "Error while retrieving MailBox" gives
                    // exit code 4; the users text gives 3.
                    ReturnExitCode(strErrMsgEMailBox, ref ExitCode);
                    CLogger.GetInstance().processInfoLog("process failed. Exit Code: " + ExitCode);
                    CLogger.GetInstance().UpdatestatusFile(strErrorFilePath, ExitCode.ToString(), ("Status: Failed\r\nStatus_Message: " + strErrMsgEMailBox));
                    Environment.Exit(ExitCode);
                    return;
                }
                else
                {
                    CWriteUserDetail objCCSVFileWriter = new CWriteUserDetail();
                    if (!objCCSVFileWriter.WriteCSVFile(lstOfMailBoxes, strDestinationPath, strErrorFilePath))
                    {
                        // Kept identical to the mailbox write string in ReturnExitCode so that
                        // this path exits with 5.
                        string ErrMsg = "Error while Writing MailBox details in destination file";
                        CLogger.GetInstance().processInfoLog("Error while Writing MailBox details in destination file" + "\n" + "retrieving mailbox failed");
                        ExitCode = 0;
                        ReturnExitCode(ErrMsg, ref ExitCode);
                        CLogger.GetInstance().UpdatestatusFile(strErrorFilePath, ExitCode.ToString(), ("Status: Failed\r\nStatus_Message: " + ErrMsg));
                        CLogger.GetInstance().processInfoLog("process failed. Exit Code: " + ExitCode);
                        Environment.Exit(ExitCode);
                        return;
                    }
                    ExitCode = 0;
                    string statusMessage = "Status: Sucess\r\nStatus_Message:";
                    CLogger.GetInstance().processInfoLog("retrieving mailbox done");
                    CLogger.GetInstance().processInfoLog("process Completed. Exit Code: " + ExitCode);
                    CLogger.GetInstance().UpdatestatusFile(strErrorFilePath, ExitCode.ToString(), statusMessage);
                    Environment.Exit(ExitCode);
                    return;
                }
                #endregion
            }
            else if (eOpType == CEnumOperationType.EnumrateGroupMailBox)
            {
                #region EnumeratingGroupMailBox
                string strErrMsgGroupMBox = string.Empty;
                CGetGroupMailbox objCGetGroupMailbox = new CGetGroupMailbox();
                // The group call takes tenant id, client id and secret in that order, unlike the
                // two calls above.
                List<CGroupDetail> lstGrpMailBoxes = objCGetGroupMailbox.GetGroupMailbox(strTenantId, strClientId, strClientSecret, ref strErrMsgGroupMBox, strErrorFilePath);

                if (lstGrpMailBoxes.Count <= 0 || !string.IsNullOrEmpty(strErrMsgGroupMBox))
                {
                    CLogger.GetInstance().processInfoLog("retrieving group mailbox failed");
                    ExitCode = 0;
                    // "Error while retrieving Group MailBox" gives exit code 7 here; other texts
                    // map as in ReturnExitCode.
                    ReturnExitCode(strErrMsgGroupMBox, ref ExitCode);
                    CLogger.GetInstance().processInfoLog("process failed. Exit Code: " + ExitCode);
                    CLogger.GetInstance().UpdatestatusFile(strErrorFilePath, ExitCode.ToString(), ("Status: Failed\r\nStatus_Message: " + strErrMsgGroupMBox));
                    Environment.Exit(ExitCode);
                    return;
                }
                else
                {
                    CWriteUserDetail objCCSVFileWriter = new CWriteUserDetail();
                     
                    // Group details are a separate list type, so they go through WriteGroupCSVFile
                    // rather than WriteCSVFile.
                    if (!objCCSVFileWriter.WriteGroupCSVFile(lstGrpMailBoxes, strDestinationPath, strErrorFilePath))
                    {
                        // Must match the group write string in ReturnExitCode exactly, or the exit
                        // code becomes 8 instead of 5.
                        string ErrMsg = "Error while Writing group MailBox details in destination file";
                        CLogger.GetInstance().processInfoLog("Error while Writing group MailBox details in destination file" + "\n" + "retrieving mailbox failed");
                        ExitCode = 0;
                        ReturnExitCode(ErrMsg, ref ExitCode);
                        CLogger.GetInstance().UpdatestatusFile(strErrorFilePath, ExitCode.ToString(), ("Status: Failed\r\nStatus_Message: " + ErrMsg));
                        CLogger.GetInstance().processInfoLog("process failed. Exit Code: " + ExitCode);
                        Environment.Exit(ExitCode);
                        return;
                    }
                    ExitCode = 0;
                    string statusMessage = "Status: Sucess\r\nStatus_Message:";
                    CLogger.GetInstance().processInfoLog("retrieving group mailbox done");
                    CLogger.GetInstance().processInfoLog("process Completed. Exit Code: " + ExitCode);
                    CLogger.GetInstance().UpdatestatusFile(strErrorFilePath, ExitCode.ToString(), statusMessage);
                    Environment.Exit(ExitCode);
                    return;
                }
                #endregion
            }
            else
            {
                // Only MigrateMessage (3) reaches this branch, because Validateargs rejected every
                // other value. It exits with 6 and writes the failure to the status file.
                string strErrMsg = "Invalid type of Operation";
                ExitCode = 0;
                ReturnExitCode(strErrMsg, ref ExitCode);
                CLogger.GetInstance().UpdatestatusFile(strErrorFilePath, ExitCode.ToString(), ("Status: Failed\r\nStatus_Message: " + strErrMsg));
                Environment.Exit(ExitCode);
            }

        }

        /// <summary>
        /// Turns a known failure text into an exit code by exact, case-sensitive comparison, so
        /// spellings such as "Orgnization" must match the callers' text character for character.
        /// Every branch assigns ExitCode, so the value passed in never survives.
        /// </summary>
        public static void ReturnExitCode(string strErrorMessage, ref int ExitCode)
        {
            try
            {
                // Codes 1 to 7 each stand for one known text; the order of the tests does not
                // matter because the texts are all distinct.
                if (strErrorMessage == "Less arguments")
                {
                    ExitCode = 1;
                }
                else if (strErrorMessage == "Error while getting access token")
                {
                    ExitCode = 2;
                }
                else if (strErrorMessage == "Error while retrieving Users of Orgnization")
                {
                    ExitCode = 3;
                }
                else if (strErrorMessage == "Error while retrieving MailBox")
                {
                    ExitCode = 4;
                }
                else if (strErrorMessage == "Error while Writing MailBox details in destination file" || strErrorMessage == "Error while Writing User details in destination file" || strErrorMessage == "Error while Writing group MailBox details in destination file")
                {
                    ExitCode = 5;
                }
                else if (strErrorMessage == "Invalid type of Operation")
                {
                    ExitCode = 6;
                }
                else if (strErrorMessage == "Error while retrieving Group MailBox")
                {
                    ExitCode = 7;
                }
                else
                {
                    // Any text not listed, including an empty one, gives 8.
                    ExitCode = 8;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks the arguments in order and stops at the first empty one, or at an operation that
        /// is not a number from 0 to 3 (exit code 6). For an empty argument the shared "Less
        /// arguments" text is set first so that ReturnExitCode yields 1. The message is then
        /// replaced with a readable prompt for the user. strUserId is not checked here.
        /// </summary>
        public static void Validateargs(string strTenantId, string strClientId, string strClientSecret, string strUserId, string strOperationType, string strDestinationPath, string strErrorFilePath, ref int ExitCode, ref string strErrorMessage)
        {
            // Checks run in a fixed order and stop at the first failure. For example, a bad
            // operation type together with an empty destination path gives exit code 6, not 1.
            try
            {
                if (string.IsNullOrEmpty(strTenantId))
                {
                    strErrorMessage = "Less arguments";
                    ReturnExitCode(strErrorMessage, ref ExitCode);
                    strErrorMessage = "Please give Tenant Id";
                    return;
                }
                else if (string.IsNullOrEmpty(strClientId))
                {
                    strErrorMessage = "Less arguments";
                    ReturnExitCode(strErrorMessage, ref ExitCode);
                    strErrorMessage = "Please give Client Id";
                    return;
                }
                else if (string.IsNullOrEmpty(strClientSecret))
                {
                    strErrorMessage = "Less arguments";
                    ReturnExitCode(strErrorMessage, ref ExitCode);
                    strErrorMessage = "Please give Client Secret";
                    return;
                }
                else if (!int.TryParse(strOperationType, out int iRetValue) || iRetValue < (int)CEnumOperationType.EnumrateUsers || iRetValue > (int)CEnumOperationType.MigrateMessage)
                {
                    // ExitCode is set directly here, so it does not depend on a message string;
                    // the readable prompt is the only text returned.
                    ExitCode = 6;
                    strErrorMessage = "Please give Correct OperationType";
                    return;
                }
                else if (string.IsNullOrEmpty(strDestinationPath))
                {
                    strErrorMessage = "Less arguments";
                    ReturnExitCode(strErrorMessage, ref ExitCode);
                    strErrorMessage = "Please give Destination file Path";
                    return;
                }
                else if (string.IsNullOrEmpty(strErrorFilePath))
                {
                    strErrorMessage = "Less arguments";
                    ReturnExitCode(strErrorMessage, ref ExitCode);
                    strErrorMessage = "Please give status file Path";
                    return;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps the operation argument to the enum. An unrecognised value quietly returns
        /// EnumrateUsers rather than failing; Validateargs rejects such values before this.
        /// </summary>
        public static CEnumOperationType GetOperationType(string strOperationType)
        {
            // Starting with EnumrateUsers means any text other than "0" to "3" falls through to
            // that value.
            CEnumOperationType eOpeType = CEnumOperationType.EnumrateUsers;
            try
            {
                #region GetOR
                // Matching is on the exact strings, not on a parsed number.
                if (strOperationType == "0")
                    eOpeType = CEnumOperationType.EnumrateUsers;

                else if (strOperationType == "1")
                    eOpeType = CEnumOperationType.EnumrateMailBox;

                else if (strOperationType == "2")
                    eOpeType = CEnumOperationType.EnumrateGroupMailBox;

                else if (strOperationType == "3")
                    eOpeType = CEnumOperationType.MigrateMessage;
                return eOpeType;
                #endregion
            }
            catch (Exception ex)
            {
                // Builds one error text from the outer exception and each inner one, joined
                // without separators, then appends "StackTrace" and the outer stack trace. For an
                // outer "A" with inner "B", the log gets "AB" followed by "StackTrace" and the
                // trace.
                string strErrorMessage = ex.Message;
                // The outer exception is kept because the loop moves ex down the inner chain, and
                // its stack trace is the one logged.
                Exception outerException = ex;
                while (ex.InnerException != null)
                {
                    strErrorMessage += ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strErrorMessage = strErrorMessage + "StackTrace" + outerException.StackTrace;
                CLogger.GetInstance().WriteErrorLog(strErrorMessage);
            }
            
            // Reached only after the catch, so a failure while mapping still returns the initial
            // EnumrateUsers value.
            return eOpeType;
        }
    }
}
