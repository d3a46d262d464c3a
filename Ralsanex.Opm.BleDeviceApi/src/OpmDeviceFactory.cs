/*
 * Builds OPM device and nearby-device objects from either a stored identity or a BLE scan result,
 * and decides which BLE devices count as OPM devices: those whose name, upper-cased, starts with
 * PX1.
 */
using Easy.MessageHub;
using IocFramework;
using Ralsanex.Opm.Core;
using Plugin.BLE.Abstractions.Contracts;
using System;

namespace Ralsanex.Opm.BleDeviceApi
{
    internal class OpmDeviceFactory : IOpmDeviceFactory
    {
        private readonly IIoc ioc;
        private readonly IMessageHub msgHub;
        private readonly IConnectionAdapter connectionAdapter;

        public OpmDeviceFactory(
            IIoc ioc,
            IMessageHub msgHub,
            IConnectionAdapter connectionAdapter)
        {
            this.ioc = ioc;
            this.msgHub = msgHub;
            this.connectionAdapter = connectionAdapter;
        }

        public INearbyDevice CreateNearbyDevice(
            IOpmDevice opmDevice,
            IDevice bleDevice,
            DateTimeOffset? lastConnectionTimestamp = null)
        {
            return new NearbyDevice(opmDevice, bleDevice, lastConnectionTimestamp);
        }

        public IOpmDevice CreateOpmDevice(DeviceIdentity deviceIdentity)
        {
            // Built from stored data alone, without any BLE device object.
            return new OpmDevice(connectionAdapter, deviceIdentity.Uuid, deviceIdentity.Name);
        }

        public IOpmDevice CreateOpmDevice(IDevice bleDevice)
        {
            // The string form of the BLE device Id becomes the OPM device UUID, which is the key
            // repository records are matched on.
            var uuid = bleDevice.Id.ToString();

            if (IsOpmDevice(bleDevice))
            {
                return new OpmDevice(connectionAdapter, uuid, bleDevice.Name);
            }

            // Non-OPM devices yield null, which DeviceDiscoveryService checks for and skips.
            return null;
        }

        /// <summary>
        /// Passed to the adapter as the scan filter.
        /// </summary>
        public static bool FilterDevice(IDevice bleDevice)
        {
            return IsOpmDevice(bleDevice);
        }

        public static bool IsOpmDevice(IDevice bleDevice)
        {
            // A null or empty name never matches; the comparison runs on the upper-cased name, so
            // names such as px1abc and Px1abc also match.
            return
                !string.IsNullOrEmpty(bleDevice.Name) &&
                bleDevice.Name.ToUpperInvariant().StartsWith("PX1", StringComparison.Ordinal);
        }
    }
}
