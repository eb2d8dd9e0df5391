/*
 * Writes user and group detail lists to disk: user lists as indented JSON in a fixed UserDetails
 * folder next to the executable, and user or group lists as three-column CSV files at a path the
 * caller gives. Each method creates the target folder when it is missing. On success it returns
 * true. On any exception it logs through the CLogger singleton and returns false instead of
 * rethrowing. The class holds no fields, so calls do not depend on each other or on their order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CsvHelper;
using Newtonsoft.Json;
using O365GraphHelper;

namespace DataWriting
{
    public class CWriteUserDetail
    {

        /// <summary>
        /// Serializes the whole list in one step and writes it to UserDetails\UsersDetails.json
        /// beside the running executable.
        /// </summary>
        public bool WriteJsonFile(List<CUserDetail> lUserDetails)
        {
            try
            {
                string _serializedString = JsonConvert.SerializeObject(lUserDetails, Formatting.Indented);

                if (!Directory.Exists(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), 
                    @"UserDetails")))
                {
                    Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),
                    @"UserDetails"));
                }

                // WriteAllText replaces any earlier UsersDetails.json, so only the most recent
                // call's list is kept.
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),
                    @"UserDetails", @"UsersDetails.json"), _serializedString);
                return true;
            }
            catch (Exception ex)
            {
                // The stack trace is captured before the loop, so it belongs to the outermost
                // exception.
                string strEx = ex.Message;
                string strStackTrace = ex.StackTrace;
                // Inner messages are appended with no separator: an outer "A" wrapping an inner
                // "B" logs "AB" followed by "StackTrace" and the outer trace.
                while (ex.InnerException != null)
                {
                    strEx = strEx + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strEx = strEx + "StackTrace" + strStackTrace;
                logHandler.CLogger.GetInstance().WriteErrorLog(strEx);
            }
            return false;
        }

        /// <summary>
        /// Writes one CSV row per user to strDestinationPath, and on failure also writes the error
        /// to strErrorFilePath.
        /// </summary>
        public bool WriteCSVFile(List<CUserDetail> lUserDetails, string strDestinationPath,string strErrorFilePath)
        {
            try
            {

                if (!Directory.Exists(Path.GetDirectoryName(strDestinationPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(strDestinationPath));
                }

                // The StreamWriter replaces any existing file at the destination. The false
                // argument means the CsvWriter does not leave the writer open, so disposing it
                // closes the file.
                using (var writer = new StreamWriter(strDestinationPath))
                using (var csv = new CsvWriter(writer, System.Globalization.CultureInfo.InvariantCulture, false))
                {

                    // Fields are written directly and no header row is written. Each row is id,
                    // UserPrincipalName, DisplayName, and an empty list produces an empty file.
                    foreach (var _UserDetail in lUserDetails)
                    {
                        csv.WriteField(_UserDetail.id);
                        csv.WriteField(_UserDetail.UserPrincipalName);
                        csv.WriteField(_UserDetail.DisplayName);
                        csv.NextRecord();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // These two logs use only the top-level message, because ex has not yet been
                // walked down to its inner exceptions.
                logHandler.CLogger.GetInstance().processInfoLog("Error while writing details " + ex.Message);
                logHandler.CLogger.GetInstance().WriteErrorInfoLog("Error: while writing details \r\n" + ex.Message, strErrorFilePath);
                string strEx = ex.Message;
                string strStackTrace = ex.StackTrace;
                while (ex.InnerException != null)
                {
                    strEx = strEx + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strEx = strEx + "StackTrace" + strStackTrace;
                logHandler.CLogger.GetInstance().WriteErrorLog(strEx);
            }
            return false;
        }
        /// <summary>
        /// Follows the same steps as WriteCSVFile for groups, with columns id, mail and displayName
        /// in that order.
        /// </summary>
        public bool WriteGroupCSVFile(List<CGroupDetail> lGroupDetails, string strDestinationPath, string strErrorFilePath)
        {
            try
            {

                if (!Directory.Exists(Path.GetDirectoryName(strDestinationPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(strDestinationPath));
                }

                using (var writer = new StreamWriter(strDestinationPath))
                using (var csv = new CsvWriter(writer, System.Globalization.CultureInfo.InvariantCulture, false))
                {

                    foreach (var _GroupDetail in lGroupDetails)
                    {
                        csv.WriteField(_GroupDetail.id);
                        csv.WriteField(_GroupDetail.mail);
                        csv.WriteField(_GroupDetail.displayName);
                        csv.NextRecord();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The error goes to three places: the process log, the caller's error file, and
                // the error log with the full message chain.
                logHandler.CLogger.GetInstance().processInfoLog("Error while writing details " + ex.Message);
                logHandler.CLogger.GetInstance().WriteErrorInfoLog("Error: while writing details \r\n" + ex.Message, strErrorFilePath);
                string strEx = ex.Message;
                string strStackTrace = ex.StackTrace;
                while (ex.InnerException != null)
                {
                    strEx = strEx + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strEx = strEx + "StackTrace" + strStackTrace;
                logHandler.CLogger.GetInstance().WriteErrorLog(strEx);
            }
            return false;
        }

    }
}
