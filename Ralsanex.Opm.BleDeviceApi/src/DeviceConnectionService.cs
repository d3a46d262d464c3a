/*
 * Connects one OPM device at a time and keeps the session manager's current session in line with
 * BLE connection events from the message hub. Public connect and disconnect calls and the
 * connected-event handler share one semaphore, so they do not interleave. A connection attempt
 * publishes a started event, connects with a self-cancelling 10-second token, raises the
 * connection interval, negotiates the MTU and opens a session, then publishes a completed event
 * whose Connected flag reflects whether a session exists. Disconnect and connection-lost events
 * unregister notification callbacks, close the session and cancel any attempt still using the
 * token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Opm.BleDeviceApi
{
    public class DeviceConnectionService : IDeviceConnectionService, IDisposable
    {
        /// <summary>
        /// MTU size requested from the device; the size RequestMtuAsync actually returns is what
        /// gets passed to the session.
        /// </summary>
        private const int REQUESTED_MTU = 480;

        /// <summary>
        /// Given to the CancellationTokenSource constructor, so each attempt's token cancels itself
        /// after this long, covering both the connect and the session-opening steps.
        /// </summary>
        private static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(10);

        private readonly IMessageHub msgHub;
        private readonly IConnectionAdapter connAdapter;
        private readonly IOpmSessionManager sessionManager;

        private readonly MessageHubSubscription<OpmBleDeviceEvent> bleDeviceEventSubscription;

        /// <summary>
        /// Single-slot lock serializing ConnectDeviceAsync, DisconnectCurrentSessionDeviceAsync and
        /// OnBleDeviceConnected; the disconnect and connection-lost handlers do not take it.
        /// </summary>
        private readonly SemaphoreSlim sessionLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Token source of the latest connection attempt; replaced on each attempt and cancelled by
        /// CancelCurrentConnection or by disconnect and connection-lost events.
        /// </summary>
        private CancellationTokenSource currentConnectionCts;

        /// <summary>
        /// BLE device returned by the latest ConnectAsync call, kept so the failure path can
        /// disconnect it and Dispose can dispose it.
        /// </summary>
        private IDevice device;

        public DeviceConnectionService(
            IMessageHub msgHub,
            IOpmSessionManager sessionManager,
            IConnectionAdapter connectionAdapter)
        {
            this.msgHub = msgHub;
            this.connAdapter = connectionAdapter;
            this.sessionManager = sessionManager;

            // Every OpmBleDeviceEvent published on the hub is routed to OnBleDeviceEvent; the
            // subscription is kept so Dispose can end it.
            bleDeviceEventSubscription = this.msgHub.CreateSubscription<OpmBleDeviceEvent>(OnBleDeviceEvent);
        }

        public void Dispose()
        {
            bleDeviceEventSubscription.Dispose();
            currentConnectionCts?.Dispose();
            device?.Dispose();
        }

        public void CancelCurrentConnection()
        {
            // Cancels the token used by the connect and open-session calls in progress; does
            // nothing if no attempt has been started.
            currentConnectionCts?.Cancel();
        }

        public async Task ConnectDeviceAsync(IOpmDevice opmDevice)
        {
            // A second connect waits here behind the first; once the first has opened a session,
            // ConnectDeviceNoLockAsync sees CurrentSession set and does nothing.
            await sessionLock.WaitAsync();
            try
            {
                await ConnectDeviceNoLockAsync(opmDevice);
            }
            finally
            {
                sessionLock.Release();
            }
        }

        public async Task DisconnectCurrentSessionDeviceAsync()
        {
            await sessionLock.WaitAsync();
            try
            {
                if (sessionManager.CurrentSession != null)
                {
                    // Callbacks are unregistered before the device is disconnected; any exception
                    // from either step is swallowed below, so the caller cannot tell whether the
                    // disconnect happened.
                    await sessionManager.CurrentSession?.UnregisterAllNotifyCallbacksAsync();
                    await sessionManager.CurrentSession.OpmDevice.DisconnectAsync(sessionManager.CurrentSession.BleDevice);
                }
            }
            catch (Exception)
            {
                // skip
            }
            finally
            {
                sessionLock.Release();
            }
        }

        /// <summary>
        /// Declared async void because the hub calls it as a plain callback, so exceptions are
        /// caught here instead of escaping. The three type checks are independent, so an event
        /// matching several types runs each matching handler.
        /// </summary>
        private async void OnBleDeviceEvent(OpmBleDeviceEvent e)
        {
            try
            {
                if (e is OpmBleDeviceDisconnected disconnEvent)
                {
                    // Not awaited: the handler is async void, so this call returns at its first
                    // await and its cleanup may still be running when the next check runs.
                    OnBleDeviceDisconnected(disconnEvent);
                }
                if (e is OpmBleDeviceConnectionLost lostEvent)
                {
                    OnBleDeviceConnectionLost(lostEvent);
                }
                if (e is OpmBleDeviceConnected connEvent)
                {
                    await OnBleDeviceConnected(connEvent);
                }
            }
            catch (Exception)
            {
                // skip
            }
        }

        /// <summary>
        /// Tears down the current session after a reported disconnect: callbacks first, then the
        /// device disconnect without awaiting it, then CloseSession, then cancellation of any
        /// pending connection attempt.
        /// </summary>
        private async void OnBleDeviceDisconnected(OpmBleDeviceDisconnected e)
        {
            try
            {
                await (sessionManager?.CurrentSession?.UnregisterAllNotifyCallbacksAsync() ?? Task.CompletedTask);
                sessionManager?.CurrentSession?.OpmDevice?.DisconnectAsync(e.Device);
                sessionManager?.CloseSession();

                // Cancelling here aborts a connect or session opening that is still using this
                // token.
                currentConnectionCts?.Cancel();
            }
            catch (Exception)
            {
                // skip
            }
        }

        /// <summary>
        /// Same teardown sequence as OnBleDeviceDisconnected, run when the connection is lost.
        /// </summary>
        private async void OnBleDeviceConnectionLost(OpmBleDeviceConnectionLost e)
        {
            try
            {
                await (sessionManager?.CurrentSession?.UnregisterAllNotifyCallbacksAsync() ?? Task.CompletedTask);
                sessionManager?.CurrentSession?.OpmDevice?.DisconnectAsync(e.Device);
                sessionManager?.CloseSession();

                currentConnectionCts?.Cancel();
            }
            catch (Exception)
            {
                // skip
            }
        }

        private async Task OnBleDeviceConnected(OpmBleDeviceConnected e)
        {
            // ConnectDeviceAsync holds this lock until its session is open, so a connected event
            // raised during that attempt is checked only after CurrentSession is set, and the
            // device being connected is not dropped.
            await sessionLock.WaitAsync();
            try
            {
                // Devices whose Id differs from the session's BLE device, or any device while no
                // session exists, are disconnected.
                if (!BleDeviceIsCurrentSession(e.Device))
                {
                    // not related to current session, disconnect device
                    await connAdapter.DisconnectDeviceAsync(e.Device);
                }
            }
            finally
            {
                sessionLock.Release();
            }
        }
        /// <summary>
        /// True only when a session exists and its BLE device has the same Id; with no session
        /// every device counts as unrelated.
        /// </summary>
        private bool BleDeviceIsCurrentSession(IDevice bleDevice)
        {
            return
                sessionManager.CurrentSession != null &&
                bleDevice.Id == sessionManager.CurrentSession.BleDevice.Id;
        }

        private async Task ConnectDeviceNoLockAsync(IOpmDevice opmDevice)
        {
            // With a session already open this returns at once and publishes no events.
            if (sessionManager.CurrentSession == null)
            {
                msgHub.Publish(new OpmDeviceConnectionStarted());

                try
                {
                    // setup new attempt
                    currentConnectionCts?.Dispose();
                    // The previous attempt's token source is disposed before a fresh 10-second one
                    // replaces it.
                    currentConnectionCts = new CancellationTokenSource(ConnectionTimeout);

                    // connect
                    device = await opmDevice.ConnectAsync(currentConnectionCts.Token);
                    device.UpdateConnectionInterval(ConnectionInterval.High);

                    // mtu
                    var mtuNegotiated = await device.RequestMtuAsync(REQUESTED_MTU);

                    // open session
                    await sessionManager.OpenSessionAsync(opmDevice, device, mtuNegotiated, currentConnectionCts.Token);
                }
                catch (Exception)
                {
                    // On any failure, including the timeout cancelling the token, the held BLE
                    // device is disconnected and any partly opened session is closed.
                    if (device != null)
                    {
                        await opmDevice.DisconnectAsync(device);
                    }

                    sessionManager.CloseSession();
                }
                finally
                {
                    // Published after success and failure alike; Connected is true only if a
                    // session is open at this point.
                    msgHub.Publish(new OpmDeviceConnectionCompleted
                    {
                        Connected = sessionManager.CurrentSession != null,
                        OpmDevice = opmDevice
                    });
                }
            }
        }
    }
}
