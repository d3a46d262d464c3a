/*
 * Connects and disconnects BLE devices through a Plugin.BLE adapter and republishes the adapter's
 * connected, disconnected and connection-lost events on the message hub as OPM messages. Only
 * events for devices that OpmDeviceFactory.IsOpmDevice accepts are republished. Connection
 * failures from connect and disconnect calls become hub messages rather than
 * DeviceConnectionException. Dispose detaches the three handlers attached in the constructor.
 */
using Easy.MessageHub;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    public class ConnectionAdapter : IConnectionAdapter, IDisposable
    {
        readonly IMessageHub msgHub;
        readonly IAdapter adapter;

        public ConnectionAdapter(IMessageHub msgHub, IAdapter adapter)
        {
            this.msgHub = msgHub;
            this.adapter = adapter;

            // These subscriptions last until Dispose, and while they do the adapter holds
            // delegates that reference this instance.
            this.adapter.DeviceConnected += OnDeviceConnected;
            this.adapter.DeviceConnectionLost += this.OnDeviceConnectionLost;
            this.adapter.DeviceDisconnected += this.OnDeviceDisconnected;
        }

        private void OnDeviceDisconnected(object sender, DeviceEventArgs e)
        {
            if (OpmDeviceFactory.IsOpmDevice(e.Device))
            {
                this.msgHub.Publish(new OpmBleDeviceDisconnected { Device = e.Device });
            }
        }

        private void OnDeviceConnectionLost(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceErrorEventArgs e)
        {
            if (OpmDeviceFactory.IsOpmDevice(e.Device))
            {
                this.msgHub.Publish(new OpmBleDeviceConnectionLost { Device = e.Device });
            }
        }

        void OnDeviceConnected(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            if (OpmDeviceFactory.IsOpmDevice(e.Device))
            {
                this.msgHub.Publish(new OpmBleDeviceConnected { Device = e.Device });
            }
        }

        public async Task<IDevice> ConnectDeviceAsync(Guid deviceGuid, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // A token that is already cancelled throws OperationCanceledException, which the
                // catch below does not handle.
                cancellationToken.ThrowIfCancellationRequested();

                // Connects directly rather than through auto-connect and forces the BLE transport.
                var parms = new ConnectParameters(autoConnect: false, forceBleTransport: true);
                return await this.adapter.ConnectToKnownDeviceAsync(deviceGuid, parms, cancellationToken);
            }
            catch (DeviceConnectionException)
            {
                // This message carries no Device, so subscribers must handle a null Device; the
                // caller gets null instead of an exception.
                this.msgHub.Publish(new OpmBleDeviceConnectionLost());
                return null;
            }
        }

        public async Task DisconnectDeviceAsync(IDevice device)
        {
            try
            {
                await this.adapter.DisconnectDeviceAsync(device);
            }
            catch (Exception ex)
            {
                // Only a device connection failure is reported as a disconnect; any other
                // exception is rethrown.
                if (!IsDeviceConnectionException(ex))
                    throw;

                // Published with the device the caller passed, so subscribers get the same message
                // type as for a disconnect the adapter reports.
                this.msgHub.Publish(new OpmBleDeviceDisconnected { Device = device });
            }
        }

        private bool IsDeviceConnectionException(Exception exception)
        {
            return exception is DeviceConnectionException;
        }

        public void Dispose()
        {
            // After these removals, adapter events are no longer republished by this instance.
            this.adapter.DeviceConnected -= this.OnDeviceConnected;
            this.adapter.DeviceConnectionLost -= this.OnDeviceConnectionLost;
            this.adapter.DeviceDisconnected -= this.OnDeviceDisconnected;
        }
    }
}
