/*
 * Tracks the Wi-Fi state of the device behind the current OLX session and forwards Wi-Fi commands
 * to its settings service. On construction and on each session-opened message, it reads the
 * current state and connected network and subscribes to WlanStateChanged. Those events are queued
 * under a lock and replayed in order by one background task, which refreshes WifiState,
 * ConnectedNetwork and ConnectedWifiName and then raises WifiStateChanged. Session-closed messages
 * and Dispose stop that task, while the turn-up and turn-down commands stop it for the duration of
 * the command and restart it afterwards.
 */
using Easy.MessageHub;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public class WifiService : IWifiService, IDisposable
    {
        public const int maxConnectionCheckCount = 4;

        public event EventHandler<WlanStateEventArgs> WifiStateChanged;
        public int MaxConnectionCheckCount => maxConnectionCheckCount;
        public int ConnectionCheckCount { get; set; }
        public WlanState WifiState { get; set; }
        public WifiNetwork RequestedNetwork { get; set; }
        public WifiNetwork ConnectedNetwork { get; set; }
        public WifiNetwork SelectedWifiNetwork { get; set; }
        public WifiNetwork NetworkToForget { get; set; }

        private readonly IOffJobResultService resultService;
        private readonly IMessageHub messageHub;
        private readonly Guid guidSessionOpened;
        private readonly Guid guidSessionClosed;

        private string connectedWifiName;
        public string ConnectedWifiName
        {
            get { return connectedWifiName; }
            // Every assignment publishes OnConnectedWifiUpdated, even when the name is unchanged,
            // including the assignment made in the constructor.
            set
            {
                connectedWifiName = value;
                messageHub.Publish(new OnConnectedWifiUpdated());
            }
        }
        private readonly string disabled = Resources.Resources.Disabled;
        private readonly string notConnected = Resources.Resources.NotConnected;

        /// <summary>
        /// Guards wlanStateQueue, which the device event thread fills and the worker task drains;
        /// wlanEventsSignal wakes the worker after each enqueue.
        /// </summary>
        private readonly object sync = new object();
        private readonly Queue<WlanState> wlanStateQueue = new Queue<WlanState>();
        private readonly AutoResetEvent wlanEventsSignal = new AutoResetEvent(false);
        private volatile bool handleWlanEvents;
        private Task taskWlanEvents;
        private IOlxSession session;

        private CancellationTokenSource cancellationTokenSource;

        public WifiService(IOffJobResultService resultService, IMessageHub messageHub)
        {
            this.resultService = resultService;
            this.messageHub = messageHub;

            WifiState = WlanState.Down;
            ConnectedWifiName = disabled;

            cancellationTokenSource = new CancellationTokenSource();

            guidSessionOpened = messageHub.Subscribe<OlxDeviceSessionOpened>(OnDeviceSessionOpened);
            guidSessionClosed = messageHub.Subscribe<OlxDeviceSessionClosed>(OnDeviceSessionClosed);

            // Init is async void, so construction returns before the first Wi-Fi query finishes.
            Init();
        }

        private void OnDeviceSessionOpened(OlxDeviceSessionOpened obj)
        {
            Init();
        }

        private void OnDeviceSessionClosed(OlxDeviceSessionClosed e)
        {
            EndHandleWlanEvents();
        }

        /// <summary>
        /// Without a session or either device service, the state stays as it was and no events are
        /// handled. A failure while querying is swallowed and also leaves event handling stopped.
        /// </summary>
        private async void Init()
        {
            session = resultService.Session;

            if (session == null || session.DeviceStateService == null || session.DeviceSettingsService == null)
            {
                return;
            }

            try
            {
                await GetWifiInformation();

                BeginHandleWlanEvents();
            }
            catch (Exception)
            {
            }
        }

        private async Task GetWifiInformation()
        {
            WifiState = await session.DeviceStateService.GetWlanStateAsync();
            if ((WifiState & WlanState.Connected) != 0)
            { 
                ConnectedNetwork = await GetConnectedNetworkAsync();
            }
            else
            {
                ConnectedNetwork = null;
            }
            UpdateConnectedWifiName();
        }

        /// <summary>
        /// Runs on whichever thread raises the device event and only queues the state, so network
        /// lookups happen on the worker instead.
        /// </summary>
        private void DeviceStateService_WlanStateChanged(object sender, WlanStateEventArgs e)
        {
            lock (sync)
            {
                wlanStateQueue.Enqueue(e.State);
            }
            // Signalled after the lock is released. Several Sets before the worker waits collapse
            // into one wake-up, which is why the worker drains the whole queue.
            wlanEventsSignal.Set();
        }

        private void BeginHandleWlanEvents()
        {
            wlanStateQueue.Clear();
            handleWlanEvents = true;
            session.DeviceStateService.WlanStateChanged += DeviceStateService_WlanStateChanged;
            taskWlanEvents = Task.Run(async () =>
            {
                while (handleWlanEvents)
                {
                    // The 3000 ms timeout wakes the loop at least every three seconds, even with
                    // no signal.
                    wlanEventsSignal.WaitOne(3000);
                    if (!handleWlanEvents) break;

                    var readyEvents = new List<WlanState>();
                    // The queue is copied out under the lock so that awaits and event handlers run
                    // without holding it. For example, Down then Connected queued give two passes
                    // in that order and leave WifiState as Connected.
                    lock (sync)
                    {
                        while (handleWlanEvents && wlanStateQueue.Count > 0)
                        {
                            readyEvents.Add(wlanStateQueue.Dequeue());
                        }
                    }
                    foreach (var readyEvent in readyEvents)
                    {
                        if (!handleWlanEvents) break;

                        WifiState = readyEvent;

                        try
                        {
                            // A failed lookup counts as no connected network rather than stopping
                            // the worker.
                            ConnectedNetwork = (readyEvent & WlanState.Connected) != 0
                                ? await GetConnectedNetworkAsync()
                                : null;
                        }
                        catch (Exception)
                        {
                            ConnectedNetwork = null;
                        }
                            
                        UpdateConnectedWifiName();

                        // Raised on the worker task after the name update, so handlers see the new
                        // WifiState and ConnectedNetwork.
                        this.WifiStateChanged?.Invoke(this, new WlanStateEventArgs(readyEvent));
                    }
                }
            });
        }

        /// <summary>
        /// Only the exact Down value shows the disabled text. Any other state shows the SSID, or
        /// the not-connected text when there is no network or its SSID is empty.
        /// </summary>
        public void UpdateConnectedWifiName()
        {
            ConnectedWifiName = 
                WifiState == WlanState.Down ? 
                disabled : 
                GetConnectedWifiName();
        }

        private string GetConnectedWifiName()
        {
            if (ConnectedNetwork != null && !string.IsNullOrEmpty(ConnectedNetwork.Ssid))
            {
                return ConnectedNetwork.Ssid;
            }
            else
            {
                return notConnected;
            }
        }

        /// <summary>
        /// Does nothing when BeginHandleWlanEvents has not run since the last call.
        /// </summary>
        private void EndHandleWlanEvents()
        {
            if (taskWlanEvents == null)
            {
                return;
            }
            // Unsubscribes first so no new states are queued, then clears the flag and signals so
            // the worker leaves its wait, then blocks until it ends. A WifiStateChanged handler
            // must not call this, because Wait would then wait on the task running that handler.
            session.DeviceStateService.WlanStateChanged -= DeviceStateService_WlanStateChanged;
            handleWlanEvents = false;
            wlanEventsSignal.Set();
            taskWlanEvents.Wait();
            taskWlanEvents = null;
        }

        public void Dispose()
        {
            // Hub subscriptions are removed first so that a late session-opened message cannot
            // restart handling after it has stopped.
            messageHub.Unsubscribe(guidSessionOpened);
            messageHub.Unsubscribe(guidSessionClosed);
            EndHandleWlanEvents();

            cancellationTokenSource.Dispose();
            cancellationTokenSource = null;
        }

        public bool IsWifiUp()
        {
            // Rejects the exact Down value and also any combined state that has Down's flag bits
            // set.
            if (WifiState != WlanState.Down && (WifiState & WlanState.Down) == 0)
            {
                return true;
            }
            return false;
        }

        public async Task TurnWifiUpAsync()
        {
            // Handling is stopped during the command, so state changes raised meanwhile are not
            // queued. The finally block restarts it even if the command throws, but WifiState is
            // not refreshed until the next WlanStateChanged event.
            EndHandleWlanEvents();

            try
            {
                await session.DeviceSettingsService.TurnWlanUpAsync();
            }
            finally
            {
                BeginHandleWlanEvents();
            }
        }

        public async Task TurnWifiDownAsync()
        {
            EndHandleWlanEvents();

            try
            {
                await session.DeviceSettingsService.TurnWlanDownAsync();
            }
            finally
            {
                BeginHandleWlanEvents();
            }
        }

        public async Task BeginWifiScanAsync()
        {
            // These pass-throughs need the session read by Init; if Init found none, session is
            // null and the calls throw.
            await session.DeviceSettingsService.BeginWlanScanAsync();
        }

        public async Task ConnectToWifiAsync(WifiConnRequest connReq)
        {
            await session.DeviceSettingsService.ConnectWlanNetworkAsync(connReq, cancellationTokenSource.Token);
        }

        public async Task ForgetSavedWifiAsync(int netId)
        {
            await session.DeviceSettingsService.ForgetWlanNetworkAsync(netId);
        }

        public async Task<List<WifiNetwork>> GetScannedNetworksAsync()
        {
            return await session.DeviceSettingsService.GetWlanScannedNetworksAsync(cancellationTokenSource.Token);
        }

        public async Task<WifiNetwork> GetConnectedNetworkAsync()
        {
            return await session.DeviceSettingsService.GetWlanConnectedNetworkAsync(cancellationTokenSource.Token);
        }
    }
}
