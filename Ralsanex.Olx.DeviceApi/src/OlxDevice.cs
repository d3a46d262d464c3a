/*
 * Represents an Ox1 device by uuid and name and leaves connecting and disconnecting to the shared
 * connection adapter. Kind and the connect and disconnect methods are virtual, so a subclass can
 * change them.
 */
using System;
using System.Threading;
using Ralsanex.Olx.Core;
using Plugin.BLE.Abstractions.Contracts;
using System.Threading.Tasks;

namespace Ralsanex.Olx.DeviceApi
{
    internal class OlxDevice : IOlxDevice
    {
        private readonly IConnectionAdapter _connectionAdapter;

        public OlxDevice(IConnectionAdapter connectionAdapter, string uuid, string name)
        {
            _connectionAdapter = connectionAdapter;

            Uuid = uuid;
            Name = name;
        }

        public string Uuid { get; }
        public string Name { get; }
        public virtual DeviceKind Kind => DeviceKind.Ox1;

        public virtual async Task<IDevice> ConnectAsync(CancellationToken cancellationToken = default)
        {
            // The stored uuid string is parsed as a Guid here, so a uuid that is not a valid Guid
            // throws on connect.
            return await _connectionAdapter.ConnectDeviceAsync(new Guid(Uuid), cancellationToken);
        }

        public virtual async Task DisconnectAsync(IDevice bleDevice)
        {
            await _connectionAdapter.DisconnectDeviceAsync(bleDevice);
        }

        public DeviceIdentity CreateIdentity()
        {
            // Builds a new identity from the current uuid, name and possibly overridden kind;
            // OlxSession seeds its DeviceInformation from it.
            return new DeviceIdentity(Uuid, Name, Kind);
        }
    }
}
