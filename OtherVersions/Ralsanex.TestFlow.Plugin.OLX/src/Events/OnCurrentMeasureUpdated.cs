/*
 * Event type with no payload; raising it is the whole signal.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class OnCurrentMeasureUpdated
    {
        public OnCurrentMeasureUpdated()
        {
        }
    }
}
