/*
 * Reports location as enabled only when both the GPS and network providers are on, querying
 * Android's LocationManager again on every read.
 */
using Android.OS;
using Android.Provider;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using static Android.Manifest;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public class LocationService : ILocationService
    {
        private const int AndroidMinimalLocationPermission = 8;

        public bool IsLocationEnabled
        {
            get
            {
                var manager = (global::Android.Locations.LocationManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.LocationService);

                var gpsEnabled = manager.IsProviderEnabled(global::Android.Locations.LocationManager.GpsProvider);
                var wiFiEnabled = manager.IsProviderEnabled(global::Android.Locations.LocationManager.NetworkProvider);

                // If either provider is off the result is false, so a device with only GPS enabled
                // reports location as disabled.
                return gpsEnabled && wiFiEnabled;
            }
        }
    }
}
