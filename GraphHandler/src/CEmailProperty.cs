/*
 * Holds the fields of one mail message as public members, with every timestamp kept as a string
 * and nested parts held in types such as Recipient, ContentBody and Flag.
 */
using System.Collections.Generic;
using System.Linq;

namespace GraphHandler
{
    public class CEmailProperty
    {
        public ContentBody body { get; set; }
        /// <summary>
        /// categories is a public field rather than a property, so code that reflects over
        /// properties alone will not see it.
        /// </summary>
        public string[] categories;
        public List<Recipient> toRecipients { get; set; }
        public List<Recipient> ccRecipients { get; set; }
        public List<Recipient> bccRecipients { get; set; }
       
        public Recipient sender { get; set; }
        public Recipient from { get; set; }
        /// <summary>
        /// These four date-time values are stored as raw strings; nothing here parses them or
        /// checks their format.
        /// </summary>
        public string sentDateTime { get; set; }
        public string receivedDateTime { get; set; }
        public string lastModifiedDateTime { get; set; }
        public string createdDateTime { get; set; }
      
        public bool isRead { get; set; }
        public bool isDraft { get; set; }
        public bool isReadReceiptRequested { get; set; }
        public bool isDeliveryReceiptRequested { get; set; }
        public bool hasAttachments { get; set; }
        public string importance { get; set; }
        public string internetMessageId { get; set; }
        public List<InternetMessageHeaders> internetMessageHeaders { get; set; }
        public string subject { get; set; }

        public List<Attachments> attachments { get; set; }

        public List<SingleExtendedProperty> singleValueExtendedProperties { get; set; }
        public Flag flag { get; set; }
        /// <summary>
        /// Typed object, so whatever value is assigned is kept as given, with no conversion to a
        /// string.
        /// </summary>
        public object conversationId { get; set; }
    }
}
