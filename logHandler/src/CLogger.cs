/*
 * Appends text to log files in a "Log" folder beside the running executable: one error log and one
 * process-info log, each named with the time the single shared instance was built. Callers get
 * that instance from GetInstance and then call the write methods. Each write method creates the
 * target folder if it is missing and passes the text to WriteMessage, which opens the file in
 * append mode on every call. UpdatestatusFile instead rewrites a status file so that an exit-code
 * line sits at the top. Every public method catches all exceptions, so a failed write gives the
 * caller no sign.
 */
using System;
using System.IO;
using System.Text;

namespace logHandler
{
    public class CLogger
    {
        string m_strErrorLogFilePath;
        string m_strProcessInfoLogFilePath;
        /// <summary>
        /// Stays null until the first GetInstance call.
        /// </summary>
        private static CLogger LogInstance = null;

        /// <summary>
        /// Both paths are fixed here for the object's lifetime. For an executable at
        /// C:\App\app.exe, the error log goes under C:\App\Log\ErrorLog and the process log under
        /// C:\App\Log\ProcessInfoLog.
        /// </summary>
        private CLogger()
        {
            m_strErrorLogFilePath = System.Windows.Forms.Application.ExecutablePath;
            m_strErrorLogFilePath = Path.GetDirectoryName(m_strErrorLogFilePath);
            m_strErrorLogFilePath = Path.Combine(m_strErrorLogFilePath, "Log");
            m_strErrorLogFilePath = Path.Combine(m_strErrorLogFilePath, "ErrorLog");
            
            
            // ToString uses the current culture's format. Slashes and colons are swapped out
            // because a Windows file name cannot contain them; spaces and other characters stay.
            String strDate = DateTime.Now.ToString();
            strDate = strDate.Replace("/", "-").Replace(":", "_");

            m_strErrorLogFilePath = Path.Combine(m_strErrorLogFilePath, "ErrorLog_" + strDate + ".txt");

            m_strProcessInfoLogFilePath = System.Windows.Forms.Application.ExecutablePath;
            m_strProcessInfoLogFilePath = Path.GetDirectoryName(m_strProcessInfoLogFilePath);
            m_strProcessInfoLogFilePath = Path.Combine(m_strProcessInfoLogFilePath, "Log");
            m_strProcessInfoLogFilePath = Path.Combine(m_strProcessInfoLogFilePath, "ProcessInfoLog");
            // The clock is read again here, not reused from strDate, so the two file names can
            // carry different times if a tick passes between the reads.
            m_strProcessInfoLogFilePath = Path.Combine(m_strProcessInfoLogFilePath, "proInfoLog_" + DateTime.Now.ToString().Replace("/", "-").Replace(":", "_") + ".txt");
        }
        public static CLogger GetInstance()
        {
            // Only the first call builds the object. Later calls return it, so every caller writes
            // to the same two files.
            if (LogInstance == null)
            {
                LogInstance = new CLogger();               
            }
            return LogInstance;
        }

        public void WriteErrorLog(string strMessage, [System.Runtime.CompilerServices.CallerFilePath] String file = "", [System.Runtime.CompilerServices.CallerMemberName] string member = "", [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(m_strErrorLogFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(m_strErrorLogFilePath));
                }
                WriteMessage(m_strErrorLogFilePath, string.Format("[{0}] [{1}_{2}({3})]  [{4}] ", DateTime.Now,  Path.GetFileName(file), member, line, strMessage));
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// The message is written unchanged to strPath. The caller-info parameters are accepted but
        /// never used in the output.
        /// </summary>
        public void WriteErrorInfoLog(string strMessage,string strPath, [System.Runtime.CompilerServices.CallerFilePath] String file = "", [System.Runtime.CompilerServices.CallerMemberName] string member = "", [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(strPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(strPath));
                }               

                WriteMessage(strPath, strMessage);
            }
            catch (Exception)
            {
            }

        }
        public void processInfoLog(string strMessage)
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(m_strProcessInfoLogFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(m_strProcessInfoLogFilePath));
                }
                WriteMessage(m_strProcessInfoLogFilePath, strMessage);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// AppendLine followed by WriteLine leaves two line breaks after each message, so a blank
        /// line separates entries. Append mode creates the file if it is absent.
        /// </summary>
        void WriteMessage(string strFile, string strMessage)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(strMessage);
                using (StreamWriter sw = new StreamWriter(strFile, true))
                {
                    sw.WriteLine(sb.ToString());
                    sw.Flush();
                }
            }
            catch (Exception)
            {
            }

        }
        public void UpdatestatusFile(string strPath, string ExitCode, string Message)
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(strPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(strPath));
                }
                // If the file exists, Message is ignored and "Exit_Code: X" is put above the old
                // contents. Repeated calls therefore stack exit-code lines at the top.
                if (File.Exists(strPath))
                {
                    string FileData = File.ReadAllText(strPath);
                   string strStatus = "Exit_Code: " + ExitCode + "\r\n" +FileData;
                    File.WriteAllText(strPath, strStatus);
                }
                else
                {
                    // A new file gets the exit-code line followed by Message.
                    string strStatus = "Exit_Code: " + ExitCode + "\r\n" + Message;

                    File.WriteAllText(strPath, strStatus);
                }
                
            }
            catch (Exception)
            {
            }

        }



    }
}
