/*
 * Exposes a device's state service to the app: it reads the WLAN state on demand and turns
 * notifications from two characteristics into .NET events. Registration is guarded by
 * isNotifyCallbackRegistered, so repeated calls subscribe only once, and unregistration resets
 * that flag even when it fails. Malformed notification payloads go to HandleException instead of
 * raising an event.
 */
using System;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Extentions;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.Olx.DeviceApi
{
    internal class OlxDeviceStateService : OlxDeviceServiceBase, IOlxDeviceStateService
    {
        public OlxDeviceStateService(IMessageHub msgHub, IOlxSession session, ICommunicationAdapter adapter) 
            : base(GattUuids.DeviceStateService, msgHub, session, adapter) { }

        public event EventHandler ForgetMeRequested;
        public event EventHandler<WlanStateEventArgs> WlanStateChanged;

        public async Task<WlanState> GetWlanStateAsync()
        {
            // The raw integer is cast straight to WlanState; C# does not check the value, so an
            // integer with no matching member still comes back as a WlanState.
            var intval = await Adapter.GetValueAsIntAsync(Session, GattUuids.DeviceStateService, GattUuids.WlanState);

            return (WlanState)intval;
        }

        /// <summary>
        /// True between a completed RegisterNotifyCallbackAsync and the next
        /// UnregisterNotifyCallbackAsync.
        /// </summary>
        private bool isNotifyCallbackRegistered;

        private void ForgetMeNotifyCallback(object state, byte[] value)
        {
            if (value == null || value.Length == 0)
            {
                HandleException(new CommunicationException());
                return;
            }

            // Only a first byte of 1 raises the event; for example [1] raises ForgetMeRequested,
            // while [0] or [2] is ignored without error.
            if (value[0] == 1)
            {
                ForgetMeRequested?.Invoke(this, EventArgs.Empty);
            }
        }

        private void WlanStateNotifyCallback(object state, byte[] value)
        {
            // A payload shorter than four bytes is treated as a communication error before
            // ToWlanState sees it.
            if (value == null || value.Length < 4)
            {
                HandleException(new CommunicationException());
                return;
            }

            var args = new Core.Models.WlanStateEventArgs(value.ToWlanState());

            WlanStateChanged?.Invoke(this, args);
        }

        public async Task RegisterNotifyCallbackAsync()
        {
            if (!isNotifyCallbackRegistered)
            {
                await RegisterNotifyCallbackAsync(GattUuids.ForgetMe, ForgetMeNotifyCallback);
                await RegisterNotifyCallbackAsync(GattUuids.WlanState, WlanStateNotifyCallback);

                // Set last, so if either registration throws, the flag stays false and a later
                // call subscribes both again.
                isNotifyCallbackRegistered = true;
            }
        }

        public async Task UnregisterNotifyCallbackAsync()
        {
            try
            {
                if (isNotifyCallbackRegistered)
                {
                    // Unsubscribes in the reverse order of registration.
                    await UnregisterNotifyCallbackAsync(GattUuids.WlanState);
                    await UnregisterNotifyCallbackAsync(GattUuids.ForgetMe);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Reset in finally so the service counts as unsubscribed even when an unregister
                // call threw and the exception was swallowed.
                isNotifyCallbackRegistered = false;
            }
        }
    }
}
