/*
 * Describes a device found nearby: its identity, its signal strength with an update event and
 * switch, an optional last connection time and its OPM device.
 */
using System;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface INearbyDevice
    {
        event EventHandler RssiUpdated;

        string Uuid { get; }
        string Name { get; }
        int Rssi { get; }
        DateTimeOffset? LastConnectionTimestamp { get; }
        IOpmDevice Device { get; }

        void EnableUpdateRssi(bool enabled);
    }
}
