/*
 * Tracks a device's Wi-Fi state and connected network for the current session and forwards Wi-Fi
 * commands to the device settings service. Construction and session-open events from the message
 * hub start a background worker, and session-close events stop it. The device's state-change event
 * feeds a locked queue and wakes the worker, which applies each queued state in order, refreshes
 * the connected network and display name, and raises WifiStateChanged. Turning Wi-Fi up or down
 * pauses the worker around the device command.
 */
using Easy.MessageHub;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public class WifiService : IWifiService, IDisposable
    {
        public const int maxConnectionCheckCount = 4;
        private readonly IOffJobResultService resultService;
        private readonly IMessageHub messageHub;
        private readonly Guid guidSessionOpened;
        private readonly Guid guidSessionClosed;
        private CancellationTokenSource cancellationTokenSource;

        public event EventHandler<WlanStateEventArgs> WifiStateChanged;

        public int MaxConnectionCheckCount => maxConnectionCheckCount;
        public int ConnectionCheckCount { get; set; }
        public WlanState WifiState { get; set; }
        public WifiNetwork RequestedNetwork { get; set; }
        public WifiNetwork ConnectedNetwork { get; set; }
        public WifiNetwork SelectedWifiNetwork { get; set; }
        public WifiNetwork NetworkToForget { get; set; }
        private string connectedWifiName;
        /// <summary>
        /// The setter publishes OnConnectedWifiUpdated on every assignment, even when the name is
        /// unchanged, so messageHub must be set before the first assignment.
        /// </summary>
        public string ConnectedWifiName
        {
            get { return connectedWifiName; }
            set
            {
                connectedWifiName = value;
                messageHub.Publish(new OnConnectedWifiUpdated());
            }
        }
        /// <summary>
        /// Display texts are resolved once, when the service is created.
        /// </summary>
        private readonly string disabled = Resources.Resources.Disabled;
        private readonly string notConnected = Resources.Resources.NotConnected;

        /// <summary>
        /// The lock guards the queue between the event thread that fills it and the worker that
        /// drains it; the AutoResetEvent wakes the worker.
        /// </summary>
        readonly object sync = new object();
        readonly Queue<WlanState> wlanStateQueue = new Queue<WlanState>();
        readonly AutoResetEvent wlanEventsSignal = new AutoResetEvent(false);
        /// <summary>
        /// Volatile so the worker sees EndHandleWlanEvents clear the flag without taking the lock.
        /// </summary>
        volatile bool handleWlanEvents;
        Task taskWlanEvents;

        IOlxSession session;

        public WifiService(IOffJobResultService resultService, IMessageHub messageHub)
        {
            this.resultService = resultService;
            this.messageHub = messageHub;

            // Starts as disabled until Init reads the real state; messageHub is already assigned
            // because the name setter publishes.
            WifiState = WlanState.Disabled;
            ConnectedWifiName = disabled;

            cancellationTokenSource = new CancellationTokenSource();
            // The subscription ids are kept so Dispose can unsubscribe.
            guidSessionOpened = this.messageHub.Subscribe<OlxDeviceSessionOpened>(OnDeviceSessionOpened);
            guidSessionClosed = this.messageHub.Subscribe<OlxDeviceSessionClosed>(OnDeviceSessionClosed);
            // Init is async void, so the constructor returns at its first await and the state is
            // filled in later.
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
        /// Runs only when the session has both state and settings services. If reading the state
        /// throws, the empty catch leaves event handling off.
        /// </summary>
        private async void Init()
        {
            session = resultService.Session;
            if (session != null && session.DeviceStateService != null && session.DeviceSettingsService != null)
            {
                try
                {
                    await GetWifiInformation();
                    BeginHandleWlanEvents();
                }
                catch (Exception) //Some devices do not have the commands to use wifi. Exception should not be handled
                {
                }
            }
        }

        private async Task GetWifiInformation()
        {
            WifiState = await session.DeviceStateService.GetWlanStateAsync();
            // The network is fetched only when a connected or primary flag is set. Otherwise it
            // is cleared.
            if ((WifiState & WlanState.ConnectedOrPrimary) != 0)
            {
                ConnectedNetwork = await GetConnectedNetworkAsync();
            }
            else
            {
                ConnectedNetwork = null;
            }

            // Called after both state and network are set, since the name reads both.
            UpdateConnectedWifiName();
        }

        /// <summary>
        /// Runs on the thread that raises the device event; it only queues and signals, leaving
        /// device calls to the worker.
        /// </summary>
        private void DeviceStateService_WlanStateChanged(object sender, WlanStateEventArgs e)
        {
            lock (sync)
            {
                wlanStateQueue.Enqueue(e.State);
            }

            wlanEventsSignal.Set();
        }

        private void BeginHandleWlanEvents()
        {
            // Drops states left over from an earlier run before subscribing again.
            wlanStateQueue.Clear();
            handleWlanEvents = true;
            session.DeviceStateService.WlanStateChanged += DeviceStateService_WlanStateChanged;

            // The worker wakes on a signal or every 3000 ms to recheck the flag. Several signals
            // before one wait collapse into a single wake, but draining the whole queue still
            // picks up every state.
            taskWlanEvents = Task.Run(() =>
            {
                while (handleWlanEvents)
                {
                    wlanEventsSignal.WaitOne(3000);

                    if (handleWlanEvents)
                    {
                        var states = new List<WlanState>();

                        // Copies states out under the lock so the blocking device query below runs
                        // without holding it.
                        lock (sync)
                        {
                            while (handleWlanEvents && wlanStateQueue.Count > 0)
                            {
                                states.Add(wlanStateQueue.Dequeue());
                            }
                        }

                        // Applied in arrival order: with A then B queued, WifiStateChanged fires
                        // for A then B and WifiState ends at B. A cleared flag drops the rest of
                        // the batch.
                        foreach (var state in states)
                        {
                            if (!handleWlanEvents)
                            {
                                break;
                            }

                            WifiState = state;
                            try
                            {
                                // Blocks the worker on the device query; a failure counts as no
                                // connected network instead of ending the loop.
                                ConnectedNetwork = (state & WlanState.ConnectedOrPrimary) != 0 ? GetConnectedNetworkAsync().GetAwaiter().GetResult() : null;
                            }
                            catch (Exception)
                            {
                                ConnectedNetwork = null;
                            }
                            UpdateConnectedWifiName();

                            // Raised on the worker thread.
                            WifiStateChanged?.Invoke(this, new WlanStateEventArgs(state));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Only an exact Disabled value shows the disabled text; any other state shows the SSID, or
        /// the not-connected text when there is no network or its SSID is empty.
        /// </summary>
        public void UpdateConnectedWifiName()
        {
            ConnectedWifiName = WifiState == WlanState.Disabled ? disabled : GetConnectedWifiName();
        }

        private string GetConnectedWifiName()
        {
            if (ConnectedNetwork != null && !string.IsNullOrEmpty(ConnectedNetwork.Ssid))
            {
                return ConnectedNetwork.Ssid;
            }
            return notConnected;
        }

        /// <summary>
        /// Detaches the device handler first so nothing new is queued, then signals so the worker
        /// exits without waiting out its timeout. Wait returns only after the worker loop ends, so
        /// a caller running on that worker, such as a WifiStateChanged handler, would wait on
        /// itself.
        /// </summary>
        private void EndHandleWlanEvents()
        {
            if (session?.DeviceStateService != null)
            {
                session.DeviceStateService.WlanStateChanged -= DeviceStateService_WlanStateChanged;
            }
            handleWlanEvents = false;
            wlanEventsSignal.Set();
            taskWlanEvents?.Wait();
            taskWlanEvents = null;
        }

        /// <summary>
        /// Unsubscribes first so hub events can no longer call Init or EndHandleWlanEvents on a
        /// disposed service.
        /// </summary>
        public void Dispose()
        {
            messageHub.Unsubscribe(guidSessionOpened);
            messageHub.Unsubscribe(guidSessionClosed);
            EndHandleWlanEvents();
            cancellationTokenSource.Dispose();
            cancellationTokenSource = null;
        }

        /// <summary>
        /// Up means the state is not exactly Disabled and its RadioOff bit is clear.
        /// </summary>
        public bool IsWifiUp()
        {
            if (WifiState != WlanState.Disabled && (WifiState & WlanState.RadioOff) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// States raised while the command runs are not queued because the handler is detached; the
        /// finally restarts handling even if the command throws. WifiState is not re-read here and
        /// changes only with the next device event.
        /// </summary>
        public async Task TurnWifiUpAsync()
        {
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

        /// <summary>
        /// Same pause-and-restart pattern as TurnWifiUpAsync.
        /// </summary>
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
            await session.DeviceSettingsService.BeginWlanScanAsync();
        }
        /// <summary>
        /// Uses the service-wide token, which this class disposes but never cancels.
        /// </summary>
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
