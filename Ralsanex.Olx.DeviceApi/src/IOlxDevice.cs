/*
 * Describes a known device by UUID, name and kind. ConnectAsync yields the Plugin.BLE IDevice that
 * DisconnectAsync takes, and CreateIdentity builds a DeviceIdentity.
 */
using System.Threading;
using System.Threading.Tasks;
using Ralsanex.Olx.Core;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    public interface IOlxDevice
    {
        string Uuid { get; }

        string Name { get; }

        DeviceKind Kind { get; }

        Task<IDevice> ConnectAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task DisconnectAsync(IDevice bleDevice);

        DeviceIdentity CreateIdentity();
    }
}
