/*
 * Returns true only when Xamarin.Essentials reports full Internet access; local-only or
 * constrained access gives false.
 */
using Xamarin.Essentials;
namespace Ralsanex.TestFlow.Plugin.Opm.Extensions
{
    internal static class NetConnectivityExtension
    {
        internal static bool IsConnected()
        {
            return Connectivity.NetworkAccess ==  NetworkAccess.Internet;
        }
    }
}
