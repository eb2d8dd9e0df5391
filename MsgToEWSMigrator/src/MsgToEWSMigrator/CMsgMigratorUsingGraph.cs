using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Email.Mapi;
using GraphHandler;
using MsgToEWSDataStatus;

namespace MsgToEWSMigrator
{
    /// <summary>
    /// Graph counterpart of the EWS path: the passes over the scanner's tree come from
    /// CMsgMigrationHandler and the depth-first walk from CMsgMigratorEx; only the migration of one
    /// folder differs, and every Graph call goes through GraphHandler.
    /// </summary>
    class CMsgMigratorUsingGraph : CMsgMigratorEx
    {
        // Minutes each Graph upload may take.
        private const int m_iUploadingTime = 10;

        private Credentials m_credentials = null;

        public CMsgMigratorUsingGraph()
        {
        }

        /// <summary>
        /// Returns false only when an exception escapes; folders that fail are logged and skipped.
        /// </summary>
        public bool StartMigration(Credentials credentials, string srcMsgFolderPath)
        {
            m_credentials = credentials;
            string strErrMsg = "";
            return new CMsgMigrationHandler().StartMigration(null, this, srcMsgFolderPath, "", ref strErrMsg);
        }

        /// <summary>
        /// The token is asked for again only once the expiry set by CGraphToken has passed.
        /// </summary>
        private string GetAccessToken(ref string strErrMsg)
        {
            if (string.IsNullOrEmpty(m_credentials.AcessToken) || DateTime.Now >= m_credentials.TokenExpireTime)
            {
                if (!new CGraphToken().GenrateGraphToken(m_credentials, ref strErrMsg))
                {
                    return "";
                }
            }
            return m_credentials.AcessToken;
        }

        protected override void MigrateFolder(string strSrcFolderName, CAccessParameters accessParameters)
        {
            if (CReadStatusHandler.GetInstance().GetReadStatus() == CReadStatusHandler.ReadStatus.READ_STATUS_CANCELED)
            {
                return;
            }

            CLogger.Write("Migrating using Graph");

            string strFolderName, strFolderType, strIsSystemOrRootFolder, strParentFolderName, strMailboxEmail, strRowIndex;
            if (!GetMailFolderInfo(strSrcFolderName, out strFolderName, out strFolderType, out strIsSystemOrRootFolder,
                out strParentFolderName, out strMailboxEmail, out strRowIndex))
            {
                CLogger.Write("Failed to get folder information.");
                return;
            }

            // The stored name is split at its first tag into parent and folder; the rest of the
            // tags stand as backslashes in the folder part.
            List<string> folderNameList = new List<string>();
            if ("" != strParentFolderName)
            {
                folderNameList.Add(strParentFolderName);
            }
            folderNameList.AddRange(strFolderName.Split(new string[] { "\\" }, StringSplitOptions.None));

            string strErrMsg = "";
            string strDestinationFolderName = "";
            string strFolderId = "";
            string strAccessToken = GetAccessToken(ref strErrMsg);
            string strType = strFolderType.Trim().ToLower();
            if ("" != strAccessToken)
            {
                if ("ipf.appointment" == strType)
                {
                    strFolderId = new CCalendar().GetCalenderFolderId(folderNameList, strAccessToken, strMailboxEmail, ref strDestinationFolderName, ref strErrMsg);
                }
                else if ("ipf.contact" == strType)
                {
                    strFolderId = new CContact().GetContactFolderId(strAccessToken, strMailboxEmail, folderNameList, ref strDestinationFolderName, ref strErrMsg);
                }
                else if ("ipf.task" == strType)
                {
                    strFolderId = new CTask().GetListFolderId(folderNameList, strAccessToken, strMailboxEmail, ref strDestinationFolderName, ref strErrMsg);
                }
                else
                {
                    strFolderId = new CEmail().GetMailFolderId(folderNameList, strAccessToken, strMailboxEmail, ref strDestinationFolderName, ref strErrMsg);
                }
            }

            if (string.IsNullOrEmpty(strFolderId))
            {
                CLogger.Write("Failed to get destination folder for [" + strSrcFolderName + "]: " + strErrMsg);
                return;
            }

            // The list is taken first, because files that arrive are deleted while it is walked.
            List<string> msgFiles = Directory.EnumerateFiles(strSrcFolderName, "*.msg", SearchOption.TopDirectoryOnly).ToList();

            CFolderStatusInfo folderStatusInfo = CMsgFolderDictionary.GetInstance().GetMsgFolderInfo(strSrcFolderName).m_folderStatusInfo;
            folderStatusInfo.m_iRowIndex = Convert.ToInt32(strRowIndex);

            CStatusUpdater statusUpdater = new CStatusUpdater();

            CReadWriteDB readWriteDB = null;
            if ("true" == (m_credentials.strDuplicateItems ?? "").ToLower())
            {
                readWriteDB = new CReadWriteDB(strMailboxEmail, folderNameList);
                readWriteDB.OpenDb();
                readWriteDB.CreateTable();
            }

            CLogger.Write("Folder Name: " + strSrcFolderName + ", Msg count: " + msgFiles.Count.ToString());

            foreach (string msgFile in msgFiles)
            {
                string strError = "";
                bool bResult = false;
                try
                {
                    MapiMessage msg = MapiMessage.FromFile(msgFile);
                    string strMessageId = msg.InternetMessageId;

                    // An item already recorded for this folder is not sent again.
                    if (readWriteDB != null && !string.IsNullOrEmpty(strMessageId) && readWriteDB.IsMessageExist(strMessageId))
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = CreateItem(strType, strMailboxEmail, strFolderId, msg, ref strError);
                        if (bResult && readWriteDB != null && !string.IsNullOrEmpty(strMessageId))
                        {
                            readWriteDB.InsertMessageId(strMessageId);
                        }
                    }

                    if (bResult)
                    {
                        DeleteMsgFile(msgFile);
                    }
                }
                catch (Exception e)
                {
                    bResult = false;
                    strError = strError + e.ToString();
                    CLogger.Write(e.ToString());
                }

                if (bResult)
                {
                    ++folderStatusInfo.m_iSuccessCount;
                }
                else
                {
                    ++folderStatusInfo.m_iFailedCount;
                }
                ++folderStatusInfo.m_iProcessedCount;
                statusUpdater.UpdateStatus(folderStatusInfo);
                CGraphLogger.GetInstance().WriteMigrationLog(msgFile, strDestinationFolderName, bResult ? "Success" : "Failed", strError, DateTime.Now);

                if (CReadStatusHandler.GetInstance().GetReadStatus() == CReadStatusHandler.ReadStatus.READ_STATUS_CANCELED)
                {
                    break;
                }
            }

            if (readWriteDB != null)
            {
                readWriteDB.CloseDb();
            }

            CLogger.Write(String.Format("Mail count: {0}, Failure count: [{1}]", msgFiles.Count, folderStatusInfo.m_iFailedCount));
            CLogger.Write("Completed Writing msg for folder [" + strSrcFolderName + "]");
        }

        /// <summary>
        /// The folder type picks the GraphHandler class; every type but appointments, contacts and
        /// tasks is sent as mail.
        /// </summary>
        private bool CreateItem(string strType, string strMailboxEmail, string strFolderId, MapiMessage msg, ref string strError)
        {
            string strAccessToken = GetAccessToken(ref strError);
            if ("" == strAccessToken)
            {
                return false;
            }

            if ("ipf.appointment" == strType)
            {
                return new CCalendar().CreateAppointment(strMailboxEmail, strAccessToken, strFolderId, (MapiCalendar)msg.ToMapiMessageItem(), m_iUploadingTime, ref strError);
            }
            if ("ipf.contact" == strType)
            {
                return new CContact().CreateContact(strMailboxEmail, strAccessToken, strFolderId, (MapiContact)msg.ToMapiMessageItem(), m_iUploadingTime, ref strError);
            }
            if ("ipf.task" == strType)
            {
                return new CTask().CreateTask(strMailboxEmail, strAccessToken, strFolderId, (MapiTask)msg.ToMapiMessageItem(), m_iUploadingTime, ref strError);
            }
            return new CEmail().CreateMail(strMailboxEmail, strAccessToken, strFolderId, msg, m_iUploadingTime, ref strError);
        }
    }
}
