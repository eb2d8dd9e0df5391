/*
 * Holds one attachment as a JSON object; two OData annotation keys map onto ordinary properties,
 * and contentBytes carries the attachment data as a string.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class Attachments
    {

        /// <summary>
        /// The JSON key starts with "@" and contains a dot, which no C# name can hold, so this
        /// attribute binds it explicitly.
        /// </summary>
        [JsonProperty("@odata.type")]
        public string odataType { get; set; }
        [JsonProperty("@odata.mediaContentType")]
        public string odatamediaContentType { get; set; }

        public string contentId { get; set; }
        public string name { get; set; }
        public bool isInline { get; set; }
        public string lastModifiedDateTime { get; set; }
        public string contentType { get; set; }
        public string contentBytes { get; set; }
    }
}
