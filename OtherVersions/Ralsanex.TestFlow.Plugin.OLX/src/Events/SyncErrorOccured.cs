/*
 * Empty event message; only the type carries meaning to whoever handles it.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class SyncErrorOccured
    {
        public SyncErrorOccured()
        {
        }
    }
}
