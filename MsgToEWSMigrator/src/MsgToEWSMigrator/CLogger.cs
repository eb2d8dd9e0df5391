/*
 * Appends timestamped lines to log files beside the executing assembly, with one file per process
 * id and managed thread id so concurrent threads write to separate files. Write targets
 * MsgToExch_<pid>_<tid>.log in the assembly folder. WriteInfoLog first creates
 * Log\Info_Log\MsgToExch\ and writes Info_Log_P<pid>_T<tid>.log there. Any I/O error is swallowed,
 * so logging never throws into callers and a failed line is lost.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace MsgToEWSMigrator
{
    /// <summary>
    /// Logger handler
    /// </summary>
    class CLogger
    {
        public static void Write(string strLog)
        {
            try
            {
                string strAssemlyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // For process 1234 on managed thread 1 this gives MsgToExch_1234_1.log.
                string strLogFile = strAssemlyPath + "\\MsgToExch_" + System.Diagnostics.Process.GetCurrentProcess().Id + "_"+ Thread.CurrentThread.ManagedThreadId + ".log";

                // DateTime.Now.ToString formats the timestamp in the current culture.
                strLog = DateTime.Now.ToString() + ", " + strLog;
                // Append text to log file.
                using (StreamWriter sw = File.AppendText(strLogFile))
                {
                    sw.WriteLine(strLog);
                }
                
            }
            catch (Exception)
            {
            }
        }

        public static void WriteInfoLog(string strLog)
        {
            try
            {
                string strAssemlyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                strAssemlyPath = strAssemlyPath + "\\Log\\";
                strAssemlyPath += "Info_Log\\" + "MsgToExch\\" + "";
                Directory.CreateDirectory(strAssemlyPath);
                string strLogFile = strAssemlyPath + "Info_Log_" +"P"+ System.Diagnostics.Process.GetCurrentProcess().Id + "_"+"T"+Thread.CurrentThread.ManagedThreadId + ".log";

                strLog = DateTime.Now.ToString() + ", " + strLog;
                using (StreamWriter sw = File.AppendText(strLogFile))
                {
                    sw.WriteLine(strLog);
                }

            }
            catch (Exception)
            {
            }
        }
    }
}
