/*
 * Keeps a SQLite file of internet message IDs for one user and one folder path, so callers can
 * tell whether a message was already recorded. The constructor turns the email address into a safe
 * directory name and builds the file path under the executable's DupDb\EDB folder. OpenDb opens
 * the file, creating it if missing, and CreateTable makes the table and index. IsMessageExist and
 * InsertMessageId then query and add IDs, and CloseDb ends the connection. CreateTable,
 * IsMessageExist and InsertMessageId each hold a named system mutex around their database work.
 * Failures are logged through CGraphLogger and reported by return value instead of being thrown.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Collections.Generic;

using System.Linq;

namespace GraphHandler
{
    public class CReadWriteDB
    {
        /// <summary>
        /// Records whether the current call actually owns the mutex, so the finally block releases
        /// it only then. Releasing a mutex the thread does not own throws.
        /// </summary>
        private bool m_bIsMutexAccuired;
        /// <summary>
        /// Set by OpenDb and used by every query method, so OpenDb must run first. Without it the
        /// null connection throws, and the catch only logs the error.
        /// </summary>
        private SQLiteConnection m_Connection;
        /// <summary>
        /// Opened by name, or created, at the start of each guarded call and disposed in its
        /// finally block. No handle is kept between calls.
        /// </summary>
        private Mutex m_MutexForMigrationDbFile;
        private string m_strPstId = string.Empty;
        private string m_DbFilePath = string.Empty;
        private string m_strFileName = string.Empty;
        private string m_strUserEmailId = string.Empty;

        /// <summary>
        /// Only computes the path and creates folders; the database is not opened until OpenDb is
        /// called.
        /// </summary>
        public CReadWriteDB(string UserEmailId, List<string> FolderNameList)
        {
            m_strUserEmailId = UserEmailId;

            // Must run before GetEDBDbPath, because the cleaned address becomes a directory name
            // in that path.
            ReplaceInvalidCharacters(ref m_strUserEmailId);
            GetEDBDbPath(FolderNameList);
        }
        private void GetEDBDbPath(List<string> FolderNameList)
        {
            try
            {
                string strDestFilePath = string.Empty;
                string strfileName = string.Empty;
                strDestFilePath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "DupDb", "EDB",
                    m_strUserEmailId);

                foreach (string folderName in FolderNameList)
                {
                    strDestFilePath = Path.Combine(strDestFilePath, folderName);
                    strfileName =  folderName;
                }


                // CreateDirectory also creates any missing parent directories in the chain.
                if (!Directory.Exists(strDestFilePath))
                {
                    Directory.CreateDirectory(strDestFilePath);
                }

                m_DbFilePath = Path.Combine(strDestFilePath, strfileName + "DupDb.db");
                // Paths of 260 characters or more get the \\?\ prefix, which lets Windows file
                // APIs go past the classic MAX_PATH limit.
                if (m_DbFilePath.Length >= 260)
                {
                    string prefix = @"\\?\";
                    m_DbFilePath = prefix + m_DbFilePath;
                }
            }
            catch (Exception ex)
            {
                string strErrorMessage = ex.Message;
                while (ex.InnerException != null)
                {
                    // Each inner message is added in turn. The stack trace logged is from the
                    // innermost exception.
                    ex = ex.InnerException;
                    strErrorMessage += ex.Message;
                }
                CGraphLogger.GetInstance().WriteErrorLog(string.Format(" {0} {1}  {2}", strErrorMessage, ex.StackTrace, DateTime.Now));
            }
        }

        private void ReplaceInvalidCharacters(ref string strUserEmailId)
        {
            try
            {
                // Every character that is invalid in a Windows file name becomes "_". For example,
                // "a:b|c" turns into "a_b_c".
                if (!string.IsNullOrEmpty(strUserEmailId))
                    strUserEmailId = Path.GetInvalidFileNameChars().Aggregate(strUserEmailId, (current, c) => current.Replace(c.ToString(), "_"));

            }
            catch (Exception ex)
            {
                string strErrorMessage = ex.Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    strErrorMessage += ex.Message;
                }
                CGraphLogger.GetInstance().WriteErrorLog(string.Format(" {0} {1}  {2}", strErrorMessage, ex.StackTrace, DateTime.Now));
            }
        }

        /// <summary>
        /// Returns true only if the file existed before opening and opened; opening a missing file
        /// creates it, and the caller should then call CreateTable.
        /// </summary>
        public bool OpenDb()
        {
            bool bOpened = false;
            try
            {
                // The existence check must come before Open, because opening a missing SQLite file
                // creates it and the check would then always pass.
                if (File.Exists(m_DbFilePath))
                    bOpened = true;
                m_Connection = new SQLiteConnection("Data Source=" +
                                                    m_DbFilePath);

                m_Connection.Open();
            }
            catch (Exception ex)
            {
                bOpened = false;
                string strErrorMessage = ex.Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    strErrorMessage += ex.Message;
                }
                CGraphLogger.GetInstance().WriteErrorLog(string.Format(" {0} {1}  {2}", strErrorMessage, ex.StackTrace, DateTime.Now));
            }
            return bOpened;
        }

        
        public bool IsMessageExist(string strInternetMessageId)
        {
            bool bIsExistInDb = false;

            try
            {
               
                // TryOpenExisting attaches to a mutex of this name that another thread or process
                // already created. Otherwise a new one is created, initially not owned.
                if (!Mutex.TryOpenExisting("MutexForMigrationDbFile_" + m_strFileName, out m_MutexForMigrationDbFile))
                    m_MutexForMigrationDbFile = new Mutex(false, "MutexForMigrationDbFile_" + m_strFileName);
                // WaitOne has no timeout, so this call blocks until every other holder of the same
                // name releases it.
                m_bIsMutexAccuired = m_MutexForMigrationDbFile.WaitOne();

                using (var sqlCommand = new SQLiteCommand("select [Source Item Internet Message Id] from SourceFolderMessages" +
                                                   " where [Source Item Internet Message Id] == @messageId",
                    m_Connection))
                {
                    // A null ID is searched as an empty string instead of binding a null
                    // parameter.
                    sqlCommand.Parameters.AddWithValue("@messageId", strInternetMessageId ?? string.Empty);
                    // Any returned row means the ID exists.
                    using (SQLiteDataReader reader = sqlCommand.ExecuteReader())
                        while (reader.Read())
                            bIsExistInDb = true;
                }
            }
            catch (Exception ex)
            {

                string strErrorMessage = ex.Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    strErrorMessage += ex.Message;
                }
                CGraphLogger.GetInstance().WriteErrorLog(string.Format(" {0} {1}  {2}", strErrorMessage, ex.StackTrace, DateTime.Now));
            }
            finally
            {
                // The flag is cleared before release so it does not carry over into the next
                // guarded call on this instance.
                if (m_bIsMutexAccuired)
                {
                    m_bIsMutexAccuired = false;
                    m_MutexForMigrationDbFile.ReleaseMutex();
                }
                // The handle is disposed after every call; the next call opens the mutex again by
                // name.
                m_MutexForMigrationDbFile?.Dispose();
            }
            return bIsExistInDb;
        }

        public bool InsertMessageId(string strInternetMessageId)
        {
            try
            {

                if (!Mutex.TryOpenExisting("MutexForMigrationDbFile_" + m_strFileName, out m_MutexForMigrationDbFile))
                    m_MutexForMigrationDbFile = new Mutex(false, "MutexForMigrationDbFile_" + m_strFileName);
                m_bIsMutexAccuired = m_MutexForMigrationDbFile.WaitOne();
                // A null or empty ID inserts nothing and falls through to return false; the mutex
                // is still released in the finally block.
                if (!(string.IsNullOrEmpty(strInternetMessageId)))
                {
                    // The table has one column and no unique constraint, so inserting the same ID
                    // twice stores two rows. IsMessageExist returns true either way.
                    var sqlCommand = new SQLiteCommand("INSERT INTO SourceFolderMessages" +
                                                       " VALUES (@messageId)", m_Connection);
                    sqlCommand.Parameters.AddWithValue("@messageId", strInternetMessageId);
                    sqlCommand.ExecuteNonQuery();
                    // Returning from inside try still runs the finally block, so the mutex is
                    // released on success too.
                    return true;
                }
               
            }
            catch (Exception ex)
            {
                string strErrorMessage = ex.Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    strErrorMessage += ex.Message;
                }
                CGraphLogger.GetInstance().WriteErrorLog(string.Format(" {0} {1}  {2}", strErrorMessage, ex.StackTrace, DateTime.Now));
            }
            finally
            {
                if (m_bIsMutexAccuired)
                {
                    m_bIsMutexAccuired = false;
                    m_MutexForMigrationDbFile.ReleaseMutex();
                }
                m_MutexForMigrationDbFile?.Dispose();
            }
            return false;
        }

        public bool CreateTable()
        {
            try
            {
                if (!Mutex.TryOpenExisting("MutexForMigrationDbFile_" + m_strFileName, out m_MutexForMigrationDbFile))
                    m_MutexForMigrationDbFile = new Mutex(false, "MutexForMigrationDbFile_" + m_strFileName);
                m_bIsMutexAccuired = m_MutexForMigrationDbFile.WaitOne();

                // SQLite does not enforce the declared varchar(50) length, so longer IDs are
                // stored whole.
                var sqlCommand =
                    new SQLiteCommand("Create table IF NOT EXISTS " +
                                      " SourceFolderMessages ([Source Item Internet Message Id] varchar(50))", m_Connection);
                sqlCommand.ExecuteNonQuery();
                // The index speeds up the equality lookup in IsMessageExist. SQLite identifiers
                // are case-insensitive, so "Source item" here names the same column as "Source
                // Item".
                sqlCommand =
                    new SQLiteCommand("Create index IF NOT EXISTS [Idx SourceFolderMessages] " +
                                      "on SourceFolderMessages ([Source item Internet Message Id]); ", m_Connection);
                sqlCommand.ExecuteNonQuery();
                // IF NOT EXISTS on both statements makes repeat calls on an existing file
                // harmless.
                return true;
            }
            catch (Exception ex)
            {
                string strErrorMessage = ex.Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    strErrorMessage += ex.Message;
                }
                CGraphLogger.GetInstance().WriteErrorLog(string.Format(" {0} {1}  {2}", strErrorMessage, ex.StackTrace, DateTime.Now));
            }
            finally
            {
                if (m_bIsMutexAccuired)
                {
                    m_bIsMutexAccuired = false;
                    m_MutexForMigrationDbFile.ReleaseMutex();
                }
                m_MutexForMigrationDbFile?.Dispose();
            }
            return false;
        }

        public void CloseDb()
        {
            try
            {
                // If OpenDb was never called the connection is null, and the resulting exception
                // is only logged.
                m_Connection.Close();
            }
            catch (Exception ex)
            {
                string strErrorMessage = ex.Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    strErrorMessage += ex.Message;
                }
                CGraphLogger.GetInstance().WriteErrorLog(string.Format(" {0} {1}  {2}", strErrorMessage, ex.StackTrace, DateTime.Now));
            }
        }
    }
}
