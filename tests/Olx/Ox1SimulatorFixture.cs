using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Plugin.BLE;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.DeviceApi;
using Xunit;

namespace TestFlowMobile.Tests.Olx
{
    /// <summary>
    /// The stand-in servers (with the OX1 simulator) on a free 127.0.0.1 port over a temporary data folder, and 009
    /// joined into a container as the OLX plug-in's Factory joins it, with the simulator switched on.
    /// </summary>
    public sealed class Ox1SimulatorFixture : IAsyncLifetime
    {
        private WebApplication servers;

        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "olx-tests-" + Guid.NewGuid().ToString("N"));
        public string SessionFolder => Path.Combine(DataFolder, "ox1", "SIMOX1-0001");
        public Ioc Ioc { get; } = new Ioc();

        public async Task InitializeAsync()
        {
            var url = $"http://127.0.0.1:{TestFlowMobile.Tests.JobManager.JobManagerFixture.FreePort()}";
            servers = Servers.StubServers.Create(url, DataFolder);
            await servers.StartAsync();

            Ioc.BindToInstanceAsSingleton<IIoc>(Ioc);
            Ioc.BindToInstanceAsSingleton(CrossBluetoothLE.Current);
            Ioc.BindToInstanceAsSingleton(CrossBluetoothLE.Current.Adapter);
            Ioc.BindToInstanceAsSingleton<IHostEnvironment>(new Host(Path.Combine(DataFolder, "cache")));
            Ioc.BindToInstanceAsSingleton<IAppSettingsRepository>(new AppSettings(url));
            IocConfiguration.Register(Ioc);
        }

        /// <summary>Scans with the simulator on, connects to the simulated OX1 and returns the session opened.</summary>
        public async Task<IOlxSession> ConnectAsync()
        {
            var sessions = Ioc.Get<IOlxSessionManager>();
            if (sessions.CurrentSession != null)
                return sessions.CurrentSession;
            var discovery = Ioc.Get<IDeviceDiscoveryService>();
            // The phone has one adapter: a scan that another test runs keeps this one from starting until it ends.
            for (var i = 0; i < 600 && !discovery.NearbyDevices.Any(); i++)
            {
                await discovery.TryScanNearbyDevicesAsync();
                await Task.Delay(50);
            }
            var nearby = discovery.NearbyDevices.Single();
            Assert.Equal("SIMOX1-0001", nearby.Name);
            await discovery.StopScanAsync();
            await Ioc.Get<IDeviceConnectionService>().ConnectDeviceAsync(nearby.Device);
            Assert.NotNull(sessions.CurrentSession);
            return sessions.CurrentSession;
        }

        public async Task DisposeAsync()
        {
            var sessions = Ioc.Get<IOlxSessionManager>();
            if (sessions.CurrentSession != null)
                await Ioc.Get<IDeviceConnectionService>().DisconnectCurrentSessionDeviceAsync();
            await servers.StopAsync();
            await servers.DisposeAsync();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        private class Host : IHostEnvironment
        {
            public Host(string cache)
            {
                Directory.CreateDirectory(cache);
                CacheFilesDirectory = cache;
            }

            public bool IsRunningOnEmulator => false;
            public string CacheFilesDirectory { get; }
        }

        private class AppSettings : IAppSettingsRepository
        {
            public AppSettings(string address)
            {
                DeviceSimulatorBaseAddress = address;
            }

            public bool IsDeviceSimulatorEnabled { get; set; } = true;
            public string DeviceSimulatorBaseAddress { get; }
        }
    }
}
