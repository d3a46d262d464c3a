/*
 * Event payload types. Most are empty, so the type alone identifies the event; three carry data,
 * set at construction or by the sender.
 */
using Ralsanex.TestFlow.Plugin.OLX.Model;

namespace Ralsanex.TestFlow.Plugin.OLX.Events
{
    class OnConnectedWifiUpdated
    {
    }

    class OnCurrentUnitUpdates
    {
    }

    class OnCurrentMeasureUpdated
    {
    }

    class OnJobTestSelected
    {

    }

    class OnJobSelected
    {
    }

    public class LocationEnableChanged
    {
        public bool IsEnabled { get; private set; }

        public LocationEnableChanged(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }

    public class OnPdfReportFailed
    {
    }

    class OnPdfReportGenerated
    {
    }

    public class OnSelectNextMeasurement
    {
    }

    public class OnSelectPreviousMeasurement
    {
    }

    class SwitchToOffJobMode
    {
    }

    class SyncCompleted
    {
    }

    class SyncErrorOccured
    {
    }

    class SyncErrorPopupClosed
    {
    }


    class SyncJobBeginning
    {
    }

    /// <summary>
    /// Percentage is stored exactly as given, with no range check in this constructor.
    /// </summary>
    class SyncJobProgression
    {
        public int Percentage { get; private set; }
        public SyncJobProgression(int percentage)
        {
            Percentage = percentage;
        }
    }

    class SyncUpdated
    {
        /// <summary>
        /// Both counts are settable, so the sender fills them in after construction.
        /// </summary>
        public int TestSyncedCount { get; set; }
        public int TotalUnsyncedTestsCount { get; set; }
    }
}
