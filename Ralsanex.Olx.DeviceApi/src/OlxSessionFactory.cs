/*
 * Creates OlxSession instances and supplies the shared service factory and devices repository, so
 * callers pass only the device, BLE handle, negotiated MTU and token. Each call builds a new
 * session whose initialization starts in its constructor.
 */
using System.Threading;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal class OlxSessionFactory : IOlxSessionFactory
    {
        private readonly IOlxDeviceServiceFactory _deviceServiceFactory;
        private readonly IDevicesRepository _devicesRepo;

        public OlxSessionFactory(IOlxDeviceServiceFactory deviceServiceFactory, IDevicesRepository devicesRepo)
        {
            _deviceServiceFactory = deviceServiceFactory;
            _devicesRepo = devicesRepo;
        }

        public IOlxSession Create(IOlxDevice olxDevice, IDevice bleDevice, int mtuNegociated,
            CancellationToken cancellationToken)
        {
            return new OlxSession(olxDevice, bleDevice, _deviceServiceFactory, _devicesRepo, mtuNegociated,
                cancellationToken);
        }
    }
}
