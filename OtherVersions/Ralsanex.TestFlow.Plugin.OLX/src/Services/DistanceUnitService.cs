/*
 * Holds the distance unit used for OTDR formatting and keeps OtdrFormatter.CurrentFormatter in
 * step with it. The unit comes from the test flow's DistanceUnit parameter and defaults to
 * kilometres. Each real change publishes OnCurrentUnitUpdates, and GetFormattedUnit turns the unit
 * into a short label.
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
        private const string IMPERIAL = "Imperial";
        private const string KILOMETER = "km";
        private const string KILOFEET = "kft";

        private Unit currentUnit;
        private readonly IMessageHub messageHub;

        public Unit CurrentUnit
        {
            get { return currentUnit; }
            set
            {
                // Assigning the unit that is already current does nothing, so listeners only hear
                // of actual changes.
                if (value != currentUnit)
                {
                    SetCurrentUnitToOtdrFormatter(value);
                    messageHub.Publish(new OnCurrentUnitUpdates());
                }
            }
        }

        public DistanceUnitService(IMessageHub messageHub)
        {
            if (currentUnit == Unit.None)
            {
                // Uses the helper rather than the setter, so no event is published, and messageHub
                // is not yet assigned at this point anyway.
                SetCurrentUnitToOtdrFormatter(Unit.Kilometre_F4);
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
            if (handle == null)
            {
                return;
            }

            string tfmParameter = handle.GetTestFlowInformation(TestFlowInformation.DistanceUnit);
            // Only a case-insensitive "Imperial" selects kilofeet; any other value, including an
            // empty or null parameter, gives Kilometre_F4.
            CurrentUnit = string.Compare(tfmParameter, IMPERIAL, StringComparison.InvariantCultureIgnoreCase) == 0
                ? Unit.KiloFoot_F6
                : Unit.Kilometre_F4;
        }

        public string GetFormattedUnit()
        {
            // For example, KiloFoot_F6 gives "kft" and AbsoluteKilometre_F3 gives "km"; any unit
            // not listed gives an empty string.
            switch (CurrentUnit)
            {
                case Unit.Kilometre_F4:
                case Unit.AbsoluteKilometre_F3:
                    return KILOMETER;
                case Unit.KiloFoot_F6:
                case Unit.AbsoluteKiloFoot_F3:
                    return KILOFEET;
                default:
                    return string.Empty;
            }
        }
    }
}
