/*
 * Connects one device at a time and ties its BLE link to the session manager's current session. A
 * one-slot semaphore guards connecting, explicit disconnecting and the handling of newly connected
 * devices, so these never interleave. The message-hub subscription reacts to link events, closing
 * the session and cancelling any pending connect when the link drops. The token source of the
 * latest connect attempt is shared by the connect path, the cancel call and the event handlers,
 * and the connect path announces start and completion on the hub.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Olx.Core;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal class DeviceConnectionService : IDeviceConnectionService
    {
        #region Types, consts, & vars.

        /// <summary>
        /// Given to the token source as its own timeout, so the whole connect, MTU and session-open
        /// sequence is cancelled after 60 seconds, not just the link step.
        /// </summary>
        private static readonly TimeSpan connectionTimeout = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Only a request; the size actually granted, returned by RequestMtuAsync, is what the
        /// session is opened with.
        /// </summary>
        private const int RequestedMtu = 517;

        private readonly IMessageHub _msgHub;
        /// <summary>
        /// Initial and maximum count of 1 allow a single holder; every WaitAsync here is paired
        /// with a Release in a finally.
        /// </summary>
        private readonly SemaphoreSlim _sessionLock = new SemaphoreSlim(1, 1);
        private readonly IConnectionAdapter _connAdapter;
        private readonly IOlxSessionManager _sessionManager;
        private readonly MessageHubSubscription<OlxBleDeviceEvent> _bleDeviceEventSubscription;

        /// <summary>
        /// Replaced on each connect attempt after the previous one is disposed; cancelled by
        /// CancelCurrentConnection and by the disconnect and connection-lost handlers.
        /// </summary>
        private CancellationTokenSource _currentConnectionCts;
        private IDevice device;

        #endregion
        #region Cons I/F
        
        public DeviceConnectionService(IMessageHub msgHub, IOlxSessionManager sessionManager, IConnectionAdapter connectionAdapter)
        {
            _msgHub = msgHub;
            _sessionManager = sessionManager;
            _connAdapter = connectionAdapter;

            // Events are delivered from construction on, until Dispose removes the subscription.
            _bleDeviceEventSubscription = _msgHub.CreateSubscription<OlxBleDeviceEvent>(OnBleDeviceEvent);
        }

        public void Dispose()
        {
            _bleDeviceEventSubscription.Dispose();
            _currentConnectionCts?.Dispose();
            device?.Dispose();
        }

        public void CancelCurrentConnection()
        {
            // Cancels the token passed to ConnectAsync and OpenSessionAsync; the resulting
            // exception is caught in ConnectDeviceNoLockAsync, which drops the link and closes the
            // session. Does nothing before the first attempt.
            _currentConnectionCts?.Cancel();
        }

        public async Task ConnectDeviceAsync(IOlxDevice olxDevice)
        {
            await _sessionLock.WaitAsync();
            try
            {
                // A second caller waits here until the first finishes, then finds the session open
                // and returns without connecting.
                await ConnectDeviceNoLockAsync(olxDevice);
            }
            finally
            {
                _sessionLock.Release();
            }
        }

        public async Task DisconnectCurrentSessionDeviceAsync()
        {
            await _sessionLock.WaitAsync();
            try
            {
                if (_sessionManager.CurrentSession != null)
                {
                    // Notifications are unregistered before the link is dropped, while the device
                    // can still receive the request.
                    await _sessionManager.CurrentSession.DeviceStateService.UnregisterNotifyCallbackAsync();
                    await _sessionManager.CurrentSession.OlxDevice.DisconnectAsync(_sessionManager.CurrentSession.BleDevice);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _sessionLock.Release();
            }
        }

        #endregion
        #region Util.

        /// <summary>
        /// Async void because the hub calls it as a plain callback, so every exception is caught
        /// here; one escaping would reach the synchronisation context and could end the app.
        /// </summary>
        private async void OnBleDeviceEvent(OlxBleDeviceEvent e)
        {
            try
            {
                // Each pattern is tested separately, so an event of any other type is ignored.
                if (e is OlxBleDeviceDisconnected disconnected) OnBleDeviceDisconnected(disconnected);
                if (e is OlxBleDeviceConnectionLost connectionLost) OnBleDeviceConnectionLost(connectionLost);
                if (e is OlxBleDeviceConnected connected) await OnBleDeviceConnected(connected);
            }
            catch (Exception)
            {
            }
        }

        private void OnBleDeviceDisconnected(OlxBleDeviceDisconnected e)
        {
            // Disconnected and connection-lost are handled alike: the session is closed and any
            // in-flight connect is cancelled so it stops waiting on a dead link.
            _sessionManager.CurrentSession?.OlxDevice.DisconnectAsync(e.Device);
            _sessionManager.CloseSession();
            _currentConnectionCts?.Cancel();
        }

        private void OnBleDeviceConnectionLost(OlxBleDeviceConnectionLost e)
        {
            _sessionManager.CurrentSession?.OlxDevice.DisconnectAsync(e.Device);
            _sessionManager.CloseSession();
            _currentConnectionCts?.Cancel();
        }

        private async Task OnBleDeviceConnected(OlxBleDeviceConnected e)
        {
            await _sessionLock.WaitAsync();
            try
            {
                // Taking the lock first lets a connect in progress finish opening its session
                // before this check, so the device being connected is not dropped as a foreign
                // one.
                if (!BleDeviceIsCurrentSession(e.Device))
                {
                    await _connAdapter.DisconnectDeviceAsync(e.Device);
                }
            }
            finally
            {
                _sessionLock.Release();
            }
        }

        private bool BleDeviceIsCurrentSession(IDevice bleDevice)
        {
            // False when no session exists, so every connected device then counts as not belonging
            // to the session.
            return _sessionManager.CurrentSession != null &&
                   bleDevice.Id == _sessionManager.CurrentSession.BleDevice.Id;
        }

        private async Task ConnectDeviceNoLockAsync(IOlxDevice olxDevice)
        {
            // With a session already open the call returns without publishing either event.
            if (_sessionManager.CurrentSession == null)
            {
                _msgHub.Publish(new OlxDeviceConnectionStarted());
                try
                {
                    _currentConnectionCts?.Dispose();
                    _currentConnectionCts = new CancellationTokenSource(connectionTimeout);

                    device = await olxDevice.ConnectAsync(_currentConnectionCts.Token);

                    // Interval priority and MTU are set before the session opens, so the session's
                    // traffic uses them.
                    device.UpdateConnectionInterval(ConnectionInterval.High);
                    var mtuSize = await device.RequestMtuAsync(RequestedMtu);
                    
                    await _sessionManager.OpenSessionAsync(olxDevice, device, mtuSize, _currentConnectionCts.Token);

                }
                catch (Exception)
                {
                    // When a device object is held its link is dropped; CloseSession then clears
                    // any partly opened session so the completion event reports not connected.
                    if (device != null)
                    {
                        await olxDevice.DisconnectAsync(device);
                    }

                    _sessionManager.CloseSession();
                }
                finally
                {
                    // Read after success or cleanup, so Connected is true only when
                    // OpenSessionAsync left a current session.
                    _msgHub.Publish(new OlxDeviceConnectionCompleted { Connected = _sessionManager.CurrentSession != null });
                }
            }
        }

        #endregion
    }
}
