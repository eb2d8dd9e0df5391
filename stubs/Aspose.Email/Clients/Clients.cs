// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespaces Aspose.Email.Clients, Aspose.Email.Clients.Exchange and
// Aspose.Email.Clients.Exchange.WebService (the EWS client; its SOAP work is in EwsSoapClient.cs).
using System.Collections.Generic;
using Aspose.Email.Clients.Exchange;

namespace Aspose.Email.Clients
{
    /// <summary>Credential carrying an OAuth access token in place of a password.</summary>
    public class OAuthNetworkCredential : System.Net.NetworkCredential
    {
        public OAuthNetworkCredential(string userName, string accessToken)
            : base(userName, accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; }
    }
}

namespace Aspose.Email.Clients.Exchange
{
    /// <summary>A folder on the Exchange server.</summary>
    public class ExchangeFolderInfo
    {
        public string Uri { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>Folder kinds (the older Aspose names the project uses, both Tasks and Task).</summary>
    public enum ExchangeFolderType
    {
        Mail,
        RssFeeds,
        Calendar,
        Contacts,
        QuickContacts,
        ImContactsList,
        DocumentLibraries,
        Journal,
        StickyNote,
        Tasks,
        Imap,
        Task,
    }

    /// <summary>URIs of a mailbox's well-known folders.</summary>
    public class ExchangeMailboxInfo
    {
        public string CalendarUri { get; set; }
        public string ContactsUri { get; set; }
        public string DeletedItemsUri { get; set; }
        public string DraftsUri { get; set; }
        public string InboxUri { get; set; }
        public string JournalUri { get; set; }
        public string SubmissionUri { get; set; }
        public string NotesUri { get; set; }
        public string OutboxUri { get; set; }
        public string RootUri { get; set; }
        public string SentItemsUri { get; set; }
        public string TasksUri { get; set; }
        public string JunkeMailsUri { get; set; }
    }
}

namespace Aspose.Email.Clients.Exchange.WebService
{
    /// <summary>Client for Exchange Web Services.</summary>
    public interface IEWSClient
    {
        ExchangeMailboxInfo MailboxInfo { get; }
        ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress);
        ExchangeFolderInfo GetFolderInfo(string folderUri);
        bool UseSlashAsFolderSeparator { get; set; }
        bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folderInfo);
        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName);
        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName, ExchangeFolderType folderType);
        string AppendMessage(string folderUri, MailMessage message);
        string AppendMessage(MailMessage message);
        IEnumerable<string> AppendMessages(string folderUri, IEnumerable<MailMessage> messages);
        string MoveItem(string itemUri, string destinationFolderUri);
        string CreateItem(string folderUri, Aspose.Email.Mapi.IMapiMessageItem item);
        void AddHeader(string name, string value);
    }

    /// <summary>Factory for IEWSClient.</summary>
    public static class EWSClient
    {
        /// <summary>
        /// A client of the EWS endpoint at mailboxUri (EwsSoapClient.cs). With an
        /// OAuthNetworkCredential the password is the bearer token and the user name the mailbox
        /// (sent as X-AnchorMailbox). It reads the mailbox's well-known folders at once, so a bad
        /// token or an unknown mailbox fails here with an ExchangeException.
        /// </summary>
        public static IEWSClient GetEWSClient(string mailboxUri, System.Net.ICredentials credentials)
        {
            if (string.IsNullOrEmpty(mailboxUri))
            {
                throw new System.ArgumentNullException(nameof(mailboxUri));
            }
            System.Net.NetworkCredential credential = credentials as System.Net.NetworkCredential
                ?? credentials?.GetCredential(new System.Uri(mailboxUri), "Bearer")
                ?? throw new System.ArgumentNullException(nameof(credentials));
            var client = new EwsSoapClient(mailboxUri, credential);
            ExchangeMailboxInfo info = client.MailboxInfo;
            return client;
        }
    }
}
