/*
 * Bluetooth GATT-connected event that keeps the raw event detail string as the remote device
 * address.
 */
namespace Ralsanex.Olx.Core.Models
{
    public class GattConnectedEventArgs : BluetoothEventEventArgs
    {
        public GattConnectedEventArgs(BluetoothEvent newEvent, string eventRawDetails) : base(newEvent)
        {
            // The raw details are stored unparsed.
            this.RemoteDeviceAddress = eventRawDetails;
        }

        public string RemoteDeviceAddress { get; private set; }
    }
}
