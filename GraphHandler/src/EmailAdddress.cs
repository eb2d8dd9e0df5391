/*
 * Holds an email address string and an optional display name.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class EmailAdddress
    {
        public string address { get; set; }
        public string name { get; set; }
    }
}
