namespace GraphHandler
{
    /// <summary>
    /// Graph's recurrenceRange; the dates are sent as "yyyy-MM-dd".
    /// </summary>
    public class recurrenceRange
    {
        public string type { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        public string recurrenceTimeZone { get; set; }
        public int numberOfOccurrences { get; set; }
    }
}
