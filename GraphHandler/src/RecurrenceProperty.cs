/*
 * Groups a recurrence pattern and its range under pattern and range keys.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class RecurrenceProperty
    {
        public recurrencePattern pattern { get; set; }
        public recurrenceRange range { get; set; }
    }
}
