/*
 * Holds one extended property as an id with a value of any JSON type.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class SingleExtendedProperty
    {
        public string id { get; set; }
        public object value { get; set; }
    }
}
