/*
 * Drives the OPM BLE stack against simulated PX1 meters. Each test scans for a meter, connects,
 * and waits for the message hub to publish the event that each step should raise. The constructor
 * writes one result, 77.json, into a temporary folder, registers a SimulatedPx1 that serves that
 * folder, and binds a host environment whose cache is the same folder before
 * IocConfiguration.Register fills the container. Dispose removes the meter, disposes the container
 * and deletes the folder, so each test instance gets its own meter, container and files. Next ties
 * each action to the event it should cause.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Easy.MessageHub;
using IocFramework;
using Plugin.BLE.Simulation;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.Opm.Core;
using Ralsanex.Opm.Core.Host;
using Xunit;

namespace TestFlowMobile.Tests.Opm
{
    public class Px1SessionTests : IDisposable
    {
        /// <summary>
        /// This host environment only supplies the cache directory, which the constructor points at
        /// the test folder.
        /// </summary>
        private class Host : IHostEnvironment
        {
            public string CacheFilesDirectory { get; set; }
        }

        private readonly string folder = Path.Combine(Path.GetTempPath(), "px1-session-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The simulated meter is kept so that Dispose can remove it and the download-failure test
        /// can rewire its characteristics.
        /// </summary>
        private readonly SimulatedPx1 px1;
        private readonly Ioc ioc = new Ioc();

        public Px1SessionTests()
        {
            Directory.CreateDirectory(folder);
            // The file holds one Power result with Id 77 from serial 000777, named Feeder 12. The
            // session test expects exactly this id, serial, name and the -12.34 dBm reading back.
            File.WriteAllText(Path.Combine(folder, "77.json"),
                "{\"Schema\":\"OPM-R-2.0\",\"Id\":\"77\",\"DateTime\":\"2026-12-01T09:15:00Z\"," +
                "\"Unit\":{\"ModelName\":\"PX1\",\"SerialNumber\":\"000777\",\"LastCalibrationDate\":\"2026-01-15T00:00:00Z\"},\"Status\":\"Pass\"," +
                "\"Measurements\":[{\"Type\":\"Power\",\"Readings\":[{\"Validity\":\"Valid\",\"Value\":-12.34,\"Formatted\":{\"Log\":\"-12.34 dBm\"},\"Status\":\"Pass\"}]}]," +
                "\"TestMetadata\":{\"Name\":\"Feeder 12\"}}");
            px1 = new SimulatedPx1(Guid.NewGuid(), "PX1-000777", folder);
            SimulatedPeripherals.Add(px1);

            ioc.BindToInstanceAsSingleton<IHostEnvironment>(new Host { CacheFilesDirectory = folder });
            IocConfiguration.Register(ioc);
            ioc.BindToInstanceAsSingleton<IIoc>(ioc);
        }

        public void Dispose()
        {
            // Unregistering the meter keeps it out of scans that later tests run.
            SimulatedPeripherals.Remove(px1);
            ioc.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Subscribes to T before running the action, so a message published while the action runs
        /// is not missed. The first T completes the task, and TrySetResult ignores any later ones.
        /// If no T arrives within ten seconds, the test fails with the type's name. The
        /// subscription is removed in finally even when the action or the assertion throws.
        /// </summary>
        private static async Task<T> Next<T>(IMessageHub hub, Func<Task> action)
        {
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline on
            // the thread that publishes the message.
            var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var token = hub.Subscribe<T>(message => received.TrySetResult(message));
            try
            {
                await action();
                var done = await Task.WhenAny(received.Task, Task.Delay(TimeSpan.FromSeconds(10)));
                Assert.True(done == received.Task, typeof(T).Name + " was not published");
                return received.Task.Result;
            }
            finally
            {
                hub.Unsubscribe(token);
            }
        }

        /// <summary>
        /// Scans until the meter is listed: the phone has one adapter, and a scan that another test runs keeps this
        /// one from starting until it ends.
        /// </summary>
        private static async Task<INearbyDevice> ScanFor(IDeviceDiscoveryService discovery, string name)
        {
            // Up to 300 rounds with 100 ms pauses, about 30 seconds plus scan time. The loop stops
            // as soon as the name is listed.
            for (int i = 0; i < 300; i++)
            {
                await discovery.TryScanNearbyDevicesAsync();
                if (discovery.NearbyDevices.Any(d => d.Name == name))
                    break;
                await Task.Delay(100);
            }
            // Single throws if the meter never showed up or is listed twice, which fails the test.
            var nearby = discovery.NearbyDevices.Single(d => d.Name == name);
            await discovery.StopScanAsync(false);
            return nearby;
        }

        [Fact]
        public async Task ScanConnectListAndDownloadAResultFromThePx1()
        {
            var hub = ioc.Get<IMessageHub>();
            var discovery = ioc.Get<IDeviceDiscoveryService>();
            var nearby = await ScanFor(discovery, "PX1-000777");

            // The test waits for OpmDeviceSessionOpened, not just for the connect task, before it
            // reads CurrentSession.
            await Next<OpmDeviceSessionOpened>(hub, () => ioc.Get<IDeviceConnectionService>().ConnectDeviceAsync(nearby.Device));
            var session = ioc.Get<IOpmSessionManager>().CurrentSession;
            Assert.Equal("000777", session.DeviceInformation.Serial);

            // As the plug-in does: list the ids, then ask the summaries of those not cached.
            var ids = await Next<ResultIdsAvailable>(hub, () => session.MeasurementService.RequestOffJobResultIdList());
            Assert.Equal(new[] { "77" }, ids.ResultIds);
            // ResultSummary is reset to an empty list, and the summary request fills it, so
            // exactly one record, for result 77, is expected.
            session.MeasurementService.ResultSummary = new List<ITestRecord>();
            await Next<ResultSummaryAvailable>(hub, () => session.MeasurementService.RequestOffJobResultSummaryByIdListAsync());
            var record = Assert.Single(session.MeasurementService.ResultSummary);
            Assert.Equal("Feeder 12", record.Name);

            // The download ends with MeasureCoreAvailable, whose measurement must match the Id and
            // formatted reading of 77.json.
            var available = await Next<MeasureCoreAvailable>(hub, () => session.MeasurementService.GetResultById(record.Id, default));
            Assert.Equal("77", available.MeasurementCore.OpmMeasurement.Id);
            Assert.Equal("-12.34 dBm", available.MeasurementCore.OpmMeasurement.Measurements[0].Readings[0].Formatted.Log);

            // Disconnecting publishes OpmDeviceSessionClosed and leaves no current session.
            await Next<OpmDeviceSessionClosed>(hub, () => ioc.Get<IDeviceConnectionService>().DisconnectCurrentSessionDeviceAsync());
            Assert.Null(ioc.Get<IOpmSessionManager>().CurrentSession);
        }

        /// <summary>
        /// The setup matches the session test up to one summary record. The meter's answer to the
        /// result request is then replaced, so every download of it breaks right after the header.
        /// </summary>
        [Fact]
        public async Task AResultWhosePacketsFailAfterEachHeaderIsGivenUpOnTheSecondFailure()
        {
            var hub = ioc.Get<IMessageHub>();
            var nearby = await ScanFor(ioc.Get<IDeviceDiscoveryService>(), "PX1-000777");
            await Next<OpmDeviceSessionOpened>(hub, () => ioc.Get<IDeviceConnectionService>().ConnectDeviceAsync(nearby.Device));
            var service = ioc.Get<IOpmSessionManager>().CurrentSession.MeasurementService;
            await Next<ResultIdsAvailable>(hub, () => service.RequestOffJobResultIdList());
            service.ResultSummary = new List<ITestRecord>();
            await Next<ResultSummaryAvailable>(hub, () => service.RequestOffJobResultSummaryByIdListAsync());
            var record = Assert.Single(service.ResultSummary);

            // The meter answers the result with a good header (8 bytes) and then a packet that does not fit it.
            var result = px1.Services.Single(s => s.Name == "Result");
            var controlPoint = result.Characteristics.Single(c => c.Name == "Result Command Control Point");
            var data = result.Characteristics.Single(c => c.Name == "Result Data");
            // The simulator's own handler is kept, so every command except the result request
            // still gets its usual answer.
            var answer = controlPoint.OnWrite;
            controlPoint.OnWrite = command =>
            {
                if (command[0] != 0x01)
                    return answer(command);
                // The notifications go out after a short delay on another task, so they arrive
                // after the write has returned true.
                Task.Delay(5).ContinueWith(_ =>
                {
                    controlPoint.Notify(new byte[] { 0x20, 0x01, 0x01, 8, 0, 0, 0 });
                    data.Notify(new byte[] { 0x01, 0, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 });
                });
                return true;
            };
            // As the plug-in does on StartResultDownload: listen again and ask the result again.
            var restarts = 0;
            // Each StartResultDownload counts as one restart. Off the hub's thread, it registers
            // for notifications again and asks for the result again.
            var token = hub.Subscribe<StartResultDownload>(_ =>
            {
                restarts++;
                Task.Run(async () =>
                {
                    await service.RegisterNotifyCallbackAsync();
                    await service.GetResultById(record.Id, default);
                });
            });
            try
            {
                // The failure is expected after the second broken download, with exactly one
                // restart between the two. The id is also kept in FailedResultIdList.
                var failed = await Next<ResultDownloadFailed>(hub, () => service.GetResultById(record.Id, default));
                Assert.Equal("77", failed.ResultId);
                Assert.Equal(1, restarts);
                Assert.Contains("77", service.FailedResultIdList);
            }
            finally
            {
                hub.Unsubscribe(token);
            }
        }

        /// <summary>
        /// A plain SimulatedPeripheral with a PX1-style name and no services added. Connecting to
        /// it must end with Connected false and no session.
        /// </summary>
        [Fact]
        public async Task AMeterWithoutTheFirmwareUpdateServiceIsRefused()
        {
            var bare = new SimulatedPeripheral(Guid.NewGuid(), "PX1-000888");
            SimulatedPeripherals.Add(bare);
            try
            {
                var hub = ioc.Get<IMessageHub>();
                var discovery = ioc.Get<IDeviceDiscoveryService>();
                var nearby = await ScanFor(discovery, "PX1-000888");

                var completed = await Next<OpmDeviceConnectionCompleted>(hub, () => ioc.Get<IDeviceConnectionService>().ConnectDeviceAsync(nearby.Device));

                Assert.False(completed.Connected);
                Assert.Null(ioc.Get<IOpmSessionManager>().CurrentSession);
            }
            finally
            {
                // The peripheral is removed in finally, so a failed assertion does not leave it
                // listed for other tests.
                SimulatedPeripherals.Remove(bare);
            }
        }
    }
}
