/*
 * Declares connecting a Plugin.BLE device found by its Guid, which returns the IDevice later
 * passed to disconnect.
 */
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IConnectionAdapter
    {
        Task<IDevice> ConnectDeviceAsync(Guid deviceGuid, CancellationToken cancellationToken = default(CancellationToken));
        Task DisconnectDeviceAsync(IDevice device);
    }
}
