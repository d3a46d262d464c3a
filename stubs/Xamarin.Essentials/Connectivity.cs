// Stand-in for Xamarin.Essentials Connectivity: the servers the app calls run on this machine, so
// the app has its network as long as an interface (loopback included) is up.
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None = 1,
        Internet = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess
        {
            get
            {
                bool up = NetworkInterface.GetAllNetworkInterfaces()
                    .Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
                return up ? NetworkAccess.Internet : NetworkAccess.None;
            }
        }
    }
}
