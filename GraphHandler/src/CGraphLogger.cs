/*
 * Writes plain-text logs for the process: one migration log, error logs, opt-in debug logs and
 * per-session error logs under the executable's Setting tree. GetInstance lazily builds one
 * instance whose constructor fixes the Log folder, a timestamp used in every run-scoped file name,
 * and an empty migration log file. Error-log methods build a target path and hand a formatted line
 * to WriteMessage, which adds a header to an empty file. Migration writes and WriteMessage take
 * one static lock; the debug writers take none. Every public writer except the one-parameter
 * WriteDebugLog catches and discards its own exceptions.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;


namespace GraphHandler
{
    /// <summary>
    /// Process-wide logger, reached through GetInstance. All files live under a "Log" folder beside
    /// the executable and share one timestamp chosen at first use.
    /// </summary>
    public class CGraphLogger
    {
        /// <summary>
        /// Static, so one lock covers every write through it; an error-log write and a
        /// migration-log write therefore wait on each other.
        /// </summary>
        private static readonly object m_LockMigrationFile = new object();
        /// <summary>
        /// Holds the folder path first and the full file path only once the constructor reaches the
        /// final Combine. If construction fails earlier, it stays null, GetMigrationLogFilePath
        /// returns null and the migration writers fail silently.
        /// </summary>
        private static string m_strMigrationLogFile;
        private static CGraphLogger LogInstance = null;
        /// <summary>
        /// Stays empty if the constructor fails before setting it, so error and debug paths then
        /// resolve relative to the working directory.
        /// </summary>
        private string m_strFilePath = string.Empty;
        private string m_strDateTimeStamp = string.Empty;
        /// <summary>
        /// Recomputed from the stream length on every WriteMessage call, so it carries nothing from
        /// one file or call to the next.
        /// </summary>
        private bool isHeaderCreatedForErrorLog;

        /// <summary>
        /// Exceptions are discarded, so GetInstance still returns an instance even when folders or
        /// the migration file could not be created.
        /// </summary>
        private CGraphLogger()
        {
            try
            {
                // Separators are replaced so the timestamp can go in a file name. The format
                // follows the current culture, so other characters may stay.
                m_strDateTimeStamp = DateTime.Now.ToString().Replace("/", "-").Replace(":", "_");
                m_strFilePath = Path.GetDirectoryName(Application.ExecutablePath);
                m_strFilePath = Path.Combine(m_strFilePath, "Log");

                if (!Directory.Exists(m_strFilePath))
                {
                    Directory.CreateDirectory(m_strFilePath);
                }

                m_strMigrationLogFile = Path.Combine(m_strFilePath, "Migration_LogForGraphHandler");

                if (!Directory.Exists(m_strMigrationLogFile))
                {
                    Directory.CreateDirectory(m_strMigrationLogFile);
                }

                // The file sits in a folder of the same base name, with the timestamp and ".txt"
                // appended to that name. Later writes append to it for the rest of the run.
                m_strMigrationLogFile = Path.Combine(m_strMigrationLogFile, "Migration_LogForGraphHandler" + m_strDateTimeStamp + ".txt");

                // Creates or truncates the migration log up front so it exists even before the
                // first entry.
                File.Create(m_strMigrationLogFile).Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The check and creation run inside the lock, so two threads calling at once get the same
        /// instance.
        /// </summary>
        public static CGraphLogger GetInstance()
        {
            try
            {
                // The same lock also guards migration log writes; creation and those writes never
                // run at once.
                lock (m_LockMigrationFile)
                {
                    if (LogInstance == null)
                    {
                        LogInstance = new CGraphLogger();
                    }
                }
                return LogInstance;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void WriteErrorLog(string message, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            try
            {
                string ErrorLogFilePath = Path.Combine(m_strFilePath, "ErrorLog");

                if (!Directory.Exists(ErrorLogFilePath))
                {
                    Directory.CreateDirectory(ErrorLogFilePath);
                }

                // The timestamp is fixed per instance, so every error in one run lands in the same
                // file.
                string strFileName = Path.Combine(ErrorLogFilePath, "ErrorLog_" + m_strDateTimeStamp + ".txt");

                WriteMessage(strFileName, string.Format("[{0}] [{1}_{2}({3})]  [{4}] ", DateTime.Now, Path.GetFileName(file), member, line, message));

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends one entry to strFile, first writing a two-line header if the file is empty.
        /// </summary>
        private void WriteMessage(string strFile, string strMessage)
        {
            try
            {
               StringBuilder strBuilder = new StringBuilder();

                strBuilder.AppendLine(strMessage);


                // StreamWriter in append mode creates a missing file, so its length is 0 and the
                // header goes in first.
                lock (m_LockMigrationFile)
                using (StreamWriter strWriter = new StreamWriter(strFile, true))
                {
                    // Each file gets the header when it is first written, while it is still empty.
                    isHeaderCreatedForErrorLog = strWriter.BaseStream.Length > 0;
                    if (!isHeaderCreatedForErrorLog)
                    {
                        strWriter.WriteLine("[Date Time] , [File Name & Method Name & Line Number] , [Error Message]");
                        strWriter.WriteLine("============================================================================");
                        isHeaderCreatedForErrorLog = true;
                    }


                    // The builder's AppendLine supplies the newline that ends the entry.
                    strWriter.Write(strBuilder.ToString());
                    strWriter.Flush();
                }
            }
            catch(Exception)
            {
            }
        }


        /// <summary>
        /// Without detail, the entry is one status line followed by one blank line. With detail,
        /// the status line is followed by the detail line and two blank lines, because the first
        /// WriteLine ends the status line.
        /// </summary>
        public void WriteMigrationLog(string source, string destination, string status, string errorDetail, DateTime dateTime)
        {
            try
            {
                lock (m_LockMigrationFile)
                {
                    // Append mode creates the file if it is missing. The lock serializes writers
                    // in this process only.
                    using (FileStream filestreamForMigration = new FileStream(m_strMigrationLogFile, FileMode.Append))
                    using (StreamWriter streamWriterForMigration = new StreamWriter(filestreamForMigration))
                    {
                        streamWriterForMigration.Write(string.Format("[{0}] , ", dateTime));
                        streamWriterForMigration.Write("[" + source + "] , ");
                        streamWriterForMigration.Write("[" + destination + "] , ");
                        streamWriterForMigration.Write("[" + status + "]");
                        // Only the exact empty string skips the detail line; a null errorDetail still
                        // writes it.
                        if (errorDetail != "")
                        {
                            streamWriterForMigration.WriteLine();
                            streamWriterForMigration.WriteLine("[ Error Detail : " + errorDetail + " ]");
                        }
                        streamWriterForMigration.WriteLine();
                        streamWriterForMigration.WriteLine();
                        streamWriterForMigration.Close();
                        filestreamForMigration.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the full file path, not the folder, once construction succeeded.
        /// </summary>
        public string GetMigrationLogFilePath()
        {
            return m_strMigrationLogFile;
        }

        /// <summary>
        /// This overload and the one below take the migration lock too.
        /// </summary>
        public void WriteMigrationLog(DateTime dateTime, string message)
        {
            try
            {
                lock (m_LockMigrationFile)
                using (StreamWriter strWriter = new StreamWriter(m_strMigrationLogFile, true))
                {
                    // No separator follows the bracket, so "Started" gives "[<dateTime>]Started".
                    strWriter.Write(string.Format("[{0}]", dateTime));
                    strWriter.Write(message);
                    strWriter.WriteLine();
                    strWriter.Flush();
                }
            }
            catch (Exception)
            {
            }
        }

        public void WriteMigrationLog(string message)
        {
            try
            {
                lock (m_LockMigrationFile)
                using (StreamWriter strWriter = new StreamWriter(m_strMigrationLogFile, true))
                {
                    // Writes the message unchanged and ends the line; no timestamp is added.
                    strWriter.Write(message);
                    strWriter.WriteLine();
                    strWriter.Flush();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This overload has no try block and takes no lock, so an I/O failure while opening or
        /// writing the file reaches the caller.
        /// </summary>
        public void WriteDebugLog(string strMessage)
        {
            string sFilePath = Path.Combine(m_strFilePath, "Debug_Log");

            // Debug logging is opt-in: nothing is written unless a "Debug_Log" folder already
            // exists under the log folder.
            if (!Directory.Exists(sFilePath))
            {
                return;
            }
            // Uses the run timestamp, so each run gets one debug file, appended to by every call.
            sFilePath = Path.Combine(sFilePath, "Debug_Log_" + m_strDateTimeStamp + ".txt");
            using (FileStream fsGlobalLog = new FileStream(sFilePath, FileMode.Append))
            {
                using (StreamWriter swGlobalLog = new StreamWriter(fsGlobalLog))
                {
                    // Stamps with the current time in the culture's default format.
                    swGlobalLog.WriteLine(DateTime.Now.ToString() + " " + strMessage);
                }
            }
        }

        /// <summary>
        /// Calls that pass only a string resolve to the one-parameter overload above; this one runs
        /// only when option is given. Like the other logs, it keeps its I/O errors to itself.
        /// </summary>
        public void WriteDebugLog(string strMessage, int option = 1)
        {
            try
            {
                // A fixed file in the root of drive D, outside the Log folder. If the drive is
                // missing or not writable, the catch discards the failure and nothing is logged.
                string sFilePath = Path.Combine(@"D:\", "GUIDEBUG.txt");

                using (FileStream fsGlobalLog = new FileStream(sFilePath, FileMode.Append))
                {
                    using (StreamWriter swGlobalLog = new StreamWriter(fsGlobalLog))
                    {
                        swGlobalLog.WriteLine(DateTime.Now.ToString() + " " + strMessage);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same line format and header as the other WriteErrorLog, but the target file has no run
        /// timestamp, so later runs for the same session keep appending to it.
        /// </summary>
        public void WriteErrorLog(string message, string strProjectGuid, string strJobGuid, string strSessionId, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            try
            {
                string sFilePath = Path.GetDirectoryName(Application.ExecutablePath);

                // Per-session error logs live under the executable's Setting tree, split by
                // project, job and session identifiers.
                sFilePath = Path.Combine(sFilePath
                    , "Setting", "ProjectData", "Project_" + strProjectGuid, "Job_" + strJobGuid,
                    "JobHistory", "SessionHistory", "Session_" + strSessionId);
                sFilePath = Path.Combine(sFilePath, "ErrorLog.txt");

                // CreateDirectory also creates any missing parent folders, so the whole project,
                // job and session chain appears on first use.
                if (!Directory.Exists(Path.GetDirectoryName(sFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(sFilePath));
                }

                WriteMessage(sFilePath, string.Format("[{0}] [{1}_{2}({3})]  [{4}] ", DateTime.Now, Path.GetFileName(file), member, line, message));

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Differs from the session WriteErrorLog only in the file name. Both go through
        /// WriteMessage, so each file gets its own header and shares the same lock.
        /// </summary>
        public void WriteErrorLogForDestination(string message, string strProjectGuid, string strJobGuid, string strSessionId, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            try
            {
                string sFilePath = Path.GetDirectoryName(Application.ExecutablePath);
                sFilePath = Path.Combine(sFilePath
                      , "Setting", "ProjectData", "Project_" + strProjectGuid, "Job_" + strJobGuid,
                      "JobHistory", "SessionHistory", "Session_" + strSessionId);


                sFilePath = Path.Combine(sFilePath, "ErrorLogForDestination.txt");

                if (!Directory.Exists(Path.GetDirectoryName(sFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(sFilePath));
                }
                WriteMessage(sFilePath, string.Format("[{0}] [{1}_{2}({3})]  [{4}] ", DateTime.Now, Path.GetFileName(file), member, line, message));

            }
            catch (Exception)
            {
            }
        }
    }
}
