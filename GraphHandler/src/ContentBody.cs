/*
 * Holds a body's text together with the type of that content.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class ContentBody
    {
        public string content { get; set; }
        public string contentType { get; set; }
    }
}
