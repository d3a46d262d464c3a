/*
 * Empty event message; only its type distinguishes it from others.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class OnSelectNextMeasurement
    {
        public OnSelectNextMeasurement()
        {
        }
    }
}
