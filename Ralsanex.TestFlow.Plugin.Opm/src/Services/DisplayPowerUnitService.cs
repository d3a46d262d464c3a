/*
 * Holds the power unit used for display and turns it into a short label. Assigning a different
 * unit through CurrentPowerUnit publishes an OnCurrentSettingUpdates message with no property
 * name. Assigning the same unit publishes nothing. Watt shows as "watt", DecibelMeter as "dB", and
 * any other unit as an empty string.
 */
using Ralsanex.Kernos;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Easy.MessageHub;

namespace Ralsanex.TestFlow.Plugin.Opm.Services
{
    public class DisplayPowerUnitService : IDisplayPowerUnitService
    {
        private const string POWER_UNIT_WATT = "watt";
        private const string POWER_UNIT_DB = "dB";
        private Unit currentPowerUnit;
        private readonly IMessageHub messageHub;

        public Unit CurrentPowerUnit
        {
            get => currentPowerUnit;
            set
            {
                // If the value is unchanged, the setter skips both the update and the message.
                if (value != currentPowerUnit)
                {
                    SetCurrentPowerUnit(value);
                    messageHub.Publish(new OnCurrentSettingUpdates());
                }
            }
        }

        /// <summary>
        /// Writes the field directly, without publishing. The constructor uses it because the hub
        /// is not assigned yet at that point.
        /// </summary>
        private void SetCurrentPowerUnit(Unit unit)
        {
            currentPowerUnit = unit;
        }

        public DisplayPowerUnitService(IMessageHub messageHub)
        {
            // The field still holds its default here, so this sets DecibelMeter whenever that
            // default equals Unit.None.
            if (currentPowerUnit == Unit.None)
            {
                SetCurrentPowerUnit(Unit.DecibelMeter);
            }

            this.messageHub = messageHub;
        }


        public string GetFormattedPowerUnit()
        {
            string result;

            switch (currentPowerUnit)
            {
                case Unit.Watt:
                    result = POWER_UNIT_WATT;
                    break;
                case Unit.DecibelMeter:
                    result = POWER_UNIT_DB;
                    break;
                default:
                    result = string.Empty;
                    break;
            }

            return result;
        }
    }
}
