/*
 * Marker event without payload; its type is the only information.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class SyncCompleted
    {
        public SyncCompleted()
        {
        }
    }
}
