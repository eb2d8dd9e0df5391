/*
 * Holds a flag's status as an untyped object, plus completed, due and start times.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class Flag
    {
        public object flagStatus { get; set; }
        public DTime completedDateTime { get; set; }
        public DTime dueDateTime { get; set; }
        public DTime startDateTime { get; set; }
    }
}
