/*
 * Holds a position as latitude and longitude, with an address text.
 */
namespace Ralsanex.Fip.Models.GeoLocation
{
    public class GeoLocationModel
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string Address { get; set; }
    }
}
