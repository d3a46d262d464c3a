using Newtonsoft.Json;
using System;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Represents a WiFi entry that has been saved in a profile but may not be currently known to the system
    /// </summary>
    public class WifiEntry : ICloneable, IComparable, IComparable<WifiEntry>
    {
        /// <summary>
        /// Id stored in an unsaved network.
        /// </summary>
        public const int UnsavedId = -1;

        /// <summary>
        /// Flags of the Entry: Saved/Current/Connected/Disabled/WrongKey
        /// Use corresponding Get/Set accessors, don't use this directly
        /// </summary>
        public int Flags { get; set; }

        /// <summary>
        /// WiFi priority.
        /// </summary>
        /// <value>
        /// WiFi priority.
        /// </value>
        public int Priority { get; set; }

        /// <summary>
        /// Id of a WiFi network in OS
        /// </summary>
        public int Id { get; set; } = UnsavedId;

        /// <summary>
        /// SSID of a WiFi network.
        /// </summary>
        /// <value>
        /// SSID of a WiFi network.
        /// </value>
        public string Ssid { get; set; } = string.Empty;

        /// <summary>
        /// WiFi authentication scheme.
        /// </summary>
        /// <value>
        /// WiFi authentication scheme.
        /// </value>
        public WifiAuth Auth { get; set; }

        /// <summary>
        /// The boolean views are not serialized. Only Flags goes to JSON, so the state survives a
        /// round trip through the bit field alone.
        /// </summary>
        [JsonIgnoreAttribute]
        public bool Saved
        {
            get { return (Flags & (int)EFlags.Saved) != 0; }
            set { ToggleFlags(value, (int) EFlags.Saved); }
        }

        [JsonIgnoreAttribute]
        public bool Current
        {
            get { return (Flags & (int)EFlags.Current) != 0; }
            set { ToggleFlags(value, (int)EFlags.Current); }
        }

        [JsonIgnoreAttribute]
        public bool Connected
        {
            get { return (Flags & (int)EFlags.Connected) != 0; }
            set { ToggleFlags(value, (int)EFlags.Connected); }
        }

        [JsonIgnoreAttribute]
        public bool Disabled
        {
            get { return (Flags & (int)EFlags.Disabled) != 0; }
            set { ToggleFlags(value, (int)EFlags.Disabled); }
        }

        [JsonIgnoreAttribute]
        public bool WrongKey
        {
            get { return (Flags & (int)EFlags.WrongKey) != 0; }
            set { ToggleFlags(value, (int)EFlags.WrongKey); }
        }

        /// <summary>
        /// Only WEP, WPA and WPA2 pre-shared-key schemes count as secured. Every other WifiAuth
        /// value reads as unsecured.
        /// </summary>
        [JsonIgnoreAttribute]
        public bool Secured
        {
            get { return (Auth == WifiAuth.WepPsk) ||
                         (Auth == WifiAuth.WpaPsk) ||
                         (Auth == WifiAuth.Wpa2Psk); }
        }

        /// <summary>
        /// Orders entries by SSID, ignoring case, under the invariant culture. A null other throws
        /// a NullReferenceException here, whereas the object overload returns 1 for null.
        /// </summary>
        public int CompareTo(WifiEntry other)
        {
            return System.String.Compare(Ssid, other.Ssid, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Null sorts before every entry. A non-WifiEntry throws. The method is virtual so
        /// WifiNetwork can apply its own ordering.
        /// </summary>
        public virtual int CompareTo(Object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            WifiEntry entry = obj as WifiEntry;
            if (entry != null)
            {
                return CompareTo(entry);
            }

            throw new ArgumentException("obj is not a WifiEntry", "obj");
        }

        public override string ToString()
        {
            return String.Format ("'{0}' ({1}) {2}={3} {4}={5} {6}={7}",
                                  Ssid, Id,
                                  "Auth", Auth,
                                  "Priority", Priority,
                                  "Flags", (EFlags)Flags);
        }

        /// <summary>
        /// A shallow copy is enough here because every member is a value type or an immutable
        /// string.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// The values are distinct powers of two, so each status is one independent bit in Flags.
        /// Renumbering them would change how saved Flags values read.
        /// </summary>
        [Flags]
        enum EFlags
        {
            None = 0,
            Saved = 1,
            Current = 2,
            Connected = 4,
            Disabled = 8,
            WrongKey = 16
        };

        /// <summary>
        /// Sets or clears only the given bits and leaves the other flags untouched.
        /// </summary>
        void ToggleFlags(bool set, int flags)
        {
            if (set)
            {
                Flags |= flags;
            }
            else
            {
                Flags &= ~flags;
            }
        }
    }
}
