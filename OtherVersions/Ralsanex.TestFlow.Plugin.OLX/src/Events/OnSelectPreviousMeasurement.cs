/*
 * Data-free marker event; the type alone says what happened.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class OnSelectPreviousMeasurement
    {
        public OnSelectPreviousMeasurement()
        {
        }
    }
}
