namespace O365GraphHelper
{
    /// <summary>
    /// One mail folder of a user, filled from Graph's mailFolder JSON by CGetMailFolders and
    /// CCreateMailFolder.
    /// </summary>
    public class CMailFolderDetail
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string ParentFolderId { get; set; }
        public int ChildFolderCount { get; set; }
        public int UnreadItemCount { get; set; }
        public int TotalItemCount { get; set; }
        public long SizeInBytes { get; set; }
        public bool IsHidden { get; set; }
    }
}
