/*
 * True only when Xamarin.Essentials reports full internet access; local or constrained access
 * gives false.
 */
using Xamarin.Essentials;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public static class NetConnectivityExtension
    {
        public static bool IsConnected() 
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
