/*
 * Keeps at most one open session and publishes hub events as sessions open and close. Opening
 * always disposes the previous session first, creates a new one, waits for its initialization and
 * then publishes OlxDeviceSessionOpened. Closing disposes the session and publishes
 * OlxDeviceSessionClosed.
 */
using System.Threading;
using Easy.MessageHub;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using System;

namespace Ralsanex.Olx.DeviceApi
{
    internal class OlxSessionManager : IOlxSessionManager
    {

        private readonly IMessageHub _msgHub;
        private readonly IOlxSessionFactory _sessionFactory;

        public IOlxSession CurrentSession { get; private set; }

        public OlxSessionManager(IMessageHub msgHub, IOlxSessionFactory sessionFactory)
        {
            _msgHub = msgHub;
            _sessionFactory = sessionFactory;
        }

        public void CloseSession()
        {
            DisposeCurrentSession();
            // Published even when no session was open.
            _msgHub.Publish(new OlxDeviceSessionClosed());
        }

        public async Task OpenSessionAsync(IOlxDevice device, IDevice bleDevice, int mtuNegociated, CancellationToken cancellationToken)
        {
            DisposeCurrentSession();

            // CurrentSession is set before initialization completes; if initialization throws, the
            // exception propagates, no opened event is published and the failed session stays
            // current.
            CurrentSession = _sessionFactory.Create(device, bleDevice, mtuNegociated, cancellationToken);

            await CurrentSession.Initialization;

            _msgHub.Publish(new OlxDeviceSessionOpened());
        }

        public void Dispose()
        {
            DisposeCurrentSession();
        }

        private void DisposeCurrentSession()
        {
            // The null-conditional call makes this a no-op when no session is open.
            CurrentSession?.Dispose();
            CurrentSession = null;
        }
    }
}
