/*
 * Keeps at most one open session. Opening disposes any current session first, builds a new one
 * through the factory, awaits its initialization and then announces it on the hub; closing
 * disposes the session and announces that.
 */
using Easy.MessageHub;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Opm.BleDeviceApi
{
    public class OpmSessionManager : IOpmSessionManager, IDisposable
    {
        private readonly IMessageHub msgHub;
        private readonly IOpmSessionFactory sessionFactory;

        public IOpmSession CurrentSession { get; private set; }

        public OpmSessionManager(IMessageHub msgHub, IOpmSessionFactory sessionFactory)
        {
            this.msgHub = msgHub;
            this.sessionFactory = sessionFactory;
        }

        public void CloseSession()
        {
            DisposeCurrentSession();

            // Published even when no session was open.
            msgHub.Publish(new OpmDeviceSessionClosed());
        }

        public async Task OpenSessionAsync(IOpmDevice device, Plugin.BLE.Abstractions.Contracts.IDevice bleDevice, int mtuNegotiated, CancellationToken cancellationToken)
        {
            DisposeCurrentSession();

            CurrentSession = sessionFactory.Create(device, bleDevice, mtuNegotiated, cancellationToken);

            // If initialization throws, CurrentSession stays assigned and no opened message is
            // published.
            await CurrentSession.Initialization;

            msgHub.Publish(new OpmDeviceSessionOpened());
        }

        public void Dispose()
        {
            DisposeCurrentSession();
        }

        private void DisposeCurrentSession()
        {
            CurrentSession?.Dispose();
            // Cleared after Dispose so that a second close or open does not dispose the same
            // session again.
            CurrentSession = null;
        }
    }
}
