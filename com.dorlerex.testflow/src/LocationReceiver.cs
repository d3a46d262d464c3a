/*
 * Keeps a shared location flag current: when Android reports a change to location providers, the
 * receiver gets the application state object from the container and stores whether location is
 * available.
 */
using System;
using Android.Content;
using Android.Locations;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.JobManager.Generic;
using Ralsanex.TestFlowNG.ViewModels;


namespace Ralsanex.TestFlowNGMobile.App
{
    [BroadcastReceiver(Enabled = true)]
    public class LocationReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Any other broadcast action returns early and leaves the stored state unchanged.
            if (!intent.Action.Equals("android.location.PROVIDERS_CHANGED"))
            {
                return;
            }

            ApplicationStates appState = Ioc.Instance.Get<ApplicationStates>();
            appState.LocationEnabled = IsLocationEnabled(context);
        }

        public bool IsLocationEnabled(Context context)
        {
            LocationManager mLocationManager = (LocationManager)context.GetSystemService(Context.LocationService);
            Boolean isGPSEnabled = mLocationManager.IsProviderEnabled(LocationManager.GpsProvider);
            Boolean isNetworkEnabled = mLocationManager.IsProviderEnabled(LocationManager.NetworkProvider);

            // Both GPS and network providers must be on, so GPS alone yields false.
            return isGPSEnabled && isNetworkEnabled;
        }
    }
}
