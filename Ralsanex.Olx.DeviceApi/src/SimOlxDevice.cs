/*
 * Adapts the simulator to the OlxDevice model: connecting waits three seconds, builds a
 * SimBleDevice that activates a remote session, and announces the device on the message hub.
 * Disconnecting tears that device down and publishes a matching message.
 */
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Ralsanex.Olx.Core;
using Easy.MessageHub;
using System;

namespace Ralsanex.Olx.DeviceApi
{
    internal class SimOlxDevice : OlxDevice
    {
        readonly IIoc _ioc;
        readonly IMessageHub _msgHub;
        readonly IAppSettingsRepository _appSettingsRepo;

        public SimOlxDevice(IIoc ioc, IMessageHub msgHub, IConnectionAdapter adapter, IAppSettingsRepository appSettingsRepo, string uuid, string name)
            : base(adapter, uuid, name)
        {
            _ioc = ioc;
            _msgHub = msgHub;
            _appSettingsRepo = appSettingsRepo;
        }

        public override DeviceKind Kind => DeviceKind.SimOx1;

        public override async Task<IDevice> ConnectAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Cancelling the token during this delay throws TaskCanceledException before any
            // session is activated; the token is not passed any further.
            await Task.Delay(TimeSpan.FromSeconds(3), cancellationToken);

            // The sessions client is resolved from the container on each connect.
            var device = new SimBleDevice(_msgHub, _appSettingsRepo, _ioc.Get<ISimSessionsClient>(), Uuid, Name);
            await device.Connect();
            // Published only after Connect succeeds, so a refused session raises no connected
            // message.
            _msgHub.Publish(new OlxBleDeviceConnected { Device = device });
            return device;
        }

        public override async Task DisconnectAsync(IDevice bleDevice)
        {
            // Only devices created by this class are accepted; any other IDevice fails the cast
            // with InvalidCastException.
            var device = (SimBleDevice)bleDevice;
            await device.Disconnect();
            _msgHub.Publish(new OlxBleDeviceDisconnected { Device = device });
        }
    }
}
