/*
 * Event type without fields; sending an instance is the signal.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class OnJobTestSelected
    {
        public OnJobTestSelected()
        {
        }
    }
}
