/*
 * Wraps a "value" array of attachments, as returned by a list response.
 */
using Newtonsoft.Json;


using System.Collections.Generic;

namespace GraphHandler
{
    public class EventAttachments
    {
        public List<Attachments> value { get; set; }
    }

}
