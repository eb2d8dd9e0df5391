/*
 * Holds a response string and the time it was given, both unparsed.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class ResposneStatus
    {
        public string response { get; set; }
        public string time { get; set; }
    }
}
