/*
 * Identifies a device by UUID and name, and hands connecting and disconnecting to a connection
 * adapter.
 */
using Ralsanex.Opm.Core;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    public class OpmDevice : IOpmDevice
    {
        private readonly IConnectionAdapter connectionAdapter;

        public OpmDevice(IConnectionAdapter connectionAdapter, string uuid, string name)
        {
            this.connectionAdapter = connectionAdapter;

            Uuid = uuid;
            Name = name;
        }

        public string Uuid { get; }
        public string Name { get; }

        /// <summary>
        /// Uuid must parse as a GUID, because new Guid throws FormatException otherwise, before the
        /// adapter is ever called.
        /// </summary>
        public virtual async Task<IDevice> ConnectAsync(CancellationToken cancellationToken = default)
            => await connectionAdapter.ConnectDeviceAsync(new Guid(Uuid), cancellationToken);

        public virtual async Task DisconnectAsync(IDevice bleDevice)
            => await connectionAdapter.DisconnectDeviceAsync(bleDevice);

        /// <summary>
        /// Returns a new identity holding only Uuid and Name.
        /// </summary>
        public DeviceIdentity CreateIdentity() => new DeviceIdentity(Uuid, Name);
    }
}
