/*
 * Handles disconnecting the current device when the session manager reports a closed session, or
 * when a caller asks for it. Disconnecting closes the local report that is resolved from the IoC
 * container. It then asks the connection service to drop the session device and resets the
 * navigation stack. Hub subscriptions are kept by Guid so Dispose can remove every subscription
 * this instance made. IsDeviceConnected is a plain settable flag that DisconnectAsync checks and
 * clears.
 */
using System;
using Ralsanex.Opm.BleDeviceApi;
using System.Collections.Generic;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;

namespace Ralsanex.TestFlow.Plugin.Opm.Services
{
    internal class DeviceService : IDeviceService
    {
        private readonly IDeviceConnectionService deviceConnectionService;
        private readonly IOpmSessionManager sessionManager;
        private readonly ApplicationStates appStates;
        private readonly IMessageHub messageHub;
        private IFirmwareService firmwareService;
        /// <summary>
        /// Holds the tokens returned by messageHub.Subscribe, so ClearSubscriptions can unsubscribe
        /// each one.
        /// </summary>
        private readonly List<Guid> subscriptions = new List<Guid>();
        public bool IsDeviceConnected { get; set; }

        private IOpmSession Session => sessionManager.CurrentSession;


        public DeviceService(ApplicationStates appStates, IMessageHub messageHub, IOpmSessionManager sessionManager,
            IDeviceConnectionService deviceConnectionService, IFirmwareService firmwareService)
        {
            this.messageHub = messageHub;
            this.sessionManager = sessionManager;
            this.deviceConnectionService = deviceConnectionService;
            this.appStates = appStates;
            this.firmwareService = firmwareService;
            // Subscribes during construction, so every instance reacts to session-closed messages
            // until it is disposed.
            Subscribe<OpmDeviceSessionClosed>(OnDeviceSessionClosed);
        }


        public async Task DisconnectAsync()
        {
            // The flag is cleared before the first await. A second call that arrives while the
            // disconnect is still running, for example from a session-closed message, sees false
            // and does nothing.
            if (IsDeviceConnected)
            {
                IsDeviceConnected = false;
                Factory.IocInstance.Get<IFileService>().CloseLocalReport();

                // With no connection service the report is still closed, but the navigation stack
                // is not reset.
                if (deviceConnectionService != null)
                {
                    await deviceConnectionService.DisconnectCurrentSessionDeviceAsync();
                    // Resetting only after the disconnect completes means navigation changes once
                    // the device is actually released.
                    appStates.ResetNavigationStack();
                }
            }
        }


        public virtual void Dispose()
        {
            ClearSubscriptions();
        }


        /// <summary>
        /// The handler is async void, so the hub does not wait for the disconnect to finish.
        /// </summary>
        private async void OnDeviceSessionClosed(OpmDeviceSessionClosed obj)
        {
            await DisconnectAsync();
        }

        private void Subscribe<T>(Action<T> action)
        {
            var guid = messageHub.Subscribe(action);
            subscriptions.Add(guid);
        }

        private void ClearSubscriptions()
        {
            foreach (var sub in subscriptions)
            {
                messageHub.Unsubscribe(sub);
            }

            // The list is emptied so a second Dispose does not unsubscribe the same tokens again.
            subscriptions.Clear();
        }
    }
}
