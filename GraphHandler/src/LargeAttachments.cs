/*
 * Nests large-attachment details under an AttachmentItem key, with a long size so files over 2 GB
 * fit.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class LargeAttachments
    {
        /// <summary>
        /// The JSON key must be AttachmentItem; the details object sits inside it.
        /// </summary>
        public LargeAttachmentsProperty AttachmentItem { get; set; }
    }
    public class LargeAttachmentsProperty
    {
        public string attachmentType { get; set; }
        public string name { get; set; }
        public long size { get; set; }
        public bool isInline { get; set; }
        public string contentId { get; set; }

    }
}
