/*
 * Keeps track of whether a device is connected and tears the connection down, either on request or
 * when an OlxDeviceSessionClosed message arrives on the message hub. DisconnectAsync closes the
 * local report on the UI thread, stops result downloading, then disconnects the session and resets
 * navigation. Every hub subscription made through Subscribe is recorded so that Dispose can remove
 * them all.
 */
using System;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public class DeviceService : IDeviceService
    {
        private readonly IDeviceConnectionService deviceConnectionService;
        private readonly IOffJobResultService resultService;
        private readonly ApplicationStates appStates;
        private readonly IMessageHub messageHub;

        public bool IsDeviceConnected { get; set; }
        /// <summary>
        /// Ids returned by the hub, kept so that ClearSubscriptions can unsubscribe each handler it
        /// added.
        /// </summary>
        private readonly List<Guid> subscriptions = new List<Guid>();

        public DeviceService(
            ApplicationStates appStates,
            IMessageHub messageHub,
            IDeviceConnectionService deviceConnectionService,
            IOffJobResultService resultService)
        {
            this.messageHub = messageHub;
            this.deviceConnectionService = deviceConnectionService;
            this.resultService = resultService;
            this.appStates = appStates;
            // Subscribes from the constructor, so a session-close message can trigger
            // DisconnectAsync from the moment the service exists until Dispose.
            Subscribe<OlxDeviceSessionClosed>(OnDeviceSessionClosed);
        }

        public async Task DisconnectAsync()
        {
            if (IsDeviceConnected)
            {
                // Cleared before the first await, so a second call or a second session-closed
                // message arriving during the disconnect finds the flag false and does nothing.
                IsDeviceConnected = false;

                var fileService = Factory.IocInstance.Get<IFileService>();

                // Report closing is queued onto the Xamarin.Forms main thread and is not awaited,
                // so it may run after the steps below.
                Device.BeginInvokeOnMainThread(() => { fileService.CloseLocalReport(); });

                resultService.StopDownloadSequence();

                if (deviceConnectionService != null)
                {
                    await deviceConnectionService.DisconnectCurrentSessionDeviceAsync();
                    appStates.ResetNavigationStack(false);
                }
            }
        }

        public virtual void Dispose()
        {
            ClearSubscriptions();
        }

        /// <summary>
        /// Hub handlers are Action&lt;T&gt;, so this async void wrapper is what lets the awaitable
        /// disconnect be started from a message.
        /// </summary>
        private async void OnDeviceSessionClosed(OlxDeviceSessionClosed obj)
        {
            await DisconnectAsync();
        }

        protected void Subscribe<T>(Action<T> action)
        {
            Guid subscriptionId = messageHub.Subscribe(action);
            subscriptions.Add(subscriptionId);
        }

        protected void ClearSubscriptions()
        {
            foreach (var subscriptionId in subscriptions)
            {
                messageHub.Unsubscribe(subscriptionId);
            }

            // The list is emptied after unsubscribing, so calling Dispose again has nothing left
            // to remove.
            subscriptions.Clear();
        }
    }
}
