/*
 * Declares Bluetooth LE operations through Plugin.BLE, each taking an IOpmSession and naming
 * targets by service and characteristic Guid. The operations are looking up a characteristic,
 * starting and stopping notifications, writing command bytes, reading bytes or a string, and a
 * combined device call.
 */
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface ICommunicationAdapter
    {
        Task<ICharacteristic> GetCharacteristicAsync(IOpmSession session, Guid svcId, Guid chrId);
        Task StartNotifyAsync(IOpmSession session, Guid svcId, Guid characterId);
        /// <summary>
        /// Unlike StartNotifyAsync, this takes the ICharacteristic object, so callers keep it, e.g.
        /// from GetCharacteristicAsync.
        /// </summary>
        Task StopNotifyAsync(IOpmSession session, Guid svcId, ICharacteristic characteristic);
        Task SetValueAsync(IOpmSession session, Guid svc, Guid cmdChr, byte[] command, CancellationToken cancellationToken = default(CancellationToken));
        Task<byte[]> GetValueAsync(IOpmSession session, Guid svcId, Guid chrId);
        Task<string> GetValueAsStringAsync(IOpmSession session, Guid svcId, Guid chrId);
        Task CallToDeviceAsync(IOpmSession session, Guid svc, Guid cmdCharacId, byte[] paramBytes, CancellationToken cancellationToken);
    }
}
