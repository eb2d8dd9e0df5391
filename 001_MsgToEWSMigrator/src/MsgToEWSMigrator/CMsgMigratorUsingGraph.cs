using GraphHandler;
using System;

namespace MsgToEWSMigrator
{
    /// <summary>
    /// Moves the scanner's tree of .msg files into a mailbox through Microsoft Graph.
    /// </summary>
    public class CMsgMigratorUsingGraph
    {
        public CMsgMigratorUsingGraph()
        {
        }

        public bool StartMigration(Credentials credentials, string srcMsgFolderPath)
        {
            throw new NotImplementedException();
        }
    }
}
