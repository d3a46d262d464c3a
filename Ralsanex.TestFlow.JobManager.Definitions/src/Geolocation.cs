using System;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// A position of the device, as text, with the time it was taken and the error when none could be had.
    /// </summary>
    public class Geolocation
    {
        public string Lat { get; set; }

        public string Long { get; set; }

        public string Alt { get; set; }

        public string HorzAccuracy { get; set; }

        public DateTimeOffset TimeStamp { get; set; }

        public GeoLocationError Error { get; set; }
    }
}
