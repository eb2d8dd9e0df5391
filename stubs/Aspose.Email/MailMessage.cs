// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespace Aspose.Email: MailMessage, MsgLoadOptions. A MailMessage is a MIME message built with
// MimeKit from a MapiMessage. No package served here writes TNEF, so
// MailConversionOptions.ConvertAsTnef is accepted but ignored: every item (mail, appointment,
// contact, task) becomes plain MIME (headers, text and HTML bodies, attachments), without a
// winmail.dat part.
using System;
using System.IO;
using System.Linq;
using Aspose.Email.Mapi;
using MimeKit;

namespace Aspose.Email
{
    /// <summary>A mail message, as loaded from a .msg file or converted from a MapiMessage.</summary>
    public class MailMessage
    {
        private readonly MimeMessage mime;

        public MailMessage()
        {
            mime = new MimeMessage();
        }

        private MailMessage(MimeMessage mime, bool isDraft)
        {
            this.mime = mime;
            IsDraft = isDraft;
        }

        /// <summary>True when the message was never sent (MSGFLAG_UNSENT).</summary>
        public bool IsDraft { get; set; }

        /// <summary>Loads a .msg file as a MIME message.</summary>
        public static MailMessage Load(string filePath, MsgLoadOptions options)
        {
            return FromMapi(MapiMessage.FromFile(filePath));
        }

        /// <summary>Writes the message in MIME (RFC 5322) form.</summary>
        public void Save(Stream stream)
        {
            mime.WriteTo(stream);
        }

        internal static MailMessage FromMapi(MapiMessage m)
        {
            var mime = new MimeMessage();
            mime.Subject = m.Subject ?? string.Empty;
            if (m.SenderName != null || m.SenderSmtpAddress != null)
            {
                mime.From.Add(Mailbox(m.SenderName, m.SenderSmtpAddress));
            }
            foreach (MapiRecipient r in m.Recipients)
            {
                InternetAddressList list = r.RecipientType == MapiRecipientType.MAPI_CC ? mime.Cc
                    : r.RecipientType == MapiRecipientType.MAPI_BCC ? mime.Bcc : mime.To;
                list.Add(Mailbox(r.DisplayName, r.EmailAddress));
            }
            // PR_CLIENT_SUBMIT_TIME, else PR_MESSAGE_DELIVERY_TIME, else PR_CREATION_TIME.
            object date = m.Properties.Value(0x00390040) ?? m.Properties.Value(0x0E060040) ?? m.Properties.Value(0x30070040);
            if (date is DateTime d)
            {
                mime.Date = new DateTimeOffset(d);
            }
            if (!string.IsNullOrEmpty(m.InternetMessageId))
            {
                mime.MessageId = m.InternetMessageId.Trim('<', '>', ' ');
            }
            if (m.Categories.Length > 0)
            {
                mime.Headers.Add("Keywords", string.Join(", ", m.Categories));
            }

            var builder = new BodyBuilder { TextBody = m.Body };
            if (m.BodyType != BodyContentType.PlainText)
            {
                builder.HtmlBody = m.BodyHtml;
            }
            foreach (MapiAttachment a in m.Attachments.Where(a => a.BinaryData != null))
            {
                string name = a.LongFileName ?? a.FileName ?? a.DisplayName ?? "attachment";
                ContentType type = a.MimeTag != null && ContentType.TryParse(a.MimeTag, out ContentType parsed) ? parsed : new ContentType("application", "octet-stream");
                MimeEntity part = builder.Attachments.Add(name, a.BinaryData, type);
                part.ContentId = a.Properties.String(0x3712);   // PR_ATTACH_CONTENT_ID
            }
            mime.Body = builder.ToMessageBody();
            return new MailMessage(mime, m.Flags.HasFlag(MapiMessageFlags.MSGFLAG_UNSENT));
        }

        // An address MimeKit cannot take as an addr-spec keeps only its name.
        private static MailboxAddress Mailbox(string name, string address)
        {
            try
            {
                return new MailboxAddress(name, address ?? string.Empty);
            }
            catch (ParseException)
            {
                return new MailboxAddress(name ?? address, string.Empty);
            }
        }
    }

    /// <summary>Options for loading a .msg file into a MailMessage.</summary>
    public class MsgLoadOptions
    {
        public MsgLoadOptions()
        {
        }
    }
}
