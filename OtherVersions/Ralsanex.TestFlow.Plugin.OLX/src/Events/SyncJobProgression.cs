/*
 * Immutable event that holds an integer Percentage, set only by the constructor and not
 * range-checked.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    public sealed class SyncJobProgression
    {
        public int Percentage { get; private set; }

        public SyncJobProgression(int percentage)
        {
            Percentage = percentage;
        }
    }
}
