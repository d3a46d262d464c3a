/*
 * Builds device objects either from a stored identity or from a BLE device seen by the plugin,
 * choosing the concrete type by kind or by name prefix. Ox1 maps to OlxDevice and SimOx1 to
 * SimOlxDevice, which also gets the container, hub and settings repository. Any other kind or name
 * yields null, so callers must check the result.
 */
using System;
using Ralsanex.Olx.Core;
using Easy.MessageHub;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal class OlxDeviceFactory : IOlxDeviceFactory
    {
        private readonly IIoc _ioc;
        private readonly IMessageHub _msgHub;
        private readonly IConnectionAdapter _connectionAdapter;
        private readonly IAppSettingsRepository _appSettingsRepo;

        public OlxDeviceFactory(IIoc ioc, IMessageHub msgHub, IConnectionAdapter connectionAdapter, IAppSettingsRepository appSettingsRepo)
        {
            _ioc = ioc;
            _msgHub = msgHub;
            _connectionAdapter = connectionAdapter;
            _appSettingsRepo = appSettingsRepo;
        }

        public INearbyDevice CreateNearbyDevice(IOlxDevice olxDevice, IDevice bleDevice, DateTimeOffset? lastConnectionTimestamp = null)
        {
            return new NearbyDevice(olxDevice, bleDevice, lastConnectionTimestamp);
        }

        public IOlxDevice CreateOlxDevice(DeviceIdentity deviceIdentity)
        {
            // Only these two kinds are handled; DevicesRepository passes stored DeviceInformation
            // here.
            switch (deviceIdentity.Kind)
            {
                case DeviceKind.Ox1:
                    return new OlxDevice(_connectionAdapter, deviceIdentity.Uuid, deviceIdentity.Name);

                case DeviceKind.SimOx1:
                    return new SimOlxDevice(_ioc, _msgHub, _connectionAdapter, _appSettingsRepo, deviceIdentity.Uuid, deviceIdentity.Name);
            }

            return null;
        }

        internal static bool IsOlxDevice(IDevice bleDevice)
        {
            // Case-insensitive prefix test: the name is upper-cased with the invariant culture and
            // compared ordinally with OX1, so ox1-A and OX1-A both match, while a null or empty
            // name does not.
            return !string.IsNullOrEmpty(bleDevice.Name) && bleDevice.Name.ToUpperInvariant().StartsWith("OX1", StringComparison.Ordinal);
        }

        internal static bool IsOlxSimulatorDevice(IDevice bleDevice)
        {
            // Simulator sessions are named with the SIMOX1 prefix, which IsOlxDevice does not accept.
            return !string.IsNullOrEmpty(bleDevice.Name) && bleDevice.Name.ToUpperInvariant().StartsWith(DeviceIdentity.SimOx1NamePrefix, StringComparison.Ordinal);
        }

        public IOlxDevice CreateOlxDevice(IDevice bleDevice)
        {
            // The plugin's Guid Id becomes the uuid string, which OlxDevice.ConnectAsync parses
            // back.
            var uuid = bleDevice.Id.ToString();

            if (IsOlxDevice(bleDevice))
            {
                return new OlxDevice(_connectionAdapter, uuid, bleDevice.Name);
            }
            else if(IsOlxSimulatorDevice(bleDevice))
            {
                return new SimOlxDevice(_ioc, _msgHub, _connectionAdapter, _appSettingsRepo, uuid, bleDevice.Name);
            }

            return null;
        }

        /// <summary>
        /// Scan filter that accepts only OX1 names; simulator names fail it even though
        /// CreateOlxDevice can build them.
        /// </summary>
        public static bool FilterDevice(IDevice bleDevice)
        {
            return IsOlxDevice(bleDevice);
        }
    }
}
