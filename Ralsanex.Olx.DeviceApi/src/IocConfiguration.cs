/*
 * Registers the device API's services in the container, each as a singleton, so all consumers
 * share one message hub and one instance of every adapter, service, factory and repository listed.
 */
using Easy.MessageHub;
using Ralsanex.Olm;
using Ralsanex.Olx.Core;

namespace Ralsanex.Olx.DeviceApi
{
    public static class IocConfiguration
    {
        public static void Register(IIoc container)
        {
            // One hub instance is created here and handed to every service that resolves
            // IMessageHub.
            container.BindToInstanceAsSingleton<IMessageHub>(new MessageHub());

            container.BindAsSingleton<ICommunicationAdapter, SafeCommunicationAdapter>();
            container.BindAsSingleton<IConnectionAdapter, ConnectionAdapter>();
            container.BindAsSingleton<IOlxSessionManager, OlxSessionManager>();
            container.BindAsSingleton<IDeviceDiscoveryService, DeviceDiscoveryService>();
            container.BindAsSingleton<IDeviceConnectionService, DeviceConnectionService>();
            container.BindAsSingleton<IOlxDeviceFactory, OlxDeviceFactory>();
            container.BindAsSingleton<IOlxDeviceServiceFactory, OlxDeviceServiceFactory>();
            container.BindAsSingleton<IOlxSessionFactory, OlxSessionFactory>();
            // Two classes named OlxStorage from different namespaces: the Olm one is bound to
            // itself, and IOlxStorage resolves to the Core one.
            container.BindToSelfAsSingleton<Ralsanex.Olm.OlxStorage>();
            container.BindAsSingleton<IOlxStorage, Ralsanex.Olx.Core.OlxStorage>();
            container.BindAsSingleton<IDevicesRepository, DevicesRepository>();
            container.BindAsSingleton<ISimSessionsClient, SimRestSessionsClient>();
        }
    }
}
