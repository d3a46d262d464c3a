/*
 * Represents an OPM device that opens a BLE connection, returning the Plugin.BLE device, and
 * closes it again.
 */
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Ralsanex.Opm.Core;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IOpmDevice
    {
        string Uuid { get; }
        string Name { get; }

        Task<IDevice> ConnectAsync(CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Takes an IDevice, such as the one ConnectAsync returns.
        /// </summary>
        Task DisconnectAsync(IDevice bleDevice);
        /// <summary>
        /// Builds a DeviceIdentity, the type that IOpmDeviceFactory.CreateOpmDevice also accepts.
        /// </summary>
        DeviceIdentity CreateIdentity();
    }
}
