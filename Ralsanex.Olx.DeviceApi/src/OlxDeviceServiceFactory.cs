/*
 * Creates the four per-session services, giving each the shared message hub and communication
 * adapter along with the session it serves. Only the information service gets the devices
 * repository, and only the command service gets storage and the host environment. OlxSession calls
 * all four creators from its constructor and passes itself before its initialization has started.
 */
using Easy.MessageHub;
using Ralsanex.Olx.Core;

namespace Ralsanex.Olx.DeviceApi
{
    internal class OlxDeviceServiceFactory : IOlxDeviceServiceFactory
    {
        private readonly IMessageHub _msgHub;
        private readonly ICommunicationAdapter _communicationAdapter;
        private readonly IDevicesRepository _devicesRepo;
        private readonly IOlxStorage _olxStorage;
        private readonly IHostEnvironment _hostEnvironment;

        public OlxDeviceServiceFactory(IMessageHub msgHub, ICommunicationAdapter communicationAdapter,
             IDevicesRepository devicesRepo, IOlxStorage olxStorage, IHostEnvironment hostEnvironment)
        {
            _msgHub = msgHub;
            _communicationAdapter = communicationAdapter;
            _devicesRepo = devicesRepo;
            _olxStorage = olxStorage;
            _hostEnvironment = hostEnvironment;
        }

        public IOlxDeviceInformationService CreateDeviceInformationService(IOlxSession session)
        {
            // Each call returns a new instance, so every session gets its own set of services.
            return new OlxDeviceInformationService(_msgHub, session, _communicationAdapter, _devicesRepo);
        }

        public IOlxDeviceSettingsService CreateDeviceSettingsService(IOlxSession session)
        {
            return new OlxDeviceSettingsService(_msgHub, session, _communicationAdapter);
        }

        public IOlxDeviceStateService CreateDeviceStateService(IOlxSession session)
        {
            return new OlxDeviceStateService(_msgHub, session, _communicationAdapter);
        }

        public IOlxDeviceCommandService CreateDeviceCommandService(IOlxSession session)
        {
            return new OlxDeviceCommandService(_msgHub, session, _communicationAdapter, _olxStorage, _hostEnvironment);
        }
    }
}
