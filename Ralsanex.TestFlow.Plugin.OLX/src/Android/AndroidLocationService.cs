/*
 * Reports whether location services are on, but only demands them on Android major version 8 and
 * above. Older versions, and versions that do not parse, count as enabled.
 */
using Android.Content;
using Android.Locations;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Xamarin.Essentials;

namespace Ralsanex.TestFlow.Plugin.OLX.Android
{
    public class AndroidLocationService : ILocationService
	{
        private const int ANDROID_MINIMAL_LOCATION_PERMISSION = 8;
        public bool IsLocationEnabled
        {
            get
            {
                // When location is required, both the GPS and the network providers must be on;
                // either one off gives false.
                if (IsAndroidVersionRequireLocationOnToUseBluetoothLowEnergy)
                {
                    LocationManager lm = (LocationManager)global::Android.App.Application.Context.GetSystemService(global::Android.App.Application.LocationService);
                    bool gpsEnabled = lm.IsProviderEnabled(LocationManager.GpsProvider);
                    bool networkEnabled = lm.IsProviderEnabled(LocationManager.NetworkProvider);
                    return gpsEnabled && networkEnabled;
                }

                return true;
            }
        }

        public bool IsAndroidVersionRequireLocationOnToUseBluetoothLowEnergy
        {
            get
            {
                // Keeps the text before the first dot: "7.1.2" gives 7, which is below 8, so
                // false; "10" has no dot and gives 10, so true. Text that does not parse gives
                // false.
                var version = DeviceInfo.VersionString;
                if (version.Contains("."))
                {
                    var index = version.IndexOf('.');
                    version = version.Substring(0, index);
                }

                if (int.TryParse(version, out int numberVersionFound))
                {
                    if (numberVersionFound < ANDROID_MINIMAL_LOCATION_PERMISSION)
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            }
        }
	}
}
