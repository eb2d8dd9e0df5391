/*
 * Plain holder for a folder's name, type, mailbox id and row index, all kept as strings.
 */
namespace MsgToEWSMigrator
{
    public class CfolderDetails
    {
        public string FolderName { get; set; }
        public string FolderType { get; set; }
        public string UserMailBoxId { get; set; }
        public string RowIndex { get; set; }
    }
}
