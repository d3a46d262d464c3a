/*
 * Builds a session from an OPM device, its BLE device and the negotiated MTU.
 */
using System.Threading;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IOpmSessionFactory
    {
        IOpmSession Create(IOpmDevice opmDevice, IDevice bleDevice, int mtuNegotiated, CancellationToken cancellationToken);
    }
}
