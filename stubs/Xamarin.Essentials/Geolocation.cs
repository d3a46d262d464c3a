// Stand-in for Xamarin.Essentials Geolocation and Location: the device position comes from the
// TESTFLOW_GEOLOCATION environment variable, "latitude,longitude[,altitude]" in degrees (and
// metres); without it the location service counts as switched off.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default = 0,
        Medium = 3
    }

    public enum DistanceUnits
    {
        Kilometers = 0
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
            : this(accuracy, TimeSpan.Zero)
        {
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        private const double MeanEarthRadiusKm = 6371.0;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }

        public double? Accuracy { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        /// <summary>Great-circle (haversine) distance between the two positions.</summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            // The units argument is ignored and the result is always in kilometres; this enum has
            // no Miles, which Xamarin.Essentials offers.
            double dLat = ToRadians(locationEnd.Latitude - locationStart.Latitude);
            double dLon = ToRadians(locationEnd.Longitude - locationStart.Longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadians(locationStart.Latitude)) * Math.Cos(ToRadians(locationEnd.Latitude)) *
                       Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return MeanEarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}, Altitude: {2}", Latitude, Longitude, Altitude);
    }

    public static class Geolocation
    {
        public const string PositionVariable = "TESTFLOW_GEOLOCATION";

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            return GetLocationAsync(request, CancellationToken.None);
        }

        /// <summary>
        /// The request is ignored, so its accuracy and timeout change nothing, and no location
        /// permission is asked for, so PermissionException is never thrown here, whereas
        /// Xamarin.Essentials checks that permission and uses both settings.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            string setting = Environment.GetEnvironmentVariable(PositionVariable);
            if (string.IsNullOrWhiteSpace(setting))
            {
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            }
            string[] parts = setting.Split(',');
            if (parts.Length < 2 ||
                !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude) ||
                !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
            {
                throw new FeatureNotSupportedException($"{PositionVariable} must read \"latitude,longitude[,altitude]\", not \"{setting}\".");
            }
            var location = new Location(latitude, longitude);
            if (parts.Length > 2 && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double altitude))
            {
                location.Altitude = altitude;
            }
            return Task.FromResult(location);
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }
}
