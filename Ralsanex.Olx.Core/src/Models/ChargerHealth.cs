/*
 * Maps charger-health strings to shared health objects. getHealth looks the text up in a fixed
 * table and caches one object per recognized text. Any other text yields an object for Unspecified
 * failure rather than an unknown state. Equality, hashing, ToString and IsHealth use the stored
 * enum and text.
 */
using System.Collections.Generic;

namespace Ralsanex.Olx.Core.Models
{
    public class ChargerHealth
    {
        public static readonly string DEAD = "Dead";
        public static readonly string OVER_VOLTAGE = "Over voltage";
        public static readonly string UNSPECIFIED_FAILURE = "Unspecified failure";
        public static readonly string OVER_HEAT = "Overheat";
        public static readonly string GOOD = "Good";

        private static readonly Dictionary<string, ChargerHealthEnum> enums = 
            new Dictionary<string, ChargerHealthEnum>() 
            {
                {DEAD, ChargerHealthEnum.Dead},
                {OVER_VOLTAGE, ChargerHealthEnum.Overvoltage},
                {UNSPECIFIED_FAILURE, ChargerHealthEnum.UnspecifiedFailure},
                {OVER_HEAT, ChargerHealthEnum.OverHeat},
                {GOOD, ChargerHealthEnum.Good}
            };

        private static readonly Dictionary<string, ChargerHealth> instances = 
            new Dictionary<string, ChargerHealth>();

        private enum ChargerHealthEnum
        {
            UnspecifiedFailure  = 0,
            Dead                = 1,
            Overvoltage         = 2,
            OverHeat            = 3,
            Good                = 4
        }

        private ChargerHealthEnum   enumValue;
        private string              value;

        private ChargerHealth() {}

        public static ChargerHealth getHealth(string value)
        {
            ChargerHealth health;
            // Recognized texts, "Unspecified failure" included, are cached and later returned as
            // the same object. Each call with an unrecognized text gets a new, uncached object.
            // That object still equals the cached Unspecified failure object, since both hold the
            // same enum and text.
            if (!instances.TryGetValue(value, out health))
            {
                health = new ChargerHealth();
                // A miss leaves enumValue at its default UnspecifiedFailure (0). The else branch
                // sets it again together with the text.
                if (enums.TryGetValue(value, out health.enumValue))
                {
                    health.value = value;
                    instances.Add(value, health);
                }
                else
                {
                    health.enumValue = ChargerHealthEnum.UnspecifiedFailure;
                    health.value = UNSPECIFIED_FAILURE;
                }
            }

            return health;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ChargerHealth objAsChargerHealth = (ChargerHealth) obj;
            return this == obj || (this.enumValue == objAsChargerHealth.enumValue && this.value == objAsChargerHealth.value);
        }

        public bool IsHealth(string health)
        {
            return this.value == health;
        }

        public override string ToString()
        {
            return value;
        }

        /// <summary>
        /// Only enumValue is hashed, which agrees with Equals because equal objects share it.
        /// </summary>
        public override int GetHashCode()
        {
            return -22892711 + enumValue.GetHashCode();
        }
    }
}
