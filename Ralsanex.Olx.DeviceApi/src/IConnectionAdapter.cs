/*
 * Declares connecting to a BLE device by Guid, with optional cancellation, which returns a
 * Plugin.BLE IDevice, and disconnecting that IDevice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;

namespace Ralsanex.Olx.DeviceApi
{
    interface IConnectionAdapter
    {
        Task<IDevice> ConnectDeviceAsync(Guid deviceGuid, CancellationToken cancellationToken = default(CancellationToken));
        Task DisconnectDeviceAsync(IDevice device);
    }
}
