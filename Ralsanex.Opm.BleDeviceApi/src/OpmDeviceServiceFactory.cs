/*
 * Creates the per-session GATT service objects, each bound to the given session and sharing the
 * singleton message hub and communication adapter; only the device information service also
 * receives the devices repository. A new service object is built on every call, with nothing
 * cached per session.
 */
using Easy.MessageHub;
using Ralsanex.Opm.Core;

namespace Ralsanex.Opm.BleDeviceApi
{
    internal class OpmDeviceServiceFactory : IOpmDeviceServiceFactory
    {
        private readonly IMessageHub msgHub;
        private readonly ICommunicationAdapter communicationAdapter;
        private readonly IDevicesRepository devicesRepo;

        public OpmDeviceServiceFactory(
            IMessageHub msgHub,
            ICommunicationAdapter communicationAdapter,
            IDevicesRepository devicesRepo)
        {
            this.msgHub = msgHub;
            this.communicationAdapter = communicationAdapter;
            this.devicesRepo = devicesRepo;
        }

        public IOpmCurrentTimeService CreateCurrentTimeService(IOpmSession session)
        {
            return new OpmCurrentTimeService(msgHub, session, communicationAdapter);
        }

        public IOpmDeviceInformationService CreateDeviceInformationService(IOpmSession session)
        {
            return new OpmDeviceInformationService(msgHub, session, communicationAdapter, devicesRepo);
        }

        public IOpmMeasurementService CreateMeasurementService(IOpmSession session)
        {
            return new OpmMeasurementService(msgHub, session, communicationAdapter);
        }

        public IOpmFirmwareUpdateService CreateFirmwareUpdateService(IOpmSession session)
        {
            return new OpmFirmwareUpdateService(msgHub, session, communicationAdapter);
        }
    }
}
