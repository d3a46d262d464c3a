using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Represents a WiFi network that's currently known/visible by the system ("scanned")
    /// </summary>
    public class WifiNetwork : WifiEntry, IComparable, IComparable<WifiNetwork>
    {
        /// <summary>
        /// Unknown Rssi value.
        /// </summary>
        public const int UnknownRssiValue = -999;

        /// <summary>
        /// WiFi entry RSSI value constitutes "good" margin.
        /// </summary>
        public const int GoodRssiLimitValue = -50;

        /// <summary>
        /// WiFi entry RSSI value constitutes "fair" margin.
        /// </summary>
        public const int FairRssiLimitValue = -60;

        /// <summary>
        /// WiFi entry RSSI value constitutes "weaker" margin.
        /// </summary>
        public const int WeakRssiLimitValue = -70;

        /// <summary>
        /// RSSI of a WiFi network, UnknownRssiValue if unknown
        /// </summary>
        public int Rssi { get; set; } = UnknownRssiValue;

        /// <summary>
        /// Network IP, empty string if none
        /// </summary>
        public string Ip { get; set; } = string.Empty;

        /// <summary>
        /// Network MAC address, empty string if none
        /// </summary>
        public string Mac { get; set; } = string.Empty;

        /// <summary>
        /// WiFi network signal strength based on RSSI value. 
        /// Returns Unknown when RSSI value is not known.
        /// </summary>
        [JsonIgnoreAttribute]
        public WifiStrength Strength
        {
            get
            {
                if (Rssi == UnknownRssiValue)
                {
                    return WifiStrength.Unknown;
                }

                // Strict greater-than comparisons: -50 reads as Good, -60 as Fair and -70 as Weak.
                // Unknown is handled first, so -999 never falls through to Weak.
                if (Rssi > GoodRssiLimitValue)
                {
                    return WifiStrength.Excellent;
                }

                if (Rssi > FairRssiLimitValue)
                {
                    return WifiStrength.Good;
                }

                if (Rssi > WeakRssiLimitValue)
                {
                    return WifiStrength.Fair;
                }

                return WifiStrength.Weak;
            }
        }

        /// <summary>
        /// Represents empty (unset) value.
        /// </summary>
        public static readonly WifiNetwork Empty = new WifiNetwork();

        /// <summary>
        /// Connected networks sort first, then the current one, then by strength, then by SSID. A
        /// null other throws here.
        /// </summary>
        public int CompareTo(WifiNetwork other)
        {
            if (Connected != other.Connected)
            {
                return Connected ? -1 : 1;
            }

            if (Current != other.Current)
            {
                return Current ? -1 : 1;
            }

            if (Strength != other.Strength)
            {
                // This compares the numeric WifiStrength values in ascending order, so which
                // strength sorts first depends on how that enum is numbered.
                return ((int)Strength).CompareTo((int)other.Strength);
            }

            // The fallback to the base SSID comparison keeps the order deterministic for networks
            // of equal state and strength.
            return base.CompareTo(other);
        }

        /// <summary>
        /// Overrides the entry comparison. Null sorts before every network. A plain WifiEntry that
        /// is not a WifiNetwork throws.
        /// </summary>
        public override int CompareTo(Object obj)
        {
            if (null == obj)
            {
                return 1;
            }

            WifiNetwork network = obj as WifiNetwork;
            if (network != null)
            {
                return CompareTo(network);
            }

            throw new ArgumentException("obj is not a WifiNetwork", "obj");
        }

        public override String ToString()
        {
            return String.Format("{0} {1} dBm '{2}' {3}='{4}' {5}='{6}'",
                                 base.ToString(), Rssi, Strength,
                                 "Ip", Ip,
                                 "Mac", Mac);
        }

        /// <summary>
        /// Creates a shallow copy of a WiFi network as a WiFi entry.
        /// Used to convert a network to an entry when saving a profile.
        /// </summary>
        /// <returns>Shallow copy of a WiFi network as a WiFi entry.</returns>
        public WifiEntry CloneAsWifiEntry()
        {
            // Copies only the entry fields. Priority is not copied and is left at its default, and
            // Rssi, Ip and Mac are dropped.
            return new WifiEntry
            {
                Id = Id,
                Ssid = Ssid,
                Flags = Flags,
                Auth = Auth
            };
        }
    }
}
