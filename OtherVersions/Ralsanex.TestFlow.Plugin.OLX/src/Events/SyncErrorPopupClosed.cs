/*
 * Payload-free marker event; its type alone is the signal.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class SyncErrorPopupClosed
    {
        public SyncErrorPopupClosed()
        {
        }
    }
}
