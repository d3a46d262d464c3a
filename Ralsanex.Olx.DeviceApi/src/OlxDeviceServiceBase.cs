/*
 * Shared base for the device services. It holds the service id, message hub, session and adapter,
 * and routes characteristic notifications from the hub to per-characteristic callbacks. Each
 * instance subscribes to OlxCharacteristicNotified when it is constructed, receives every such
 * message, and dispatches only those whose characteristic id it has registered. Registration
 * stores the callback and asks the adapter to start notifications; unregistration and Dispose stop
 * them. HandleException sets the error policy of the derived services: cancellation propagates and
 * every other exception is absorbed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using static System.String;

namespace Ralsanex.Olx.DeviceApi
{
    internal abstract class OlxDeviceServiceBase : IDisposable
    {
        private readonly MessageHubSubscription<OlxCharacteristicNotified> _characteristicNotifiedSubscription;

        private readonly object _sync = new object();
        /// <summary>
        /// Keyed by characteristic id alone. Each entry holds the callback, its state object and
        /// the service id to stop notifications on. Registering the same id twice replaces the
        /// earlier callback.
        /// </summary>
        private readonly Dictionary<Guid, Tuple<Action<object, byte[]>, object, Guid>> _notifyCallbacks = new Dictionary<Guid, Tuple<Action<object, byte[]>, object, Guid>>();

        public OlxDeviceServiceBase(
            Guid svcId,
            IMessageHub msgHub,
            IOlxSession session,
            ICommunicationAdapter adapter)
        {
            this.SvcId = svcId;
            this.MessageHub = msgHub;
            this.Session = session;
            this.Adapter = adapter;

            _characteristicNotifiedSubscription = this.MessageHub.CreateSubscription<OlxCharacteristicNotified>(OnCharacteristicNotified);
        }

        public virtual void Dispose()
        {
            // Notifications are stopped only for Ox1 devices. For other kinds the entries stay,
            // but disposing the subscription below ends any further dispatch to them.
            if (this.Session != null && this.Session.OlxDevice != null && this.Session.OlxDevice.Kind == DeviceKind.Ox1)
            {
                UnregisterAllNotifyCallbacks();
            }

            _characteristicNotifiedSubscription.Dispose();
        }

        protected Guid SvcId { get; }

        protected IMessageHub MessageHub { get; }

        protected IOlxSession Session { get; }

        protected ICommunicationAdapter Adapter { get; private set; }

        protected virtual void HandleException(Exception ex)
        {
            // Every other exception returns normally, which is why the derived services fall back
            // to empty lists, null or a default value after a failure.
            if (ex is OperationCanceledException)
            {
                throw ex;
            }
        }

        protected Task RegisterNotifyCallbackAsync(Guid chrId, Action<object, byte[]> callback, object state = null)
        {
            lock (_sync)
            {
                _notifyCallbacks[chrId] = new Tuple<Action<object, byte[]>, object, Guid>(callback, state, this.SvcId);
                // The start request is issued while the lock is held, and its task is returned for
                // the caller to await.
                return this.Adapter.StartNotifyAsync(this.Session, this.SvcId, chrId);
            }
        }

        protected Task UnregisterNotifyCallbackAsync(Guid chrId)
        {
            lock (_sync)
            {
                // An unknown id changes nothing and gets a completed task.
                if (_notifyCallbacks.ContainsKey(chrId))
                {
                    var t = _notifyCallbacks[chrId];
                    _notifyCallbacks.Remove(chrId);
                    return this.Adapter.StopNotifyAsync(this.Session, t.Item3, chrId);
                }
            }

            return Task.CompletedTask;
        }

        private void UnregisterAllNotifyCallbacks()
        {
            lock (_sync)
            {
                foreach (var key in _notifyCallbacks.Keys)
                {
                    var t = _notifyCallbacks[key];
                    this.Adapter.StopNotifyAsync(this.Session, t.Item3, key);
                }
                _notifyCallbacks.Clear();
            }
        }

        private void OnCharacteristicNotified(OlxCharacteristicNotified e)
        {
            Tuple<Action<object, byte[]>, object, Guid> t = null;
            lock (_sync)
            {
                // The lookup happens under the lock, but the callback runs outside it so that a
                // slow handler does not hold up registration on other threads. Messages for
                // unregistered ids are ignored.
                _notifyCallbacks.TryGetValue(e.CharacteristicId, out t);
            }

            if (t != null)
            {
                t.Item1(t.Item2, e.Data);
            }
        }
    }
}
