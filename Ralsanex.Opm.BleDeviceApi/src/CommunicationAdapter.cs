/*
 * Reads, writes and subscribes to GATT characteristics of the device held by an OPM session,
 * turning raw Plugin.BLE calls into checked operations that throw on a missing service or
 * characteristic, an unsupported property or a failed result. Each GATT call is wrapped twice: the
 * gattLock semaphore admits one caller at a time, and the call itself runs through a
 * BleCommandQueue with TASK_WAIT_DELAY. The service list is fetched once and cached until the
 * adapter reports that a matching device disconnected or lost its connection, which also cancels
 * pending queued commands. Characteristic notifications are forwarded to the message hub as
 * OpmCharacteristicNotified messages.
 */
using Easy.MessageHub;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Utils;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace Ralsanex.Opm.BleDeviceApi
{
    public class  CommunicationAdapter : ICommunicationAdapter
    {
        /// <summary>
        /// Passed as the second argument of every EnqueueAsync call in this class, so service
        /// lookup, reads, writes and notify changes all use the same 10000.
        /// </summary>
        private const int TASK_WAIT_DELAY = 10000;
        readonly IMessageHub hub;
        /// <summary>
        /// Initial and maximum count of 1 lets only one caller run GATT work at a time.
        /// SemaphoreSlim is not reentrant, so a method holding it must not call another method here
        /// that waits on it; GetValueInternalAsync and SetValueInternalAsync take it twice, one
        /// acquisition after the other.
        /// </summary>
        private readonly SemaphoreSlim gattLock = new SemaphoreSlim(1, 1);
        private readonly BleCommandQueue bleCommandQueue;
        /// <summary>
        /// Null means not fetched yet or reset by a disconnect. The cache belongs to this instance
        /// and is not keyed by device, so every session using the adapter shares it.
        /// </summary>
        System.Collections.Generic.IReadOnlyList<IService> services;

        public CommunicationAdapter(IAdapter adapter, IMessageHub hub)
        {
            this.hub = hub;
            adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
            adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
            this.bleCommandQueue = new BleCommandQueue() { CommandQueue = new System.Collections.Generic.Queue<IBleCommand>() };
        }

        /// <summary>
        /// Same reset as Adapter_DeviceDisconnected: clearing the cache makes the next
        /// GetCharacteristicAsync fetch services again, and queued commands are cancelled. Events
        /// for devices that IsOpmDevice rejects are ignored.
        /// </summary>
        protected virtual void Adapter_DeviceConnectionLost(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceErrorEventArgs e)
        {
            if (OpmDeviceFactory.IsOpmDevice(e.Device))
            {
                this.services = null;
                this.bleCommandQueue.CancelPending();
            }
        }

        protected virtual void Adapter_DeviceDisconnected(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            if (OpmDeviceFactory.IsOpmDevice(e.Device))
            {
                this.services = null;
                this.bleCommandQueue.CancelPending();
            }
        }

        public virtual async Task<byte[]> GetMeasurementIdListAsync(IOpmSession session, Guid svcId, Guid chrId)
        {
            return await this.GetValueInternalAsync(session, svcId, chrId);
        }

        /// <summary>
        /// Checks the session and its device before taking the lock, so these two errors never wait
        /// on other GATT work.
        /// </summary>
        public async Task<ICharacteristic> GetCharacteristicAsync(IOpmSession session, Guid svcId, Guid chrId)
        {
            if (session == null)
                throw new CommunicationException("There is no current session.");

            var device = session.BleDevice;
            if (device == null)
                throw new CommunicationException("There is no current device.");

            await this.gattLock.WaitAsync();
            try
            {
                // Services are fetched only on the first call after construction or after a reset;
                // later calls reuse the cached list.
                if (this.services == null)
                {
                    this.services = await this.bleCommandQueue.EnqueueAsync<System.Collections.Generic.IReadOnlyList<IService>>(async () =>
                    {
                        return await device.GetServicesAsync();
                    }, TASK_WAIT_DELAY);
                }

                // For example, with a cached list of two services where neither Id equals svcId,
                // FirstOrDefault returns null and the call throws before any characteristic lookup
                // is queued.
                var svcDevice = this.services.FirstOrDefault(s => s.Id.Equals(svcId));
                if (svcDevice == null)
                    throw new NullReferenceException($"Service '{svcId}' is missing.");

                var chr = await this.bleCommandQueue.EnqueueAsync<ICharacteristic>(async () =>
                {
                    return await svcDevice.GetCharacteristicAsync(chrId);
                }, TASK_WAIT_DELAY);
                if (chr == null)
                    throw new NullReferenceException($"Characteristic '{chrId}' is missing.");

                return chr;
            }
            finally
            {
                this.gattLock.Release();
            }
        }

        private async Task<byte[]> CharacteristicReadAsync(ICharacteristic chr)
        {
            await this.gattLock.WaitAsync();
            try
            {
                return await this.bleCommandQueue.EnqueueAsync<byte[]>(async () => await chr.ReadAsync(), TASK_WAIT_DELAY);
            }
            finally
            {
                this.gattLock.Release();
            }
        }

        public virtual async Task<string> GetValueAsStringAsync(IOpmSession session, Guid svcId, Guid chrId)
        {
            var data = await this.GetValueInternalAsync(session, svcId, chrId);

            // Decodes every byte of the read as UTF-8; an empty read gives an empty string.
            return Encoding.UTF8.GetString(data);
        }

        public virtual async Task<byte[]> GetValueAsync(IOpmSession session, Guid svcId, Guid chrId)
        {
            return await this.GetValueInternalAsync(session, svcId, chrId);
        }

        private async Task<byte[]> GetValueInternalAsync(IOpmSession session, Guid svcId, Guid chrId)
        {
            var chr = await this.GetCharacteristicAsync(session, svcId, chrId);
            if (!chr.CanRead)
                throw new NotSupportedException($"Cannot read characteristic '{chrId}'");

            byte[] data = await this.CharacteristicReadAsync(chr);
            // A null read result becomes ReadCharacteristicException; an empty array is returned
            // as is.
            if (data == null)
                throw new ReadCharacteristicException(chrId);

            return data;
        }

        public virtual async Task StartNotifyAsync(IOpmSession session, Guid svcId, Guid chrId)
        {
            var chr = await this.GetCharacteristicAsync(session, svcId, chrId);
            if (!chr.CanUpdate)
                throw new NotSupportedException($"Cannot notify characteristic '{chrId}'");

            // Removing first leaves exactly one subscription when StartNotifyAsync is called again
            // for the same characteristic, so each value is published once. This runs outside the
            // lock, which GetCharacteristicAsync has already released.
            chr.ValueUpdated -= this.OnCharacteristicValueUpdated;
            chr.ValueUpdated += this.OnCharacteristicValueUpdated;

            await this.gattLock.WaitAsync();
            try
            {
                await this.bleCommandQueue.EnqueueAsync<bool>(async () =>
                {
                    await chr.StartUpdatesAsync();
                    return true;
                }, TASK_WAIT_DELAY);
            }
            finally
            {
                this.gattLock.Release();
            }
        }

        private void OnCharacteristicValueUpdated(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs e)
        {
            // The data is taken from e.Characteristic.Value when the event fires.
            this.hub.Publish(new OpmCharacteristicNotified { Characteristic = e.Characteristic, Data = e.Characteristic.Value });
        }

        public virtual async Task StopNotifyAsync(IOpmSession session, Guid svcId, ICharacteristic chr)
        {
            // The handler is removed even when StopUpdatesAsync is skipped below, so no further
            // messages are published for this characteristic.
            chr.ValueUpdated -= this.OnCharacteristicValueUpdated;

            await this.gattLock.WaitAsync();
            try
            {
                // After a disconnect the cache is null, so no stop command is queued to a device
                // that is gone.
                if (this.services != null && this.services.Any())
                {
                    await this.bleCommandQueue.EnqueueAsync<bool>(async () =>
                    {
                        await chr.StopUpdatesAsync();
                        return true;
                    }, TASK_WAIT_DELAY);
                }
            }
            finally
            {
                this.gattLock.Release();
            }
        }

        public async Task CallToDeviceAsync(IOpmSession session, Guid svc, Guid cmdChr, byte[] paramBytes, CancellationToken cancellationToken)
        {
            await this.SetValueInternalAsync(session, svc, cmdChr, paramBytes);
        }

        public virtual async Task SetValueAsync(IOpmSession session, Guid svc, Guid cmdChr, byte[] command, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The token is checked only here, before any GATT work; it is not passed on to the
            // queue.
            cancellationToken.ThrowIfCancellationRequested();

            await this.SetValueInternalAsync(session, svc, cmdChr, command);
        }

        private async Task SetValueInternalAsync(IOpmSession session, Guid svcId, Guid chrId, byte[] value)
        {
            var chr = await this.GetCharacteristicAsync(session, svcId, chrId);
            if (!chr.CanWrite)
                throw new NotSupportedException($"Cannot write characteristic '{chrId}'");

            var result = await this.CharacteristicWriteAsync(chr, value);
            // A write that reports false becomes WriteCharacteristicException.
            if (!result)
                throw new WriteCharacteristicException(chrId);
        }

        private async Task<bool> CharacteristicWriteAsync(ICharacteristic chr, byte[] value)
        {
            await this.gattLock.WaitAsync();
            try
            {
                return await this.bleCommandQueue.EnqueueAsync<bool>(async () => await chr.WriteAsync(value), TASK_WAIT_DELAY);
            }
            finally
            {
                this.gattLock.Release();
            }
        }
    }
}
