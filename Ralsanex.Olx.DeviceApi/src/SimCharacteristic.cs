/*
 * Implements a GATT characteristic in memory whose read, write and notify behaviour comes from
 * delegates passed in by the owning simulated service. The Can* flags follow from which delegates
 * are present, and the cached _value is what Value, StringValue and a read without a delegate
 * return. Notifications are simulated by running the notify delegate on the thread pool with a
 * cancellation token; the delegate pushes data by setting Value, which raises ValueUpdated.
 * StartUpdatesAsync and StopUpdatesAsync are guarded by _isNotifying, so a repeated call of either
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Ralsanex.Olx.DeviceApi
{
    internal class SimCharacteristic : ICharacteristic
    {
        #region members

        /// <summary>
        /// Cached bytes; set by the constructor, WriteAsync and the Value setter, but never by a
        /// delegate read.
        /// </summary>
        byte[] _value;
        readonly Func<Task<byte[]>> _readDelegate;
        readonly Func<byte[], Task<bool>> _writeDelegate;
        /// <summary>
        /// Receives the token to stop on and this characteristic, whose Value it sets to publish
        /// data.
        /// </summary>
        readonly Func<CancellationToken, SimCharacteristic, Task> _notifyDelegate;

        #endregion

        #region private notify

        Task _notifyTask;
        /// <summary>
        /// Guards start and stop so each takes effect once per notify cycle.
        /// </summary>
        volatile bool _isNotifying;
        CancellationTokenSource _notifyingCts;

        #endregion

        #region public ctor

        /// <summary>
        /// Read Only
        /// </summary>
        public SimCharacteristic(Guid id, string name, IService svc,
            Func<Task<byte[]>> readDelegate = null)
            : this(id, name, new byte[0], svc,
                  readDelegate, null, null)
        { }


        /// <summary>
        /// Capabilities follow the delegates: the Command characteristic, built with only a write
        /// delegate, has CanWrite true and CanRead and CanUpdate false.
        /// </summary>
        public SimCharacteristic(Guid id, string name, byte[] initValue, IService svc,
            Func<Task<byte[]>> readDelegate = null,
            Func<byte[], Task<bool>> writeDelegate = null,
            Func<CancellationToken, SimCharacteristic, Task> notifyDelegate = null,
            bool writeWithResponse = false)
        {
            Id = id;
            Uuid = id.ToString();
            Name = name;
            CanRead = readDelegate != null;
            CanWrite = writeDelegate != null;
            CanUpdate = notifyDelegate != null;
            Service = svc;

            // WriteType is assigned only for writable characteristics; the others keep the enum's
            // default.
            if (CanWrite)
                WriteType = writeWithResponse ? CharacteristicWriteType.WithResponse : CharacteristicWriteType.WithoutResponse;

            _value = initValue;
            _readDelegate = readDelegate;
            _writeDelegate = writeDelegate;
            _notifyDelegate = notifyDelegate;
        }

        #endregion

        #region ICharacteristic

        public Guid Id { get; }

        public string Uuid { get; }

        public string Name { get; }

        public byte[] Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // Raising ValueUpdated here is how notify delegates deliver data to subscribers.
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }

        public string StringValue => Encoding.UTF8.GetString(_value);

        /// <summary>
        /// Reports every property flag regardless of CanRead, CanWrite and CanUpdate.
        /// </summary>
        public CharacteristicPropertyType Properties => CharacteristicPropertyType.Read | CharacteristicPropertyType.Write | CharacteristicPropertyType.Notify | CharacteristicPropertyType.Indicate;

        public CharacteristicWriteType WriteType { get; set; }

        public bool CanRead { get; }

        public bool CanWrite { get; }

        public bool CanUpdate { get; }

        public IService Service { get; }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task<IDescriptor> GetDescriptorAsync(Guid id, CancellationToken cancellationToken = default)
        {
            // No descriptors are simulated; both descriptor lookups return null.
            return Task.FromResult((IDescriptor)null);
        }

        public Task<IReadOnlyList<IDescriptor>> GetDescriptorsAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult((IReadOnlyList<IDescriptor>)null);
        }

        public async Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
        {
            // A read delegate takes precedence, and its result is returned without updating
            // _value.
            if (_readDelegate != null)
                return await _readDelegate();
            
            return await Task.FromResult(_value);
        }

        public Task StartUpdatesAsync()
        {
            StartNotifying();
            return Task.CompletedTask;
        }

        void StartNotifying()
        {
            if (_isNotifying)
                return;

            // The previous cycle's token source is disposed only here, on the next start, after a
            // stop has cancelled it.
            _notifyingCts?.Dispose();
            _notifyingCts = new CancellationTokenSource();
            // Set before the null check so a start without a notify delegate still pairs with a
            // later stop.
            _isNotifying = true;

            if (_notifyDelegate == null)
                return;

            _notifyTask = Task.Run(() =>
            {
                try
                {
                    // Exceptions thrown while the delegate is being called are written to the
                    // console instead of faulting the task.
                    _notifyDelegate(_notifyingCts.Token, this);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine($"NOTIFY delegate '{Id}' exception: {e}");
                }
            });
        }

        public Task StopUpdatesAsync()
        {
            return StopNotifying();
        }

        async Task StopNotifying()
        {
            if (!_isNotifying)
                return;

            _isNotifying = false;
            // Cancelling the token is what ends a polling notify delegate's loop.
            _notifyingCts?.Cancel();
            await (_notifyTask ?? Task.CompletedTask);
            _notifyTask = null;
        }

        public async Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            // The cached value is replaced before the write delegate runs, so it changes even if
            // the delegate reports failure; ValueUpdated is not raised.
            _value = data;
            return await _writeDelegate(data);
        }

        #endregion
    }
}
