/*
 * Turns charging-status strings into shared status objects. getStatus looks a string up in a fixed
 * text-to-enum table, caches one object per recognized string, and returns an Unknown object for
 * anything else. Each object keeps both the enum and the text, and equality, hashing, ToString and
 * IsStatus all work from those two fields.
 */
using System.Collections.Generic;

namespace Ralsanex.Olx.Core.Models
{
    public class BatteryChargingStatus
    {
        public static readonly string CHARGING      = "Charging";
        public static readonly string DISCHARGING   = "Discharging";
        public static readonly string FULL          = "Full";
        public static readonly string UNKNOWN       = "Unknown";
        public static readonly string NOT_CHARGING  = "Not charging";

        /// <summary>
        /// Table of recognized texts. Matching uses the dictionary's default comparer, so it is
        /// exact and case-sensitive, and "charging" is not recognized.
        /// </summary>
        private static readonly Dictionary<string, BatteryChargingStatusEnum> enums = 
        new Dictionary<string, BatteryChargingStatusEnum>() 
        {
            {CHARGING,      BatteryChargingStatusEnum.Charging},
            {DISCHARGING,   BatteryChargingStatusEnum.Discharging},
            {FULL,          BatteryChargingStatusEnum.Full},
            {UNKNOWN,       BatteryChargingStatusEnum.Unknown},
            {NOT_CHARGING,  BatteryChargingStatusEnum.NotCharging}
        };

        private static readonly Dictionary<string, BatteryChargingStatus> instances = 
        new Dictionary<string, BatteryChargingStatus>();

        private enum BatteryChargingStatusEnum
        {
            Discharging     = 0,
            Charging        = 1,
            Full            = 2,
            Unknown         = 3,
            NotCharging     = 4
        }

        private string                      value;
        private BatteryChargingStatusEnum   enumValue;

        private BatteryChargingStatus() {}

        public static BatteryChargingStatus getStatus(string value)
        {
            BatteryChargingStatus status;
            
            // Known strings are cached on first use, and the same object is returned afterwards.
            // An unrecognized string gets a fresh, uncached object on every call. A null value
            // makes the dictionary lookup throw.
            if (!instances.TryGetValue(value, out status))
            {
                status = new BatteryChargingStatus();

                // TryGetValue writes into enumValue even on a miss and leaves the default
                // Discharging (0), so the else branch must overwrite it with Unknown.
                if (enums.TryGetValue(value, out status.enumValue))
                {
                    status.value = value;
                    instances.Add(value, status);
                }
                else
                {
                    status.enumValue = BatteryChargingStatusEnum.Unknown;
                    status.value = UNKNOWN;
                }
            }

            return status;
        }

        public override string ToString()
        {
            return value;
        }

        public bool IsStatus(string status)
        {
            return this.value == status;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            BatteryChargingStatus objAsBatteryChargingStatus = (BatteryChargingStatus) obj;
            return this == obj || (this.enumValue == objAsBatteryChargingStatus.enumValue && this.value == objAsBatteryChargingStatus.value);
        }

        /// <summary>
        /// Hashes only enumValue. This stays consistent with Equals, because equal objects always
        /// share enumValue.
        /// </summary>
        public override int GetHashCode()
        {
            return -22892711 + enumValue.GetHashCode();
        }
    }
}
