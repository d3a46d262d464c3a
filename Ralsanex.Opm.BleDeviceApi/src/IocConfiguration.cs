/*
 * Registers the library's services as singletons: the platform Bluetooth object and its adapter as
 * existing instances, one shared message hub, and each interface bound to its implementation.
 * Since every binding is a singleton, all services that take the hub, adapters or repository share
 * the same instance.
 */
using Easy.MessageHub;
using IocFramework;
using Ralsanex.Opm.Core;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Opm.BleDeviceApi
{
    public static class IocConfiguration
    {
        public static void Register(IIoc container)
        {
            // Both bindings read CrossBluetoothLE.Current, so the registered adapter belongs to
            // the registered Bluetooth object.
            container.BindToInstanceAsSingleton(CrossBluetoothLE.Current);
            container.BindToInstanceAsSingleton(CrossBluetoothLE.Current.Adapter);
            container.BindToInstanceAsSingleton<IMessageHub>(new MessageHub());
            container.BindAsSingleton<IOpmStorage, OpmStorage>();
            container.BindAsSingleton<ICommunicationAdapter, SafeCommunicationAdapter>();
            container.BindAsSingleton<IConnectionAdapter, ConnectionAdapter>();
            container.BindAsSingleton<IOpmSessionManager, OpmSessionManager>();
            container.BindAsSingleton<IDeviceDiscoveryService, DeviceDiscoveryService>();
            container.BindAsSingleton<IDeviceConnectionService, DeviceConnectionService>();
            container.BindAsSingleton<IOpmDeviceFactory, OpmDeviceFactory>();
            container.BindAsSingleton<IOpmDeviceServiceFactory, OpmDeviceServiceFactory>();
            container.BindAsSingleton<IOpmSessionFactory, OpmSessionFactory>();
            container.BindAsSingleton<IDevicesRepository, DevicesRepository>();
        }
    }
}
