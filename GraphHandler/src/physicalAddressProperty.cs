namespace GraphHandler
{
    /// <summary>
    /// A contact's postal address with Graph's physicalAddress member names.
    /// </summary>
    public class physicalAddressProperty
    {
        public string city { get; set; }
        public string countryOrRegion { get; set; }
        public string postalCode { get; set; }
        public string street { get; set; }
        public string state { get; set; }
    }
}
