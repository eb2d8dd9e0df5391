/*
 * Pairs a date-time with its time zone; dateTime is typed object, not DateTime.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class DTime
    {
        public object dateTime { get; set; }
        public string timeZone { get; set; }

        
    }
}
