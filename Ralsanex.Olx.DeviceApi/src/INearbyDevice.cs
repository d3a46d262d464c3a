/*
 * Describes a scanned device: UUID, name, signal strength with an RssiUpdated event and an
 * EnableUpdateRssi switch, last connection time, and its IOlxDevice.
 */
using Ralsanex.Olx.Core;
using System;

namespace Ralsanex.Olx.DeviceApi
{
    public interface INearbyDevice
    {
        event EventHandler RssiUpdated;

        string Uuid { get; }

        string Name { get; }

        int Rssi { get; }

        DateTimeOffset? LastConnectionTimestamp { get; }

        IOlxDevice Device { get; }

        void EnableUpdateRssi(bool enabled);
    }
}
