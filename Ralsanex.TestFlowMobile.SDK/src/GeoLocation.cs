namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// A structure that represents the GPS position of a test.
    /// </summary>
    public class GeoLocation
    {
        /// <summary>
        /// Gets or sets the latitude in degrees.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude in degrees.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the altitude in meters.
        /// </summary>
        public double Altitude { get; set; }

        /// <summary>
        /// Gets or sets the heading in degrees.
        /// </summary>
        public double Heading { get; set; }

        /// <summary>
        /// Gets or sets the speed in meters per second.
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// Gets or sets the horizontal accuracy in meters.
        /// </summary>
        public double HorizontalAccuracy { get; set; }

        /// <summary>
        /// Gets or sets the vertical accuracy in meters.
        /// </summary>
        public double VerticalAccuracy { get; set; }

        /// <summary>
        /// Gets or sets the number of satellites used for the position.
        /// </summary>
        public int SatelliteCount { get; set; }
    }
}
