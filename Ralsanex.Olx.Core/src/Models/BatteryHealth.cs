/*
 * Maps battery-health strings to shared health objects. getHealth looks the text up in a fixed
 * table and caches one object per recognized text; any other text yields an object holding the
 * Unknown enum and text. Equality, hashing, ToString and IsHealth use the stored enum and text.
 */
using System.Collections.Generic;

namespace Ralsanex.Olx.Core.Models
{
    public class BatteryHealth
    {
        public static readonly string DEAD = "Dead";
        public static readonly string OVER_VOLTAGE = "Over voltage";
        public static readonly string COLD = "Cold";
        public static readonly string OVER_HEAT = "Overheat";
        public static readonly string GOOD = "Good";
        public static readonly string UNKNOWN = "Unknown";

        /// <summary>
        /// UNKNOWN is not in this table, so passing "Unknown" itself takes the fallback path and is
        /// never cached.
        /// </summary>
        private static readonly Dictionary<string, BatteryHealthEnum> enums = 
            new Dictionary<string, BatteryHealthEnum>() 
            {
                {DEAD, BatteryHealthEnum.Dead},
                {OVER_VOLTAGE, BatteryHealthEnum.Overvoltage},
                {COLD, BatteryHealthEnum.Cold},
                {OVER_HEAT, BatteryHealthEnum.OverHeat},
                {GOOD, BatteryHealthEnum.Good}
            };

        private static readonly Dictionary<string, BatteryHealth> instances = 
            new Dictionary<string, BatteryHealth>();

        private enum BatteryHealthEnum
        {
            Unknown     = 0,
            Dead        = 1,
            Overvoltage = 2,
            Cold        = 3,
            OverHeat    = 4,
            Good        = 5
        }

        private BatteryHealthEnum   enumValue;
        private string              value;

        private BatteryHealth() {}

        public static BatteryHealth getHealth(string value)
        {
            BatteryHealth health;
            // For example, "Good" is cached, and every later call returns that same object. "Hot"
            // builds a new object on each call with value "Unknown", so IsHealth("Hot") is false
            // and IsHealth(UNKNOWN) is true.
            if (!instances.TryGetValue(value, out health))
            {
                health = new BatteryHealth();
                // On a miss TryGetValue sets enumValue to its default, which here is already
                // Unknown (0). The else branch assigns it again along with the text.
                if (enums.TryGetValue(value, out health.enumValue))
                {
                    health.value = value;
                    instances.Add(value, health);
                }
                else
                {
                    health.enumValue = BatteryHealthEnum.Unknown;
                    health.value = UNKNOWN;
                }
            }

            return health;
        }

        public bool IsHealth(string health)
        {
            return this.value == health;
        }

        public override string ToString()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            BatteryHealth objAsBatteryHealth = (BatteryHealth) obj;
            return this == obj || (this.enumValue == objAsBatteryHealth.enumValue && this.value == objAsBatteryHealth.value);
        }

        public override int GetHashCode()
        {
            return -22892711 + enumValue.GetHashCode();
        }
    }
}
