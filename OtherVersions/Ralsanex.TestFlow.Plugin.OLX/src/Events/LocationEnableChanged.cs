/*
 * Immutable event message that carries one IsEnabled flag, which is set only by the constructor.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class LocationEnableChanged
    {
        public bool IsEnabled { get; private set; }
        public LocationEnableChanged(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }
}
