/*
 * Holds per-folder upload counters. CMsgFolderDictionary is a lazily created single instance that
 * maps a folder path to its CMsgFolderInfo. The first lookup of a path creates and stores a new
 * entry, and later lookups with the same path return that object, so its counters accumulate.
 * CStatusUpdater formats a CFolderStatusInfo into a status line.
 */
using System.Collections.Generic;

namespace MsgToEWSDataStatus
{
    /// <summary>
    /// All counters start at zero, and m_iRowIndex, having no initializer, also defaults to zero.
    /// </summary>
    public class CFolderStatusInfo
    {
        public int m_iRowIndex;
        public int m_iProcessedCount = 0;
        public int m_iSuccessCount = 0;
        public int m_iFailedCount = 0;
        public int m_iCompletionStatus = 0;
    }

    /// <summary>
    /// Message Folder Dictionary
    /// </summary>
    class CMsgFolderDictionary
    {
        private Dictionary<string, CMsgFolderInfo> m_dicMsgFolderInfo = new Dictionary<string, CMsgFolderInfo>();

        private static CMsgFolderDictionary m_instance = null;

        public static CMsgFolderDictionary GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new CMsgFolderDictionary();
            }
            return m_instance;
        }

        public CMsgFolderInfo GetMsgFolderInfo(string strFolderPath)
        {
            CMsgFolderInfo msgFolderInfo = null;
            // Keys are compared exactly and case-sensitively, so "C:\Mail" and "c:\mail\" get
            // separate entries.
            if (!m_dicMsgFolderInfo.TryGetValue(strFolderPath, out msgFolderInfo))
            {
                msgFolderInfo = new CMsgFolderInfo(strFolderPath);
                m_dicMsgFolderInfo.Add(strFolderPath, msgFolderInfo);
            }
            return msgFolderInfo;
        }
    }


    public class CMsgFolderInfo
    {
        private string m_strFolderPath = "";

        public CFolderStatusInfo m_folderStatusInfo = new CFolderStatusInfo();

        public CMsgFolderInfo(string strFolderPath)
        {
            m_strFolderPath = strFolderPath;
        }
    }
}
