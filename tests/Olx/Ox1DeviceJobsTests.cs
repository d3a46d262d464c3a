/*
 * Integration tests drive the command, settings and state services of a session on the simulated
 * instrument served by the fixture's simulator server. They check results through the API and
 * through the JSON files the simulator writes under the session folder. Every test calls
 * ConnectAsync, which returns the open session if there is one, so all tests share one connection
 * and its device state: synced flags, saved Wi-Fi networks and WLAN state. Tests that change that
 * state put it back, for example by resetting the synced flag and turning WLAN up again. One test
 * builds its own container with an adapter whose disconnect fails, and checks that a stray
 * connection leaves no exception on the synchronization context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Newtonsoft.Json.Linq;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Ralsanex.Olm;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Encoding;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.Core.Models.TestFlow;
using Ralsanex.Olx.DeviceApi;
using Xunit;

namespace TestFlowMobile.Tests.Olx
{
    /// <summary>
    /// The OX1 jobs of 009 against the simulated OX1 of stubs/Servers: list, connect, records, measurements, sync flag,
    /// job upload and Wi-Fi.
    /// </summary>
    public class Ox1DeviceJobsTests : IClassFixture<Ox1SimulatorFixture>
    {
        /// <summary>
        /// The job whose unsynced records are queried; the single-record assertions only hold if
        /// the simulator's data files a record under this job.
        /// </summary>
        private const string JobId = "9a1d2e3f-4b5c-4d6e-8f70-1a2b3c4d5e6f";
        /// <summary>
        /// xUnit creates the fixture once and passes the same instance to every test of the class,
        /// so the simulator, container and session are shared.
        /// </summary>
        private readonly Ox1SimulatorFixture fixture;

        public Ox1DeviceJobsTests(Ox1SimulatorFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task Session_opens_with_the_device_information_and_sets_the_clock()
        {
            var session = await fixture.ConnectAsync();

            Assert.Equal("OX1", session.DeviceInformation.Model);
            Assert.Equal("OX1SIM0001", session.DeviceInformation.Serial);
            Assert.Equal("2.4.1", session.DeviceCommandService.DeviceConnectInfo.SoftwareVersion);
            // The session is expected to have negotiated an MTU of 185 bytes with the simulated
            // device.
            Assert.Equal(185, session.Mtu);
            // The session start sent the clock and, the device having no time zone yet, the phone's time zone.
            var state = JObject.Parse(File.ReadAllText(Path.Combine(fixture.SessionFolder, "state.json")));
            // The time zone is compared in its serialized form, the same form the session sends to
            // the device.
            Assert.Equal(TimeZoneInfo.Local.ToSerializedString(), (string)state["TimeZone"]);
            // Math.Abs lets the offset fall on either side; 60 seconds covers the time between
            // setting the clock and reading the state file.
            Assert.True(Math.Abs((double)state["ClockOffsetSeconds"]) < 60);
        }

        [Fact]
        public async Task Time_zone_hash_the_device_keeps_matches_the_phone_time_zone_it_was_sent()
        {
            await fixture.ConnectAsync();

            // The session compares this hash with the device's, to send the time zone only when it changed.
            var state = JObject.Parse(File.ReadAllText(Path.Combine(fixture.SessionFolder, "state.json")));
            // Both sides are hashes, so a match shows the device kept exactly the serialized local
            // time zone and nothing else.
            Assert.True(((byte[])state["TimeZoneHash"]).HashEquals(TimeZoneInfo.Local.ToSerializedString().ComputeHash()));
        }

        [Fact]
        public async Task Session_reads_the_manufacturer_and_the_hardware_revision_each_from_its_own_characteristic()
        {
            var session = await fixture.ConnectAsync();

            Assert.Equal("Simulated", session.DeviceInformation.Manufacturer);
            Assert.Equal("B", session.DeviceInformation.Hardware);
        }

        [Fact]
        public async Task Off_job_record_downloads_into_a_measure_core_matching_the_device_file()
        {
            var session = await fixture.ConnectAsync();

            var records = await session.DeviceCommandService.GetOffJobTestRecordsSummaryAsync(CancellationToken.None);
            var record = Assert.Single(records);
            Assert.Equal("Feeder A-12", record.Name);
            Assert.Equal(MeasurementType.LinkMapper, record.Mode);

            var measure = await session.DeviceCommandService.GetMeasureAsync(record, CancellationToken.None);

            Assert.Equal(DataErrorCode.Success, measure.ErrorCode);
            var file = new Ralsanex.Olm.OlxStorage().LoadOlmMeasurement(Path.Combine(fixture.SessionFolder, "measurements", "feeder-a12.json"));
            var elements = measure.OlmMeasurement.LinkElements;
            // The element types and positions are compared pairwise and in order, so the
            // downloaded link must list the same elements in the same order as the file on the
            // device.
            Assert.Equal(file.LinkElements.Select(e => (e.Type, e.Position)), elements.Select(e => (e.Type, e.Position)));
            Assert.Equal(0.92, elements[3].PhysicalEvents[0].PhysicalEvent.Loss);
            Assert.Equal(8, elements[2].SplitterRatio);
            Assert.Equal(4020.5, measure.OlmMeasurement.LinkLength);
            // The cursor starts on the link start; the connector at 3100 m (0.92 dB, threshold 0.75 dB) is the first fail.
            Assert.Equal(0.0, measure.SelectedLinkElement.Position);
            Assert.Equal(TestVerdict.Pass, measure.SelectedLinkElementCore.TestVerdict);
            // With these arguments the call is expected to move the cursor from the link start to
            // the first failing element.
            measure.TryToSelectSpecificElement(0, true);
            Assert.Equal(3100.0, measure.SelectedLinkElement.Position);
            Assert.Equal(TestVerdict.Fail, measure.SelectedLinkElementCore.TestVerdict);
        }

        [Fact]
        public async Task Unsynced_job_records_are_listed_downloaded_and_marked_synced()
        {
            var session = await fixture.ConnectAsync();
            var commands = session.DeviceCommandService;

            // Guid.Empty as the last known record asks for every unsynced record of the job,
            // unlike the final query, which starts after a given record.
            var unsynced = await commands.GetJobUnsyncTestRecordsSummaryAsync(Guid.Parse(JobId), Guid.Empty, CancellationToken.None);
            var record = Assert.Single(unsynced);
            Assert.Equal("3e8a9b2c-1d4f-4a6b-9c0d-7e5f6a4b3c21", record.ResultId);

            var progress = new List<int>();
            var measure = await commands.GetUnsyncMeasureAsync(record, new Progress<Ralsanex.Olx.Core.Device.DeviceCommandProgress>(p => progress.Add(p.Percentage)), CancellationToken.None);
            Assert.Equal(2, measure.OlmMeasurement.LinkElements.Count);
            Assert.True(measure.OlmMeasurement.IsMeasurementType("Fiber Ranger"));
            // The returned measure keeps the very summary instance that was passed in, not a copy.
            Assert.Same(record, measure.TestRecord);

            // Marking the record synced drops it from the unsynced list.
            await commands.SetUnsyncMeasureSyncedFlagAsync(record, true, CancellationToken.None);
            Assert.Empty(await commands.GetJobUnsyncTestRecordsSummaryAsync(Guid.Parse(JobId), Guid.Empty, CancellationToken.None));
            // Clearing the flag makes the record unsynced again, so the shared simulator state is
            // left as the other tests expect.
            await commands.SetUnsyncMeasureSyncedFlagAsync(record, false, CancellationToken.None);
            Assert.Single(await commands.GetJobUnsyncTestRecordsSummaryAsync(Guid.Parse(JobId), Guid.Empty, CancellationToken.None));
            // Records after the last one the app knows: none after this one.
            Assert.Empty(await commands.GetJobUnsyncTestRecordsSummaryAsync(Guid.Parse(JobId), Guid.Parse(record.ResultId), CancellationToken.None));
        }

        [Fact]
        public async Task Unknown_record_gives_the_device_error_code()
        {
            var session = await fixture.ConnectAsync();
            var missing = (await session.DeviceCommandService.GetOffJobTestRecordsSummaryAsync(CancellationToken.None)).Single();
            // Only the local summary object changes; an Id of 999 is not on the device, so the
            // request names an unknown record.
            missing.Id = 999;

            var measure = await session.DeviceCommandService.GetMeasureAsync(missing, CancellationToken.None);

            // An unknown record gives no exception: the measure carries a null measurement and the
            // device's error code.
            Assert.Null(measure.OlmMeasurement);
            Assert.Equal(DataErrorCode.InvalidId, measure.ErrorCode);
        }

        [Fact]
        public async Task Job_sent_to_the_device_is_stored_there_and_hashed()
        {
            var session = await fixture.ConnectAsync();
            // A fresh Guid on each run gives the job a file of its own on the device.
            var job = new Job { JobId = Guid.NewGuid(), Name = "Street cabinet 7" };

            await session.DeviceCommandService.SendJobAsync(job, CancellationToken.None);

            // The device stores a job as a file named after its Guid, in the default hyphenated
            // string form, plus ".json".
            var stored = JObject.Parse(File.ReadAllText(Path.Combine(fixture.SessionFolder, "jobs", job.JobId + ".json")));
            Assert.Equal("Street cabinet 7", (string)stored["Name"]);
            // The device returns a 20-byte hash for the stored job.
            Assert.Equal(20, (await session.DeviceCommandService.GetJobHashCodeAsync(job.JobId, CancellationToken.None)).Length);
        }

        [Fact]
        public async Task A_stray_device_that_fails_to_disconnect_throws_nothing_to_the_synchronisation_context()
        {
            // The device of the fixture's session is reused as the stray one.
            var stray = (await fixture.ConnectAsync()).BleDevice;
            // This separate container has no open session, so the device published below is not
            // part of one.
            var ioc = new Ioc();
            ioc.BindToInstanceAsSingleton<IIoc>(ioc);
            // The adapter whose disconnect always fails takes the place of the phone's adapter.
            ioc.BindToInstanceAsSingleton<IAdapter>(new AdapterThatCannotDisconnect());
            // The host environment and app settings come from the fixture, so the simulator
            // settings hold here too.
            ioc.BindToInstanceAsSingleton(fixture.Ioc.Get<IHostEnvironment>());
            ioc.BindToInstanceAsSingleton(fixture.Ioc.Get<IAppSettingsRepository>());
            IocConfiguration.Register(ioc);
            // Resolved and discarded so that the connection service exists, and can react, before
            // the connected message is published.
            ioc.Get<IDeviceConnectionService>();
            var context = new RecordingContext();
            // The current context is kept so the finally block can restore it; otherwise later
            // work on this thread would post to the recording context.
            var previous = SynchronizationContext.Current;

            // No session is open here, so the device that connects is a stray one and is disconnected again.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                ioc.Get<IMessageHub>().Publish(new OlxBleDeviceConnected { Device = stray });
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            // Any exception thrown by work posted to the context, such as the faulted disconnect
            // task surfacing, would be caught by Post and collected here.
            Assert.Empty(context.Errors);
        }

        /// <summary>The phone's Bluetooth adapter when disconnecting fails.</summary>
        private class AdapterThatCannotDisconnect : IAdapter
        {
            /// <summary>
            /// The event accessors ignore handlers, so this adapter never raises an event.
            /// </summary>
            public event EventHandler<DeviceEventArgs> DeviceDiscovered { add { } remove { } }
            public event EventHandler<DeviceEventArgs> DeviceConnected { add { } remove { } }
            public event EventHandler<DeviceEventArgs> DeviceDisconnected { add { } remove { } }
            public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost { add { } remove { } }
            public event EventHandler ScanTimeoutElapsed { add { } remove { } }
            public bool IsScanning => false;
            public int ScanTimeout { get; set; }
            public Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default) => Task.CompletedTask;
            public Task StopScanningForDevicesAsync() => Task.CompletedTask;
            /// <summary>
            /// Connecting to a known device always yields null.
            /// </summary>
            public Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default) => Task.FromResult<IDevice>(null);
            /// <summary>
            /// A faulted task, not a synchronous throw, so callers only see the failure when they
            /// await it.
            /// </summary>
            public Task DisconnectDeviceAsync(IDevice device) => Task.FromException(new Exception("Disconnect failed"));
        }

        /// <summary>Runs what is posted to it at once and keeps what it throws.</summary>
        private class RecordingContext : SynchronizationContext
        {
            /// <summary>
            /// Post can run on several threads, so additions to this list are made under a lock on
            /// the list.
            /// </summary>
            public List<Exception> Errors { get; } = new List<Exception>();

            /// <summary>
            /// Runs the callback on the calling thread at once instead of queueing it, so every
            /// exception is caught before Post returns.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); }
                catch (Exception e) { lock (Errors) Errors.Add(e); }
            }
        }

        [Fact]
        public async Task Wlan_state_change_is_notified()
        {
            var session = await fixture.ConnectAsync();
            // TrySetResult completes the task only on the first Down notification; later events
            // are ignored instead of throwing.
            var down = new TaskCompletionSource<WlanState>();
            EventHandler<WlanStateEventArgs> handler = (o, e) => { if (e.State == WlanState.Down) down.TrySetResult(e.State); };
            session.DeviceStateService.WlanStateChanged += handler;
            try
            {
                await session.DeviceSettingsService.TurnWlanDownAsync();
                // WhenAny against a 5-second delay fails the test on timeout instead of hanging
                // it; Same checks that the notification task finished first.
                Assert.Same(down.Task, await Task.WhenAny(down.Task, Task.Delay(5000)));
                Assert.Equal(WlanState.Down, await session.DeviceStateService.GetWlanStateAsync());
            }
            finally
            {
                session.DeviceStateService.WlanStateChanged -= handler;
                // WLAN is turned up again even when an assertion fails, because the session and
                // its device are shared with the other tests.
                await session.DeviceSettingsService.TurnWlanUpAsync();
            }
        }

        [Fact]
        public async Task Wifi_network_is_scanned_joined_with_its_key_alone_rejoined_when_saved_and_forgotten()
        {
            var session = await fixture.ConnectAsync();
            var settings = session.DeviceSettingsService;
            // A null password gives a null NewPsk through ?., so the request carries no key at
            // all.
            Task Join(string ssid, string password) => settings.ConnectWlanNetworkAsync(
                new WifiConnRequest { Ssid = ssid, Auth = WifiAuth.Wpa2Psk, NewPsk = password?.Encrypt() }, CancellationToken.None);

            await settings.TurnWlanUpAsync();
            await settings.BeginWlanScanAsync();
            var scanned = await settings.GetWlanScannedNetworksAsync(CancellationToken.None);
            // The scanned networks are compared in order.
            Assert.Equal(new[] { "FieldOffice", "Van-Hotspot" }, scanned.Select(n => n.Ssid));

            // A wrong key or none joins nothing; the network's key joins it.
            await Join("FieldOffice", "wrong-secret");
            await Join("FieldOffice", null);
            Assert.Null(await settings.GetWlanConnectedNetworkAsync(CancellationToken.None));
            await Join("FieldOffice", "field-secret");
            Assert.Equal("FieldOffice", (await settings.GetWlanConnectedNetworkAsync(CancellationToken.None)).Ssid);
            // WlanState is used as flags: the mask checks that the Connected bit is set whatever
            // other bits are.
            Assert.True((await session.DeviceStateService.GetWlanStateAsync() & WlanState.Connected) == WlanState.Connected);

            // A second network replaces the first, which the device rejoins with the key it saved.
            await Join("Van-Hotspot", "van-secret");
            Assert.Equal("Van-Hotspot", (await settings.GetWlanConnectedNetworkAsync(CancellationToken.None)).Ssid);
            // No key is sent, so the rejoin depends on the key the device saved on the first join.
            await Join("FieldOffice", null);
            var connected = await settings.GetWlanConnectedNetworkAsync(CancellationToken.None);
            Assert.Equal("FieldOffice", connected.Ssid);

            // Forgetting goes by the network's Id; afterwards nothing is connected and Van-Hotspot
            // is the only saved network.
            await settings.ForgetWlanNetworkAsync(connected.Id);
            Assert.Null(await settings.GetWlanConnectedNetworkAsync(CancellationToken.None));
            Assert.Equal("Van-Hotspot", Assert.Single(await settings.GetWlanSavedNetworksAsync(CancellationToken.None)).Ssid);
        }
    }
}
