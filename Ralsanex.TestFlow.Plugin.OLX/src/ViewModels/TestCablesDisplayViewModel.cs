/*
 * Exposes the launch and receive test cord lengths of the current OLM measurement as separate
 * value and unit strings for display. The values are computed once in the constructor. They are
 * recomputed on each OnCurrentMeasureUpdated message while a current result exists.
 * UpdateTestCablesValues sets the distance unit on the shared OtdrFormatter.CurrentFormatter
 * before formatting.
 */
using Ralsanex.Otdr;
using Ralsanex.Otdr.Value;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Easy.MessageHub;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class TestCablesDisplayViewModel : BaseViewModel
    {

        private readonly IOffJobResultService resultService;
        private readonly IDistanceUnitService distanceUnitService;

        public string LaunchCableValue
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string LaunchCableUnit
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string ReceiveCableValue
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string ReceiveCableUnit
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string TestCordsTitle { get; } = Resources.Resources.TestCords;

        public string LaunchTitle { get; } = Resources.Resources.Launch;

        public string ReceiveTitle { get; } = Resources.Resources.Receive;

        public TestCablesDisplayViewModel(IOffJobResultService resultService, IDistanceUnitService distanceUnitService, IMessageHub messageHub) : base(messageHub)
        {
            this.resultService = resultService;
            this.distanceUnitService = distanceUnitService;

            // Only measure updates trigger a refresh, so a distance unit change is picked up only
            // at the next measure update.
            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);

            UpdateTestCablesValues();
        }

        /// <summary>
        /// When CurrentResult is null, the previously shown values are kept rather than reset.
        /// </summary>
        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            if (resultService.CurrentResult != null)
            {
                UpdateTestCablesValues();
            }
        }

        private void UpdateTestCablesValues()
        {
            // Both lengths start as NaN and stay NaN when there is no current result or no OLM
            // measurement.
            Distance launchFiberLength = (Distance)double.NaN;
            Distance receiveFiberLength = (Distance)double.NaN;

            // This sets the unit on the process-wide current formatter, so the change is also
            // visible to other code that formats through CurrentFormatter.
            OtdrFormatter.CurrentFormatter.DistanceUnit = distanceUnitService.CurrentUnit;

            if (resultService.CurrentResult != null && resultService.CurrentResult.OlmMeasurement != null)
            {
                // Raw fiber lengths are wrapped with a default accuracy so they can be formatted
                // as Distance values.
                launchFiberLength = new Distance(resultService.CurrentResult.OlmMeasurement.LaunchFiberLength, default(ValueAccuracy));
                receiveFiberLength = new Distance(resultService.CurrentResult.OlmMeasurement.ReceiveFiberLength, default(ValueAccuracy));
            }

            Kernos.Unit selectedUnit;

            // A zero length shows the None text with no unit.
            if (launchFiberLength.Value == 0)
            {
                LaunchCableValue = Resources.Resources.None;
                LaunchCableUnit = null;
            }
            else
            {
                // The formatter picks the unit and returns it through selectedUnit, so the value
                // and its unit label can be bound separately.
                LaunchCableValue = launchFiberLength.ToString("W5", null, out selectedUnit);
                LaunchCableUnit = selectedUnit.ToString();
            }

            if (receiveFiberLength.Value == 0)
            {
                ReceiveCableValue = Resources.Resources.None;
                ReceiveCableUnit = null;
            }
            else
            {
                ReceiveCableValue = receiveFiberLength.ToString("W5", null, out selectedUnit);
                ReceiveCableUnit = selectedUnit.ToString();
            }
        }
    }
}
