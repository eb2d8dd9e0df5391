/*
 * Drives a migration that runs while source files may still be read. StartMigration polls
 * CReadStatusHandler and, as long as the status is in progress, calls MigrateFolderWithHierachy
 * again with no pause between passes. A canceled status ends the run with true and no further
 * pass. A completed status gets one final pass so items written after the previous pass are picked
 * up. Exceptions are logged and returned as false, with the text in rstrErrMsg.
 */
using MsgToEWSDataStatus;
using System;
using System.IO;
using System.Linq;

namespace MsgToEWSMigrator
{
    class CMsgMigrationHandler
    {
        public bool StartMigration(CAccessParameters accessParameters, CMsgMigratorEx msgMigratorEx, string strSrcFolderPath, string strUserName, ref string rstrErrMsg)
        {
            bool bResult = true;
            try
            {
                CLogger.WriteInfoLog("Start Migration");
                // Each check re-reads ReadStatus.txt, so a missing file or a status stuck at in
                // progress keeps this loop running.
                while (CReadStatusHandler.GetInstance().GetReadStatus() == CReadStatusHandler.ReadStatus.READ_STATUS_IN_PROGRESS)
                {
                    // Migrate all the folders encountered during FS scan.
                    CLogger.WriteInfoLog("Attempting to Migrate Folder With Hierachy");
                    msgMigratorEx.MigrateFolderWithHierachy(strSrcFolderPath, accessParameters);
                }

                // The status is read again here, so a change between the loop exit and this check
                // is honored.
                if (CReadStatusHandler.GetInstance().GetReadStatus() == CReadStatusHandler.ReadStatus.READ_STATUS_CANCELED)
                {
                    CLogger.WriteInfoLog("End Migration");
                    return bResult;
                }

                CLogger.WriteInfoLog("Reading completed.");
                // Last writing cycle.

                CLogger.WriteInfoLog("Last writing cycle starting");
                msgMigratorEx.MigrateFolderWithHierachy(strSrcFolderPath, accessParameters);
                CLogger.WriteInfoLog("Last writing cycle completed");
            }
            catch (Exception e)
            {
                bResult = false;
                string strEx = e.ToString();
                rstrErrMsg = strEx;

                CLogger.Write("Exception occured in, start migration. Exception: " + e.ToString());
            }
            CLogger.WriteInfoLog("End Migration");
            return bResult;
        }

        /// <summary>
        /// Reading counts as pending until ReadStatus.txt exists in the source folder, and the
        /// file's content is not examined. An exception leaves rbIsReadPending true and returns
        /// false.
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
