/*
 * Reports true only for full internet access; constrained or local-only access counts as
 * disconnected.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public static class NetConnectivityExtension
    {
        public static bool IsConnected()
        {
            return Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
        }
    }
}
