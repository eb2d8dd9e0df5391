namespace GraphHandler
{
    /// <summary>
    /// One entry of Outlook's "Locations" named property (a JSON array), as CCalendar reads it.
    /// </summary>
    public class DesrializeLoc
    {
        public string DisplayName { get; set; }
        public string LocationCity { get; set; }
        public string LocationCountry { get; set; }
        public string LocationPostalCode { get; set; }
        public string LocationState { get; set; }
        public string LocationStreet { get; set; }
        public string LocationUri { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }
}
