/*
 * Data-free marker event; unlike most sibling events here it is not sealed.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public class SyncJobBeginning
    {
        public SyncJobBeginning()
        {
        }
    }
}
