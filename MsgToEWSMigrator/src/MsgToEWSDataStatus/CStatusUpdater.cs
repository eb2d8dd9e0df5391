/*
 * Appends progress lines to the status file named in CGlobalData and to a copy whose name has
 * ".log" added. Both writes happen while one named mutex built from the status path is held, so
 * writers using the same name cannot interleave lines. Any failure is logged through CLogger and
 * swallowed, so callers never see an exception.
 */
using MsgToEWSGlobalData;
using MsgToEWSMigrator;
using System;
using System.Threading;
using System.IO;

namespace MsgToEWSDataStatus
{
    /// <summary>
    /// Dump Status Updater
    /// </summary>
    class CStatusUpdater
    {
        public void UpdateStatus(string strStatusMsg)
        {
            try
            {
                string strStatusFileName = CGlobalData.m_strStatusFileName;
                string strLogFileName = CGlobalData.m_strStatusFileName + ".log";

                // A status path of C:\Run\status.txt gives the mutex
                // mut_kem_mig_status_C:_Run_status.txt. Its prefix differs from the read-status
                // mutex, so the two files are guarded separately.
                string strMutex = "mut_kem_mig_status_" + CGlobalData.m_strStatusFileName;
                strMutex = strMutex.Replace(@"\", "_");

                // Create a new mutex and specify a name.
                using (Mutex objWriteStatus = new Mutex(false, strMutex))
                {
                    objWriteStatus.WaitOne();
                    try
                    {
                        // Append text to txt file. .
                        using (StreamWriter sw = File.AppendText(strStatusFileName))
                        {
                            // If this append throws, the .log copy is not written, but the finally
                            // block still releases the mutex.
                            sw.WriteLine(strStatusMsg);
                        }

                        // Append text to log file.
                        using (StreamWriter sw = File.AppendText(strLogFileName))
                        {
                            sw.WriteLine(strStatusMsg);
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
                string strLog = "Exception: " + e.ToString() + "\n";
                CLogger.Write(strLog);
            }
        }

        /// <summary>
        /// Report that mssg item upload status.
        /// </summary>
        public void UpdateStatus(CFolderStatusInfo folderStatusInfo)
        {
            try
            {
                // Fields are written in the order row, processed, success, failed, completion. Row
                // 3 with 10 processed, 9 succeeded, 1 failed and status 0 gives "3, 10, 9, 1, 0".
                string strStatusInfo = folderStatusInfo.m_iRowIndex.ToString() + ", "
                                        + folderStatusInfo.m_iProcessedCount.ToString() + ", "
                                        + folderStatusInfo.m_iSuccessCount.ToString() + ", "
                                        + folderStatusInfo.m_iFailedCount.ToString() + ", "
                                        + folderStatusInfo.m_iCompletionStatus.ToString();

                UpdateStatus(strStatusInfo);
            }
            catch (Exception e)
            {
                string strLog = "Exception: " + e.ToString() + "\n";
                CLogger.Write(strLog);
            }
        }
    }
}
