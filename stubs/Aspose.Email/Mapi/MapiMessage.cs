// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespace Aspose.Email.Mapi: MapiMessage, the shared item base, attachments, recipients, and
// the message enums. FromFile reads the .msg with OpenMcdf (MsgFile.cs), takes the HTML body
// (from PR_HTML or encapsulated in the compressed RTF) from MsgReader, and converts an RTF-only
// body to HTML with RtfPipe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Email.Mime;
using OpenMcdf;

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

        internal void CopyFrom(MapiMessageItemBase source)
        {
            Properties = source.Properties;
            Categories = source.Categories;
            Subject = source.Subject;
            Body = source.Body;
            BodyHtml = source.BodyHtml;
            BodyType = source.BodyType;
            Attachments = source.Attachments;
        }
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

        /// <summary>PR_MESSAGE_CLASS, e.g. "IPM.Note".</summary>
        internal string MessageClass => Properties.String(0x001A) ?? "IPM.Note";

        /// <summary>Reads an Outlook .msg file.</summary>
        public static MapiMessage FromFile(string fileName)
        {
            byte[] bytes = File.ReadAllBytes(fileName);
            var m = new MapiMessage();
            using (RootStorage root = RootStorage.Open(new MemoryStream(bytes), StorageModeFlags.None))
            {
                MsgFile.Read(root, m);
            }
            MapiPropertyCollection p = m.Properties;
            m.Subject = p.String(0x0037);                                   // PR_SUBJECT
            m.InternetMessageId = p.String(0x1035);                         // PR_INTERNET_MESSAGE_ID
            m.TransportMessageHeaders = p.String(0x007D);                   // PR_TRANSPORT_MESSAGE_HEADERS
            m.Flags = (MapiMessageFlags)Convert.ToInt32(p.Value(0x0E070003) ?? 0);            // PR_MESSAGE_FLAGS
            m.ReadReceiptRequested = Convert.ToBoolean(p.Value(0x0029000B) ?? false);        // PR_READ_RECEIPT_REQUESTED
            m.SenderName = p.String(0x0C1A);                                // PR_SENDER_NAME
            m.SenderSmtpAddress = p.String(0x5D01);                         // PR_SENDER_SMTP_ADDRESS
            if (m.SenderSmtpAddress == null && string.Equals(p.String(0x0C1E), "SMTP", StringComparison.OrdinalIgnoreCase))
            {
                m.SenderSmtpAddress = p.String(0x0C1F);                     // PR_SENDER_EMAIL_ADDRESS when its type is SMTP
            }
            m.Categories = p.Named(MsgFile.PS_PUBLIC_STRINGS, "Keywords") as string[] ?? new string[0];   // PidNameKeywords

            ParseHeaders(m.TransportMessageHeaders ?? string.Empty, m.Headers);

            // PR_BODY; the HTML body from PR_HTML or de-encapsulated from the compressed RTF
            // (MsgReader), else the RTF body converted to HTML (RtfPipe).
            m.Body = p.String(0x1000);
            string rtf;
            using (var reader = new MsgReader.Outlook.Storage.Message(new MemoryStream(bytes), FileAccess.Read, false))
            {
                m.BodyHtml = reader.BodyHtml;
                rtf = p.ContainsKey(0x10090102) ? reader.BodyRtf : null;   // PR_RTF_COMPRESSED
            }
            if (string.IsNullOrEmpty(m.BodyHtml) && !string.IsNullOrEmpty(rtf))
            {
                m.BodyHtml = RtfPipe.Rtf.ToHtml(rtf);
            }

            // PR_NATIVE_BODY_INFO names the body's format; without it, the compressed RTF tells
            // (\fromhtml, \fromtext), then the presence of PR_HTML.
            switch (Convert.ToInt32(p.Value(0x10160003) ?? 0))
            {
                case 1: m.BodyType = BodyContentType.PlainText; break;
                case 2: m.BodyType = BodyContentType.Rtf; break;
                case 3: m.BodyType = BodyContentType.Html; break;
                default:
                    m.BodyType = rtf != null && rtf.Contains("\\fromhtml") ? BodyContentType.Html
                        : rtf != null && !rtf.Contains("\\fromtext") ? BodyContentType.Rtf
                        : rtf == null && m.BodyHtml != null ? BodyContentType.Html
                        : BodyContentType.PlainText;
                    break;
            }
            return m;
        }

        /// <summary>
        /// Parses RFC 5322 header lines (folded lines unfolded) up to the first blank line after a
        /// header; lines that are not "Name: value" (e.g. Exchange's "Microsoft Mail Internet
        /// Headers Version 2.0") are skipped.
        /// </summary>
        private static void ParseHeaders(string text, HeaderCollection headers)
        {
            string name = null, value = null;
            foreach (string line in text.Replace("\r\n", "\n").Split('\n').Concat(new[] { string.Empty }))
            {
                if (name != null && line.Length > 0 && (line[0] == ' ' || line[0] == '\t'))
                {
                    value += " " + line.Trim();
                    continue;
                }
                if (name != null)
                {
                    headers.Add(name, value.Trim());
                    name = null;
                }
                if (line.Length == 0 && headers.Count > 0)
                {
                    break;
                }
                int colon = line.IndexOf(':');
                if (colon > 0 && line.IndexOf(' ', 0, colon) < 0)
                {
                    name = line.Substring(0, colon);
                    value = line.Substring(colon + 1);
                }
            }
        }

        /// <summary>Converts to a MIME message (see MailMessage.cs: ConvertAsTnef gives plain MIME too).</summary>
        public MailMessage ToMailMessage(MailConversionOptions options)
        {
            return MailMessage.FromMapi(this);
        }

        /// <summary>
        /// The typed item for the message class: MapiContact (IPM.Contact), MapiCalendar
        /// (IPM.Appointment, IPM.Schedule.Meeting), MapiTask (IPM.Task), each with subclasses;
        /// any other class gives the MapiMessage itself.
        /// </summary>
        public IMapiMessageItem ToMapiMessageItem()
        {
            string c = MessageClass;
            if (IsClass(c, "IPM.Contact"))
            {
                return MapiContact.From(this);
            }
            if (IsClass(c, "IPM.Appointment") || IsClass(c, "IPM.Schedule.Meeting"))
            {
                return MapiCalendar.From(this);
            }
            if (IsClass(c, "IPM.Task"))
            {
                return MapiTask.From(this);
            }
            return this;
        }

        private static bool IsClass(string messageClass, string baseClass)
        {
            return string.Equals(messageClass, baseClass, StringComparison.OrdinalIgnoreCase)
                || messageClass.StartsWith(baseClass + ".", StringComparison.OrdinalIgnoreCase);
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

    /// <summary>An attachment of a MAPI item. BinaryData is null for an embedded message or OLE object.</summary>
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

        /// <summary>PR_RECIPIENT_FLAGS (0x0002: the meeting organizer).</summary>
        internal int Flags { get; set; }
    }

    /// <summary>The recipients of a message.</summary>
    public class MapiRecipientCollection : List<MapiRecipient>
    {
    }
}
