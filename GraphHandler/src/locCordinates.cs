using Newtonsoft.Json;

namespace GraphHandler
{
    /**
     * Provides the geographic coordinates and elevation of a location
     * provided by Places APIs or OpenStreetMap.Read-only.
     */


    public class locCordinates
    {
        /**
         * The accuracy of the latitude and longitude. 
         * As an example, the accuracy can be measured in meters, 
         * such as the latitude and longitude are accurate to within 50 meters
         */
        public double accuracy { get; set; }

        /**
         * The altitude of the location in meters above sea level.
         */
        public double altitude { get; set; }

        /**
         * The accuracy of the altitude.
         */
        public double altitudeAccuracy { get; set; }

        /**
         * The latitude of the location.
         */
        public double latitude { get; set; }

        /**
         * The longitude of the location.
         */
        public double longitude { get; set; }

    }

}
