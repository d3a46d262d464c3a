/*
 * Keeps a shared Geolocation object filled with the device position. The constructor starts a
 * timer that fires at once and then every two minutes. Each tick requests a medium-accuracy fix
 * and writes either coordinates or an error code into that object, so its readers see the latest
 * attempt.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Ralsanex.TestFlow.JobManager.Definitions;
using Xamarin.Essentials;
using Geolocation = Ralsanex.TestFlow.JobManager.Definitions.Geolocation;
namespace Ralsanex.TestFlowNGMobile.App.Services
{
    public class GeolocationMonitor
    {
        /// <summary>
        /// 1000 ms × 60 × 2 = 120000 ms.
        /// </summary>
        private const int LOCATION_RESET_INTERVAL = (int) (1000f * 60f * 2f); // every 2 Mintues

        private readonly Timer        timer;
        private readonly Geolocation geolocation;

        public GeolocationMonitor(Geolocation geolocation)
        {
            this.geolocation = geolocation;
            
            // A due time of 0 runs the first update immediately; the callback runs on a
            // thread-pool thread, and the field keeps the timer referenced.
            timer = new Timer(ResetGeolocationTimer_Elapsed, null, 0, LOCATION_RESET_INTERVAL);
        }

        private void ResetGeolocationTimer_Elapsed(object state)
        {
            UpdateGeolocation();
        }

        internal async void UpdateGeolocation()
        {
            // Each exception type maps to its own error code; any of them leaves location null, so
            // the fields are cleared below.
            Location location = null;
            try
            {
                GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium);
                location = await Xamarin.Essentials.Geolocation.GetLocationAsync(request);
            }
            catch (FeatureNotSupportedException)
            {
                geolocation.Error = GeoLocationError.FeatureNotSupported;
            }
            catch (FeatureNotEnabledException)
            {
                geolocation.Error = GeoLocationError.FeatureNotEnabled;
            }
            catch (PermissionException)
            {
                geolocation.Error = GeoLocationError.PermissionError;
            }
            catch (Exception)
            {
                geolocation.Error = GeoLocationError.Undefined;
            }

            if (location != null)
            {
                // Invariant culture keeps a dot as decimal separator whatever the device locale,
                // so 48.137 never becomes 48,137.
                geolocation.Lat = Convert.ToString(location.Latitude, System.Globalization.CultureInfo.InvariantCulture);
                geolocation.Long = Convert.ToString(location.Longitude, System.Globalization.CultureInfo.InvariantCulture);
                geolocation.TimeStamp = location.Timestamp;
                geolocation.Alt = Convert.ToString(location.Altitude, System.Globalization.CultureInfo.InvariantCulture);
                geolocation.HorzAccuracy = Convert.ToString(location.Accuracy, System.Globalization.CultureInfo.InvariantCulture);
                geolocation.Error = GeoLocationError.None;
            }
            else
            {
                // A null fix returned without an exception clears the fields but keeps the
                // previous Error value.
                geolocation.Lat = null;
                geolocation.Long = null;
                geolocation.TimeStamp = DateTimeOffset.MinValue;
                geolocation.Alt = null;
                geolocation.HorzAccuracy = null;
            }
        }
    }
}
