/*
 * Wi-Fi model types: authentication kinds, signal strength grades, integer result codes from
 * network connect commands, and WLAN state flags.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
    public enum WifiAuth
    {
        Unknown = 0,
        None = 1,
        WepPsk = 2,
        WpaPsk = 3,
        Wpa2Psk = 4
     }

     public enum WifiStrength
     {
        /// <summary>
        /// Excellent is 0 and Unknown comes last at 4, so a higher value means a weaker or unknown
        /// signal.
        /// </summary>
        Excellent = 0,
        Good = 1,
        Fair = 2,
        Weak = 3,
        Unknown = 4,
     }

    public static class WifiCodes
    {
        /// <summary>
        /// Unknown is -1, outside the 0 to 11 range of the result codes below.
        /// </summary>
        public const int Unknown = -1;

        // Command result returned by nativeconnect
        public const int Success = 0;
        public const int ErrorInvalidRequest = 1;
        public const int ErrorMissingSsid = 2;
        public const int ErrorMissingPassword = 3;
        public const int ErrorInvalidPasswordFormat = 4;
        public const int ErrorAddNetworkFailed = 5;
        public const int ErrorParseNetworkIdFailed = 6;
        public const int ErrorSetSsidFailed = 7;
        public const int ErrorSetPriorityFailed = 8;
        public const int ErrorSetKeyMgmtFailed = 9;
        public const int ErrorEnableNetworkFailed = 10;
        public const int ErrorSaveConfigFailed = 11;
    };



    [Flags]
    public enum WlanState
    {
        /// <summary>
        /// Null is -1, which has every bit set, while Down is 0 with no bits set; the other states
        /// are single bits that can be combined, e.g. Up | Connected = 0x42.
        /// </summary>
        Null = -1,
        Down = 0x00,
        TurningUp = 0x01,
        Up = 0x02,
        TurningDown = 0x04,
        Scanning = 0x08,
        ScanResultsAvail = 0x10,
        Connecting = 0x20,
        Connected = 0x40
 
    }

}
