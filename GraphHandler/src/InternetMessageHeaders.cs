/*
 * Holds one message header as a name and value pair.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class InternetMessageHeaders
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
