/*
 * Tracks whether a device session is open and tears it down, either when DisconnectAsync is called
 * or when an OlxDeviceSessionClosed message arrives on the message hub. The constructor subscribes
 * to that message. Each subscription Guid is kept so that Dispose can unsubscribe all of them.
 * Teardown runs in a fixed order: it clears the flag, stops the result download sequence,
 * disconnects the current session device and then resets the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Ralsanex.Kernos;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.Olx.Core.Models;
using Easy.MessageHub;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public class DeviceService : IDeviceService
    {
        private readonly IDeviceConnectionService deviceConnectionService;
        private readonly IOffJobResultService resultService;
        private readonly ApplicationStates appStates;

        private readonly IMessageHub messageHub;

        public bool IsDeviceConnected { get; set; } = false;

        private readonly List<Guid> subscriptions = new List<Guid>();

        public DeviceService(ApplicationStates appStates,
            IMessageHub messageHub,
            IDeviceConnectionService deviceConnectionService,
            IOffJobResultService resultService
            )
        {
            this.messageHub = messageHub;
            this.deviceConnectionService = deviceConnectionService;
            this.resultService = resultService;
            this.appStates = appStates;
            Subscribe<OlxDeviceSessionClosed>(OnDeviceSessionClosed);
        }

        public async Task DisconnectAsync()
        {
            if (IsDeviceConnected)
            {
                // The flag is cleared before the first await, so a second call that arrives during
                // the disconnect finds it false and does not repeat the teardown.
                IsDeviceConnected = false;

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
        /// The hub invokes a plain Action&lt;T&gt;, so this handler is async void and the publish
        /// call does not wait for the disconnect to finish.
        /// </summary>
        private async void OnDeviceSessionClosed(OlxDeviceSessionClosed obj)
        {
            await DisconnectAsync();
        }

        /// <summary>
        /// The returned Guid is recorded so that ClearSubscriptions can remove this handler later.
        /// </summary>
        protected void Subscribe<T>(Action<T> action)
        {
            var subscription = messageHub.Subscribe(action);
            subscriptions.Add(subscription);
        }

        protected void ClearSubscriptions()
        {
            foreach (var subscription in subscriptions)
            {
                messageHub.Unsubscribe(subscription);
            }

            // Clearing the list after unsubscribing means a second Dispose has nothing left to
            // unsubscribe.
            subscriptions.Clear();
        }
    }
}
