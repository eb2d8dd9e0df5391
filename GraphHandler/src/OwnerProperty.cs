/*
 * Holds an owner's email address and display name as plain strings.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class OwnerProperty
    {
        public string address { get; set; }
        public string name { get; set; }
    }
}
