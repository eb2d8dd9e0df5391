namespace GraphHandler
{
    /// <summary>
    /// The address of an event location, with Graph's physicalAddress member names.
    /// </summary>
    public class LocAddress
    {
        public string city { get; set; }
        public string countryOrRegion { get; set; }
        public string postalCode { get; set; }
        public string state { get; set; }
        public string street { get; set; }
    }
}
