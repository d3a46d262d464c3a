namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Numeric values are fixed and mirror the platform's event codes.
    /// </summary>
    public enum BluetoothEvent
    {
        //
        // Summary:
        //     Bluetooth radio is change to ON state.
        PoweredOn = 0,
        //
        // Summary:
        //     Bluetooth radio is change to OFF state.
        PoweredOff = 1,
        //
        // Summary:
        //     An Gatt service is connected.
        GattConnected = 2,
        //
        // Summary:
        //     A Gatt service is disconnected.
        GattDisconnected = 3,
    }
}
