/*
 * Simulates a BLE peripheral behind the Plugin.BLE IDevice interface, backed by a remote session
 * instead of a radio. Connect activates a session named after the device, then builds one
 * SimRestDeviceClient and hands it to four simulated services kept in _services. Disconnect stops
 * updates on every characteristic, drops the services and deactivates the session. Service lookups
 * read _services, so they only find something between Connect and Disconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Ralsanex.Olx.Core;

namespace Ralsanex.Olx.DeviceApi
{
    internal class SimBleDevice : IDevice
    {
        #region members

        readonly IMessageHub _msgHub;
        readonly IAppSettingsRepository _appSettingsRepo;
        readonly ISimSessionsClient _sessionsClient;
        /// <summary>
        /// Seeded from the tick count, so two devices created within the same tick draw the same
        /// RSSI sequence.
        /// </summary>
        Random _random = new Random(Environment.TickCount);

        readonly List<IService> _services = new List<IService>();
        #endregion

        #region public ctor

        public SimBleDevice(IMessageHub msgHub, IAppSettingsRepository appSettingsRepo, ISimSessionsClient sessionsClient,
            string uuid, string name)
        {
            Id = Guid.Parse(uuid);
            Name = name;
            // Random.Next excludes the upper bound, so the simulated RSSI lies between -99 and
            // -36.
            Rssi = _random.Next(-99, -35);
            _msgHub = msgHub;
            _appSettingsRepo = appSettingsRepo;
            _sessionsClient = sessionsClient;
        }

        #endregion

        #region IDevice

        public Guid Id { get; }

        public string Name { get; }

        public int Rssi { get; private set; }

        public object NativeDevice => null;

        public DeviceState State { get; private set; }

        /// <summary>
        /// Returns a new empty list on every access; the simulator has no advertisement data.
        /// </summary>
        public IList<AdvertisementRecord> AdvertisementRecords => new List<AdvertisementRecord>();

        #endregion

        #region Public Methods

        public void Dispose()
        {
        }

        public async Task Connect()
        {
            var isSessionActivated = await _sessionsClient.ActivateSessionAsync(Name);
            // A refused session surfaces as a cancelled connect, and no services are built.
            if (!isSessionActivated)
                throw new OperationCanceledException();

            // One REST client serves all four services, so they all talk to the same simulated
            // device.
            var restClient = new SimRestDeviceClient(_msgHub, _appSettingsRepo, Name);

            // Cleared first so a reconnect does not keep services from an earlier connect.
            _services.Clear();
            _services.Add(new SimDeviceInformationService(this, restClient));
            _services.Add(new SimDeviceCommandService(this, restClient));
            _services.Add(new SimDeviceSettingsService(this, restClient));
            _services.Add(new SimDeviceStateService(this, restClient));

            State = DeviceState.Connected;
        }

        public async Task Disconnect()
        {
            foreach (var srv in _services)
            {
                // Stopping updates ends each characteristic's polling loop before the services are
                // dropped and the session is released.
                foreach (var chx in await srv.GetCharacteristicsAsync())
                {
                    await chx.StopUpdatesAsync();
                }
            }
            _services.Clear();

            await _sessionsClient.DeactivateSessionAsync(Name);

            State = DeviceState.Disconnected;
        }

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            // First throws InvalidOperationException when no service has that id, for example
            // before Connect.
            return Task.FromResult(_services.First(x => x.Id == id));
        }

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            // Returns the live list itself, so a later Disconnect or Connect changes what a caller
            // holds.
            return Task.FromResult((IReadOnlyList<IService>)_services);
        }

        public Task<int> RequestMtuAsync(int requestValue)
        {
            // The requested value is ignored; the MTU is always the simulator constant.
            return Task.FromResult(GattConstants.SimulatorMtu);
        }

        public bool UpdateConnectionInterval(ConnectionInterval interval)
        {
            return true;
        }

        public Task<bool> UpdateRssiAsync()
        {
            Rssi = _random.Next(-99, -35);
            return Task.FromResult(true);
        }

        #endregion
    }
}
