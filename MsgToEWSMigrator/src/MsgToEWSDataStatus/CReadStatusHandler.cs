/*
 * Reports the read phase recorded in a ReadStatus.txt file inside the session folder named in
 * CGlobalData. Each GetReadStatus call re-reads that file under a named mutex and parses the first
 * readstatus line into the cached m_readStatus. When the file is missing, unreadable or holds no
 * recognized value, the cached value stays unchanged. Before the first successful read that value
 * is READ_STATUS_IN_PROGRESS, because that member is the enum's zero value. The single instance is
 * created lazily without a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using MsgToEWSMigrator;
using MsgToEWSGlobalData;

namespace MsgToEWSDataStatus
{
    /// <summary>
    /// Read Status Handler
    /// </summary>
    class CReadStatusHandler
    {
        public enum ReadStatus
        {
            READ_STATUS_IN_PROGRESS,
            READ_STATUS_COMPLETED,
            READ_STATUS_CANCELED
        };

        private CReadStatusHandler()
        {
        }

        private ReadStatus m_readStatus;

        static CReadStatusHandler m_Instance;

        public static CReadStatusHandler GetInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new CReadStatusHandler();
            }
            return m_Instance;
        }

        /// <summary>
        /// The bool result of the read is ignored, so callers only ever see the cached status.
        /// </summary>
        public CReadStatusHandler.ReadStatus GetReadStatus()
        {
            ReadMsgReadStatus();
            return m_readStatus;
        }

        private bool ReadMsgReadStatus()
        {
            string strDatasetFolder = CGlobalData.m_strMigSessionFolderPath;
            bool bResult = true;
            try
            {
                // Adds a trailing separator so the file name joins correctly. An empty folder path
                // makes Last throw, which lands in the catch and returns false.
                if (Path.DirectorySeparatorChar != strDatasetFolder.Last())
                {
                    strDatasetFolder += Path.DirectorySeparatorChar;
                }

                string strStatusFile = strDatasetFolder + "ReadStatus.txt";
                // For C:\Data\ReadStatus.txt the mutex name becomes mut_C:_Data_ReadStatus.txt.
                // The backslashes are replaced because Windows reserves a backslash in object
                // names for the Global and Local namespace prefixes.
                string strMutex = "mut_" + strStatusFile;
                strMutex = strMutex.Replace(@"\", "_");

                using (Mutex objWriteStatus = new Mutex(false, strMutex))
                {
                    // Waits without a timeout, so a holder that never releases the mutex blocks
                    // this thread.
                    objWriteStatus.WaitOne();
                    try
                    {
                        if (File.Exists(strStatusFile))
                        {
                            IEnumerable<string> strStatusInformations = File.ReadLines(strStatusFile);
                            ParseReadStatus(strStatusInformations, ref m_readStatus);
                        }
                    }
                    finally
                    {
                        objWriteStatus.ReleaseMutex();
                    }
                }
            }
            catch (Exception e)
            {
                bResult = false;
                CLogger.Write("Exception occured while reading the read status. Exception: " + e.ToString());
            }

            return bResult;
        }

        /// <summary>
        /// Lowercases each line and splits it at the first '='. For "ReadStatus=Completed" the
        /// lowered text puts '=' at index 10, giving key "readstatus" and value "completed". Spaces
        /// are not trimmed, so "readstatus = completed" does not match. Parsing stops at the first
        /// readstatus line even when its value is unrecognized, leaving readStatus unchanged.
        /// </summary>
        private void ParseReadStatus(IEnumerable<string> strStatusInformations, ref ReadStatus readStatus)
        {
            foreach (string strSummUpperCase in strStatusInformations)
            {
                string strSumm = strSummUpperCase.ToLower();
                int iIndex = strSumm.IndexOf('=');
                if (iIndex < 0)
                {
                    continue;
                }

                string strKey = strSumm.Remove(iIndex);
                string strValue = strSumm.Remove(0, iIndex + 1);

                if (strKey == "readstatus")
                {
                    if (strValue == "inprogress")
                    {
                        readStatus = ReadStatus.READ_STATUS_IN_PROGRESS;
                    }
                    else if (strValue == "completed")
                    {
                        readStatus = ReadStatus.READ_STATUS_COMPLETED;
                    }
                    else if (strValue == "canceled")
                    {
                        readStatus = ReadStatus.READ_STATUS_CANCELED;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Reading counts as pending until ReadStatus.txt exists; only the file's existence is
        /// checked, not its content. On an exception rbIsReadPending stays true and the method
        /// returns false.
        /// </summary>
        private bool IsReadPending(string strSrcFolderPath, ref bool rbIsReadPending)
        {
            bool bResult = true;
            rbIsReadPending = true;
            try
            {
                if (Path.DirectorySeparatorChar != strSrcFolderPath.Last())
                {
                    strSrcFolderPath += Path.DirectorySeparatorChar;
                }

                if (File.Exists(strSrcFolderPath + "ReadStatus.txt"))
                {
                    rbIsReadPending = false;
                }
            }
            catch (Exception e)
            {
                bResult = false;
                CLogger.Write("Exception occured while, validating read status. Exception: " + e.ToString());
            }

            return bResult;
        }
    }
}
