/*
 * Builds a session object for a connected device, handing it this singleton's device service
 * factory and devices repository together with the negotiated MTU and the caller's cancellation
 * token. Each call builds a new session; nothing is cached.
 */
using System.Threading;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Opm.BleDeviceApi
{
    internal class OpmSessionFactory : IOpmSessionFactory
    {
        private readonly IOpmDeviceServiceFactory deviceServiceFactory;
        private readonly IDevicesRepository devicesRepo;

        public OpmSessionFactory(
            IDevicesRepository devicesRepo,
            IOpmDeviceServiceFactory deviceServiceFactory)
        {
            this.deviceServiceFactory = deviceServiceFactory;
            this.devicesRepo = devicesRepo;
        }

        public IOpmSession Create(
            IOpmDevice opmDevice,
            IDevice bleDevice,
            int mtuNegotiated,
            CancellationToken cancellationToken)
        {
            return new OpmSession(
                opmDevice,
                bleDevice,
                deviceServiceFactory,
                devicesRepo,
                mtuNegotiated,
                cancellationToken);
        }
    }
}
