/*
 * Translates the BLE plugin's BluetoothState into this library's BleStatus, one case per matching
 * state name.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Opm.BleDeviceApi
{
    public static class BluetoothStateExtensions
    {
        public static BleStatus ToBleStatus(this BluetoothState state)
        {
            switch (state)
            {
                case BluetoothState.On: return BleStatus.On;
                case BluetoothState.Off: return BleStatus.Off;
                case BluetoothState.TurningOn: return BleStatus.TurningOn;
                case BluetoothState.TurningOff: return BleStatus.TurningOff;
                case BluetoothState.Unauthorized: return BleStatus.Unauthorized;
                case BluetoothState.Unavailable: return BleStatus.Unavailable;
            }

            // Any state not listed above, including the plugin's Unknown value, falls through to
            // BleStatus.Unknown.
            return BleStatus.Unknown;
        }
    }
}
