using Ralsanex.Fip.Models.GeoLocation;
using Xamarin.Essentials;

namespace FipMobile.Services.GeoLocation
{
    public static class GeoLocationExtensions
    {
        /// <summary>
        /// No location gives no model.
        /// </summary>
        public static GeoLocationModel ToGeoLocationModel(this Location location)
        {
            if (location == null)
                return null;

            return new GeoLocationModel { Latitude = location.Latitude, Longitude = location.Longitude };
        }

        public static Location ToMapsPosition(this GeoLocationModel geoLocation)
        {
            return new Location(geoLocation.Latitude, geoLocation.Longitude);
        }
    }

    /// <summary>
    /// The location service of the plug-in; the device's location is followed by GeoLocationService.
    /// </summary>
    public class LocationService
    {
    }
}
