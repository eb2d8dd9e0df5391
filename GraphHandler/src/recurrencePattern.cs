namespace GraphHandler
{
    /// <summary>
    /// Graph's recurrencePattern: how often an event or task repeats.
    /// </summary>
    public class recurrencePattern
    {
        public string type { get; set; }
        public int interval { get; set; }
        public int month { get; set; }
        public int dayOfMonth { get; set; }
        public string[] daysOfWeek { get; set; }
        public string firstDayOfWeek { get; set; }
        public string index { get; set; }
    }
}
