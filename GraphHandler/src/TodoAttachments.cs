/*
 * Describes a file attachment for a task, with the content sent as a bytes string.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class TodoAttachments
    {
        public string name { get; set; }
        public string contentType { get; set; }
        public string contentBytes { get; set; }
        public int size { get; set; }
        /// <summary>
        /// This field is initialized, so every serialized instance carries this type tag unless it
        /// is reassigned.
        /// </summary>
        [JsonProperty("@odata.type")]
        public string odatatype = "#microsoft.graph.taskFileAttachment";

    }
}
