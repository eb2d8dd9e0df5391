using Newtonsoft.Json;

namespace GraphHandler
{
    /// <summary>
    /// Only coordinates is documented as read-only. The other members map directly to JSON keys of
    /// the same names.
    /// </summary>
    public class Location
    {
        public LocAddress address { get; set; }

        /**
         * The geo-coordinates of the location.Read-only.
         */
        public locCordinates coordinates { get; set; }

        /**
         * The name associated with the location.
         */
        public string displayName { get; set; }

        /**
         * Optional email address of the location.
         */
        public string locationEmailAddress { get; set; }

        /**
         * Optional URI representing the location.
         */
        public string locationUri { get; set; }

    }
}
