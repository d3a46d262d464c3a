/*
 * Holds the current distance unit and copies it into the shared OtdrFormatter.CurrentFormatter.
 * Setting a different unit through the public property also publishes OnCurrentUnitUpdates.
 * SetCurrentUnitFromTfm maps the test flow's selected distance unit onto Foot or Meter, and
 * GetFormattedUnit turns the unit into a short label.
 */
using System;
using Easy.MessageHub;
using Ralsanex.Kernos;
using Ralsanex.Otdr;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    internal class DistanceUnitService : IDistanceUnitService
    {
        private const string metric = "Metric";
        private const string imperial = "Imperial";

        private const string kilometer = "km";
        private const string kilofeet = "kft";

        private Unit currentUnit;

        private IMessageHub messageHub;

        public Unit CurrentUnit
        {
            get => currentUnit;

            set
            {
                // Assigning the unit that is already current does nothing: the formatter is not
                // rewritten and no message is published.
                if (value != currentUnit)
                {
                    SetCurrentUnitToOtdrFormatter(value);

                    messageHub.Publish(new OnCurrentUnitUpdates());
                }
            }
        }

        public DistanceUnitService(IMessageHub messageHub)
        {
            if (currentUnit == 0)
            {
                // This goes through the helper rather than the property, so the initial Meter
                // setting reaches the formatter without a publish; messageHub has not been
                // assigned yet at this point.
                SetCurrentUnitToOtdrFormatter(Unit.Meter);
            }
            this.messageHub = messageHub;
        }

        private void SetCurrentUnitToOtdrFormatter(Unit unit)
        {
            currentUnit = unit;

            OtdrFormatter.CurrentFormatter.DistanceUnit = unit;
        }

        public void SetCurrentUnitFromTfm(ITestFlowHandle handle)
        {
            if (handle == null) return;

            // Only "Imperial", compared case-insensitively, selects Foot; any other value,
            // including "Metric" or null, falls to Meter.
            if (string.Compare(handle.GetTestFlowInformation(TestFlowInformation.SelectedDistanceUnit), imperial, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                CurrentUnit = Unit.Foot;
            }
            else
            {
                CurrentUnit = Unit.Meter;
            }
        }

        /// <summary>
        /// Meter and Kilometer both give "km", Foot and Kilofoot both give "kft", and any other
        /// unit gives an empty string.
        /// </summary>
        public string GetFormattedUnit()
        {
            switch (CurrentUnit)
            {
                case Unit.Meter:
                case Unit.Kilometer:
                    return kilometer;

                case Unit.Foot:
                case Unit.Kilofoot:
                    return kilofeet;

                default:
                    return string.Empty;
            }
        }
    }
}
