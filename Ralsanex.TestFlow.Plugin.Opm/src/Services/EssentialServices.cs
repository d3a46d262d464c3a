/*
 * Wraps two Xamarin.Essentials calls: one checks for full internet access and one sets whether the
 * screen stays on.
 */
using Xamarin.Essentials;

namespace Ralsanex.TestFlow.Plugin.Opm.Services
{
    internal static class EssentialServices
    {
        public static bool IsConnectedToInternet()
        {
            // Returns true only for NetworkAccess.Internet. Local or constrained access returns
            // false.
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        public static void KeepScreenOnState(bool keepScreenOnState)
        {
            DeviceDisplay.KeepScreenOn = keepScreenOnState;
        }
    }
}
