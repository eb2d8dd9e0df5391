// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespace Aspose.Email.Mapi: MapiMessage, the shared item base, attachments, recipients, and
// the message enums.
using System.Collections.Generic;
using Aspose.Email.Mime;

namespace Aspose.Email.Mapi
{
    /// <summary>A MAPI item (message, calendar, task, contact), as returned by MapiMessage.ToMapiMessageItem.</summary>
    public interface IMapiMessageItem
    {
    }

    /// <summary>Members shared by MapiMessage, MapiCalendar, MapiTask and MapiContact.</summary>
    public abstract class MapiMessageItemBase : IMapiMessageItem
    {
        public MapiPropertyCollection Properties { get; set; } = new MapiPropertyCollection();
        public string[] Categories { get; set; } = new string[0];
        public string Subject { get; set; }
        public string Body { get; set; }
        public string BodyHtml { get; set; }
        public BodyContentType BodyType { get; set; }
        public MapiAttachmentCollection Attachments { get; set; } = new MapiAttachmentCollection();
    }

    /// <summary>A message read from an Outlook .msg file.</summary>
    public class MapiMessage : MapiMessageItemBase
    {
        public HeaderCollection Headers { get; set; } = new HeaderCollection();
        public string TransportMessageHeaders { get; set; }
        public string InternetMessageId { get; set; }
        public bool ReadReceiptRequested { get; set; }
        public MapiMessageFlags Flags { get; set; }
        public MapiRecipientCollection Recipients { get; set; } = new MapiRecipientCollection();
        public string SenderSmtpAddress { get; set; }
        public string SenderName { get; set; }

        /// <summary>Reads a .msg file. Not implemented yet (issue B).</summary>
        public static MapiMessage FromFile(string fileName)
        {
            throw new System.NotSupportedException("MapiMessage.FromFile is not implemented in the Aspose.Email stand-in yet (issue B).");
        }

        /// <summary>Converts to a MailMessage. Not implemented yet (issue B).</summary>
        public MailMessage ToMailMessage(MailConversionOptions options)
        {
            throw new System.NotSupportedException("MapiMessage.ToMailMessage is not implemented in the Aspose.Email stand-in yet (issue B).");
        }

        /// <summary>
        /// Returns the typed item (a MapiCalendar, MapiTask, ...) for this message. Not implemented yet (issue B).
        /// </summary>
        public IMapiMessageItem ToMapiMessageItem()
        {
            throw new System.NotSupportedException("MapiMessage.ToMapiMessageItem is not implemented in the Aspose.Email stand-in yet (issue B).");
        }
    }

    /// <summary>Options for MapiMessage.ToMailMessage.</summary>
    public class MailConversionOptions
    {
        public MailConversionOptions()
        {
        }

        public bool ConvertAsTnef { get; set; }
    }

    /// <summary>Format of an item's body.</summary>
    public enum BodyContentType
    {
        PlainText = 0,
        Html = 1,
        Rtf = 2,
    }

    /// <summary>PR_MESSAGE_FLAGS bits.</summary>
    [System.Flags]
    public enum MapiMessageFlags
    {
        MSGFLAG_READ = 0x0001,
        MSGFLAG_UNMODIFIED = 0x0002,
        MSGFLAG_SUBMIT = 0x0004,
        MSGFLAG_UNSENT = 0x0008,
        MSGFLAG_HASATTACH = 0x0010,
        MSGFLAG_FROMME = 0x0020,
        MSGFLAG_ASSOCIATED = 0x0040,
        MSGFLAG_RESEND = 0x0080,
        MSGFLAG_RN_PENDING = 0x0100,
        MSGFLAG_NRN_PENDING = 0x0200,
    }

    /// <summary>An attachment of a MAPI item.</summary>
    public class MapiAttachment
    {
        public byte[] BinaryData { get; set; }
        public string MimeTag { get; set; }
        public string FileName { get; set; }
        public string LongFileName { get; set; }
        public string DisplayName { get; set; }
        public MapiPropertyCollection Properties { get; set; } = new MapiPropertyCollection();
    }

    /// <summary>The attachments of a MAPI item.</summary>
    public class MapiAttachmentCollection : List<MapiAttachment>
    {
    }

    /// <summary>Recipient kind (PR_RECIPIENT_TYPE).</summary>
    public enum MapiRecipientType
    {
        MAPI_TO = 1,
        MAPI_CC = 2,
        MAPI_BCC = 3,
    }

    /// <summary>A recipient of a message or an attendee of an appointment.</summary>
    public class MapiRecipient
    {
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public MapiRecipientType RecipientType { get; set; }
    }

    /// <summary>The recipients of a message.</summary>
    public class MapiRecipientCollection : List<MapiRecipient>
    {
    }
}
