/*
 * Data-free event message; only its type carries meaning.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class OnCurrentUnitUpdates
    {
        public OnCurrentUnitUpdates()
        {
        }
    }
}
