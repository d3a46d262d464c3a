/*
 * Internal factory that builds each per-session service from an IOpmSession, one method for each
 * of the four service properties the session exposes.
 */
namespace Ralsanex.Opm.BleDeviceApi
{
    internal interface IOpmDeviceServiceFactory
    {
        IOpmDeviceInformationService CreateDeviceInformationService(IOpmSession session);
        IOpmCurrentTimeService CreateCurrentTimeService(IOpmSession session);
        IOpmMeasurementService CreateMeasurementService(IOpmSession session);
        IOpmFirmwareUpdateService CreateFirmwareUpdateService(IOpmSession session);
    }
}
