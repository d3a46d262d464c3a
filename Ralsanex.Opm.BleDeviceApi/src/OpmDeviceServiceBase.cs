using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Opm.Core;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Opm.BleDeviceApi
{
	/// <summary>
	/// Base class for OPM device specific services.
	/// </summary>
	public abstract class OpmDeviceServiceBase : IDisposable
	{
		private readonly MessageHubSubscription<OpmCharacteristicNotified> characteristicNotifiedSubscription;
		private readonly object sync = new object();
		/// <summary>
		/// Keyed by characteristic id, holding the callback, its state and the service id it was
		/// registered under. There is one entry per characteristic, and registering again replaces
		/// the previous callback.
		/// </summary>
		private readonly Dictionary<Guid, Tuple<Action<object, byte[]>, object, Guid>> notifyCallbacks = new Dictionary<Guid, Tuple<Action<object, byte[]>, object, Guid>>();
		private readonly Dictionary<Guid, ICharacteristic> charactersList = new Dictionary<Guid, ICharacteristic>();


		/// <summary>
		/// Create new instance of OPM service base.
		/// </summary>
		/// <param name="svcId">OPM service UUID.</param>
		/// <param name="msgHub">Message hub for system notifications.</param>
		/// <param name="session">OPM session information.</param>
		/// <param name="adapter">OPM device adapter service interface.</param>
		public OpmDeviceServiceBase(Guid svcId, IMessageHub msgHub, IOpmSession session, ICommunicationAdapter adapter)
		{
			SvcId = svcId;
			MessageHub = msgHub;
			Session = session;
			Adapter = adapter;
			// Every instance subscribes to every characteristic notification on the hub.
			// OnCharacteristicNotified keeps only ids that are present in notifyCallbacks.
			characteristicNotifiedSubscription = MessageHub.CreateSubscription<OpmCharacteristicNotified>(OnCharacteristicNotified);
		}

		/// <summary>
		/// Cleanup service base.
		/// </summary>
		public virtual void Dispose()
		{
			characteristicNotifiedSubscription.Dispose();
		}

		/// <summary>
		/// OPM service UUID.
		/// </summary>
		protected Guid SvcId { get; }

		/// <summary>
		/// Message hub for system notifications.
		/// </summary>
		protected IMessageHub MessageHub { get; }

		/// <summary>
		/// OPM session information.
		/// </summary>
		protected IOpmSession Session { get; }

		/// <summary>
		/// OPM device adapter service interface.
		/// </summary>
		protected ICommunicationAdapter Adapter { get; private set; }

		/// <summary>
		/// Handle OPM device exceptions.
		/// </summary>
		/// <param name="ex">Exception object.</param>
		protected virtual void HandleException(Exception ex)
		{
			// Only cancellation propagates; every other exception is swallowed here unless a
			// derived class overrides this.
			if (ex is OperationCanceledException)
				throw ex;
		}

		/// <summary>
		/// Get OPM device characteristic from adapter service.
		/// </summary>
		/// <param name="chrId">Characteristic UUID.</param>
		protected async Task GetCharacteristicAsync(Guid chrId)
		{
			ICharacteristic ch = await Adapter.GetCharacteristicAsync(Session, SvcId, chrId);
			if (ch != null)
			{
				// A null result is not cached, and UnregisterNotifyCallbackAsync then skips that
				// id.
				charactersList[chrId] = ch;
			}
		}

		/// <summary>
		/// Cleanup characteristics.
		/// </summary>
		protected void CleanupCharacteristicList()
		{
			charactersList?.Clear();
		}
		 
		/// <summary>
		/// Subscribe to receive notification from OPM device characteristic.
		/// </summary>
		/// <param name="chrId">Characteristic UUID.</param>
		/// <param name="callback">Callback which is called to the characteristic changes.</param>
		/// <param name="state">Any object kind or null.</param>
		protected Task RegisterNotifyCallbackAsync(Guid chrId, Action<object, byte[]> callback, object state)
		{
			lock (sync)
			{
				notifyCallbacks[chrId] = new Tuple<Action<object, byte[]>, object, Guid>(callback, state, SvcId);
				// The callback entry is stored before notifications are started, so a notification
				// that arrives right away finds it.
				return Adapter.StartNotifyAsync(Session, SvcId, chrId);
			}
		}

		/// <summary>
		/// Unsubscribe from receiving notification from OPM device characteristic.
		/// </summary>
		/// <param name="chrId">Characteristic UUID.</param>
		protected Task UnregisterNotifyCallbackAsync(Guid chrId)
		{
			lock (sync)
			{
				// Both the callback and the cached characteristic must exist. Otherwise the entry
				// stays in place and no stop request is sent.
				if (notifyCallbacks.ContainsKey(chrId) && charactersList.ContainsKey(chrId))
				{
					Tuple<Action<object, byte[]>, object, Guid> state = notifyCallbacks[chrId];
					notifyCallbacks.Remove(chrId);
					return Adapter.StopNotifyAsync(Session, state.Item3, charactersList[chrId]);
				}
			}

			return Task.CompletedTask;
		}

		private void OnCharacteristicNotified(OpmCharacteristicNotified e)
		{
			Tuple<Action<object, byte[]>, object, Guid> state;
			lock (sync)
			{
				// The lock covers only the lookup, so the callback runs outside it and may
				// register or unregister without blocking on sync.
				notifyCallbacks.TryGetValue(e.Characteristic.Id, out state);
			}
			// Notifications for ids without a registered callback are ignored.
			state?.Item1.Invoke(e.Characteristic, e.Data);
		}
	}
}
