/*
 * Process-wide static settings set from the command-line arguments and read by the status and
 * read-status code.
 */
namespace MsgToEWSGlobalData
{
    class CGlobalData
    {
        public static string m_strStatusFileName = "";
        public static string m_strMigSessionFolderPath = "";
        public static string m_strDuplicateItems = "";
    }
}
