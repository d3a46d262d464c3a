/*
 * Maps the BLE plugin's BluetoothState onto the library's own BleStatus enum, one state at a time,
 * through an extension method.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal static class BluetoothStateExtensions
    {
        public static BleStatus ToBleStatus(this BluetoothState state)
        {
            switch (state)
            {
                case BluetoothState.Unavailable:
                    return BleStatus.Unavailable;
                case BluetoothState.Unauthorized:
                    return BleStatus.Unauthorized;
                case BluetoothState.TurningOn:
                    return BleStatus.TurningOn;
                case BluetoothState.On:
                    return BleStatus.On;
                case BluetoothState.TurningOff:
                    return BleStatus.TurningOff;
                case BluetoothState.Off:
                    return BleStatus.Off;
                // Unknown and any value not listed above fall through to BleStatus.Unknown, so an
                // unlisted value never throws.
                case BluetoothState.Unknown:
                default:
                    return BleStatus.Unknown;
            }
        }

    }
}
