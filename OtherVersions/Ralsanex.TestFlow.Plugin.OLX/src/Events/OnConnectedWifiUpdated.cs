/*
 * Marker event with no data; its type alone is the message.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class OnConnectedWifiUpdated
    {
        public OnConnectedWifiUpdated()
        {
        }
    }
}
