// Stand-in for the PX1 optical power meter that the OPM plug-in (010) reaches through Plugin.BLE: a simulated peripheral
// that answers the GATT protocol 010 speaks (device information, current time, firmware update and result services)
// from the result files (OpmMeasurement JSON, one per file) in its data folder. It is registered when Plugin.BLE loads
// if the folder exists: PX1_DATA_FOLDER, else "data/px1" beside this assembly. Like the meter, it asks the app to check
// for a software update once connected, and takes an update the app offers: reserve, chunks, MD5 check, update; then it
// runs the new version and restarts (drops the link).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Plugin.BLE.Simulation
{
    public class SimulatedPx1 : SimulatedPeripheral
    {
        static readonly Guid DeviceInformationService = new Guid("0000180a-0000-1000-8000-00805f9b34fb");
        static readonly Guid CurrentTimeService = new Guid("00001805-0000-1000-8000-00805f9b34fb");
        static readonly Guid ResultService = new Guid("74750100-073E-44BE-B59A-6D19715FA22E");
        static readonly Guid FirmwareUpdateService = new Guid("5a210006-d327-41e3-a9b9-030e192324ad");

        const byte GetResultById = 0x01;
        const byte GetResultSummaryByIdList = 0x02;
        const byte GetResultIdsByIndexRange = 0x05;
        const byte ResponseCode = 0x20;
        const byte Success = 0x01;
        const byte OpcodeNotSupported = 0x02;
        const byte InvalidParameter = 0x03;
        const int HeaderLength = 3;

        readonly List<JsonObject> results;
        readonly SimulatedCharacteristic controlPoint;
        readonly SimulatedCharacteristic resultData;
        readonly SimulatedCharacteristic updateCommand;
        readonly SimulatedCharacteristic updateState;
        readonly SimulatedCharacteristic checkForUpdate;
        Task sending = Task.CompletedTask;

        // Firmware update states (011 FirmwareUpdateStateCode): idle, space reserved, data transfer completed,
        // validation completed, updating, update done, error.
        const byte StateIdle = 0, StateReserved = 2, StateTransferred = 4, StateValidated = 6, StateUpdating = 7, StateUpdated = 8, StateError = 9;
        readonly object firmwareLock = new object();
        byte firmwareState = StateIdle;
        ulong reservedSize;
        List<byte> received = new List<byte>();
        string offeredVersion;

        /// <summary>The software version the meter runs (Software Revision); an update replaces it.</summary>
        public string SoftwareVersion { get; private set; } = "1.0.0";

        /// <summary>Seconds after the app listens to its check-for-update requests when the meter asks for a check (0: never).</summary>
        public int CheckForUpdateDelaySeconds { get; set; } = 2;

        [ModuleInitializer]
        internal static void RegisterFromDataFolder()
        {
            var folder = Environment.GetEnvironmentVariable("PX1_DATA_FOLDER");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetDirectoryName(typeof(SimulatedPx1).Assembly.Location), "data", "px1");
            if (Directory.Exists(folder))
                SimulatedPeripherals.Add(new SimulatedPx1(new Guid("5a210000-d327-41e3-a9b9-000000000123"), "PX1-000123", folder));
        }

        /// <summary>A PX1 named <paramref name="name"/> ("PX1-serial") holding the results stored as *.json in <paramref name="folder"/>.</summary>
        public SimulatedPx1(Guid id, string name, string folder)
            : base(id, name)
        {
            results = Directory.GetFiles(folder, "*.json")
                .Select(file => JsonNode.Parse(File.ReadAllText(file)) as JsonObject)
                .Where(result => result != null && result["Id"] != null)
                .OrderBy(result => (string)result["DateTime"])
                .ToList();

            var serial = name.Length > 4 ? name.Substring(4) : name;
            var information = AddService(DeviceInformationService, "Device Information");
            AddText(information, "00002a29", "Dorlerex");
            AddText(information, "00002a24", "PX1");
            AddText(information, "00002a25", serial);
            AddText(information, "00002a27", "1.0");
            AddText(information, "00002a26", "1.0.0");
            information.AddCharacteristic(new Guid("00002a28-0000-1000-8000-00805f9b34fb"), onRead: () => Encoding.UTF8.GetBytes(SoftwareVersion));

            AddService(CurrentTimeService, "Current Time")
                .AddCharacteristic(new Guid("00002A2B-0000-1000-8000-00805f9b34fb"), "Current Time", onWrite: value => value.Length == 10);

            var firmware = AddService(FirmwareUpdateService, "Firmware Update");
            updateCommand = firmware.AddCharacteristic(new Guid("5a211002-d327-41e3-a9b9-030e192324ad"), "Firmware Update Command", onWrite: OnUpdateCommand, canNotify: true);
            firmware.AddCharacteristic(new Guid("5a211003-d327-41e3-a9b9-030e192324ad"), "Update Error Handling", onWrite: value => value.Length > 0, canNotify: true);
            updateState = firmware.AddCharacteristic(new Guid("5a211004-d327-41e3-a9b9-030e192324ad"), "Firmware Update State", onRead: () => new[] { firmwareState }, canNotify: true);
            checkForUpdate = firmware.AddCharacteristic(new Guid("5a211005-d327-41e3-a9b9-030e192324ad"), "Check For Update Request", onWrite: OnCheckForUpdateReply, canNotify: true);
            checkForUpdate.OnStartUpdates = () =>
            {
                if (CheckForUpdateDelaySeconds > 0)
                    Task.Delay(TimeSpan.FromSeconds(CheckForUpdateDelaySeconds)).ContinueWith(_ => checkForUpdate.Notify(new byte[] { 0x01 }));
            };
            firmware.AddCharacteristic(new Guid("5a211006-d327-41e3-a9b9-030e192324ad"), "Software Tags", onRead: () => Encoding.UTF8.GetBytes("PX1"));

            var result = AddService(ResultService, "Result");
            // Count (UInt16 LE), unused, compression type (0 = none), uses dictionary (0 = no).
            result.AddCharacteristic(new Guid("74750102-073E-44BE-B59A-6D19715FA22E"), "Result Information",
                onRead: () => new byte[] { (byte)results.Count, (byte)(results.Count >> 8), 0, 0, 0 });
            controlPoint = result.AddCharacteristic(new Guid("74750104-073E-44BE-B59A-6D19715FA22E"), "Result Command Control Point",
                onWrite: OnCommand, canNotify: true);
            resultData = result.AddCharacteristic(new Guid("74750105-073E-44BE-B59A-6D19715FA22E"), "Result Data", canNotify: true);
        }

        void AddText(SimulatedService service, string shortUuid, string text)
        {
            service.AddCharacteristic(new Guid(shortUuid + "-0000-1000-8000-00805f9b34fb"), onRead: () => Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Takes a control point command and answers it after the write completes: first the response on the control
        /// point [0x20, opcode, status, total length], then on success the JSON payload in Data packets
        /// [opcode, 0, 0, payload...], where the total counts the whole packets.
        /// </summary>
        bool OnCommand(byte[] command)
        {
            if (command.Length == 0)
                return false;
            var opcode = command[0];
            string payload = null;
            var status = Success;
            switch (opcode)
            {
                case GetResultIdsByIndexRange:
                    if (command.Length < 9)
                    {
                        status = InvalidParameter;
                        break;
                    }
                    var start = BitConverter.ToInt32(command, 1);
                    var end = BitConverter.ToInt32(command, 5);
                    var ids = results.Select(r => (string)r["Id"]).Where((id, index) => index >= start && index <= end);
                    payload = new JsonObject { ["Results"] = new JsonArray(ids.Select(id => (JsonNode)id).ToArray()) }.ToJsonString();
                    break;
                case GetResultSummaryByIdList:
                    var requested = JsonNode.Parse(Encoding.ASCII.GetString(command, 1, command.Length - 1))?["SupportedTests"]?.AsArray()
                        .Select(id => (string)id).ToList() ?? new List<string>();
                    var records = results.Where(r => requested.Contains((string)r["Id"])).Select(Summary);
                    payload = new JsonObject { ["Schema"] = "OPM-S-1.0", ["Results"] = new JsonArray(records.ToArray()) }.ToJsonString();
                    break;
                case GetResultById:
                    var wanted = Encoding.ASCII.GetString(command, 1, command.Length - 1);
                    var found = results.FirstOrDefault(r => (string)r["Id"] == wanted);
                    if (found == null)
                        status = InvalidParameter;
                    else
                        payload = found.ToJsonString();
                    break;
                default:
                    status = OpcodeNotSupported;
                    break;
            }
            Send(opcode, status, payload == null ? null : Encoding.UTF8.GetBytes(payload));
            return true;
        }

        static JsonNode Summary(JsonObject result)
        {
            var measurements = result["Measurements"] as JsonArray;
            return new JsonObject
            {
                ["Id"] = (string)result["Id"],
                ["Name"] = (string)result["TestMetadata"]?["Name"] ?? (string)result["Id"],
                ["DateTime"] = (string)result["DateTime"],
                ["Status"] = (string)result["Status"] ?? "None",
                ["Mode"] = (string)measurements?.FirstOrDefault()?["Type"] ?? "Power",
            };
        }

        #region Firmware update

        public override void OnConnected()
        {
            lock (firmwareLock)
            {
                firmwareState = StateIdle;
                received = new List<byte>();
            }
        }

        /// <summary>
        /// The app's answer to "check for update": [0x20, new version available 0/1, "NewVersion\0DisplayVersion\0"].
        /// When a version other than the running one is offered, the meter asks for it ("update me").
        /// </summary>
        bool OnCheckForUpdateReply(byte[] value)
        {
            if (value.Length < 2 || value[0] != ResponseCode)
                return false;
            offeredVersion = Encoding.UTF8.GetString(value, 2, value.Length - 2).Split('\0')[0];
            if (value[1] == 1 && offeredVersion.Length > 0 && offeredVersion != SoftwareVersion)
                Later(() => checkForUpdate.Notify(new byte[] { 0x02 }));
            return true;
        }

        /// <summary>
        /// Firmware update commands: 0x04 reserve (UInt64 size), 0x01 data chunk, 0x02 validate (MD5 of the whole file),
        /// 0x03 update, 0x05 reset. Each is answered [0x20, opcode, status]; state changes are notified on the state
        /// characteristic.
        /// </summary>
        bool OnUpdateCommand(byte[] command)
        {
            if (command.Length == 0)
                return false;
            var opcode = command[0];
            var status = Success;
            var states = new List<byte>();
            lock (firmwareLock)
            {
                switch (opcode)
                {
                    case 0x04:
                        if (command.Length < 9 || firmwareState != StateIdle)
                        {
                            status = command.Length < 9 ? InvalidParameter : OpcodeNotSupported;
                            break;
                        }
                        reservedSize = BitConverter.ToUInt64(command, 1);
                        received = new List<byte>();
                        states.Add(firmwareState = StateReserved);
                        break;
                    case 0x01:
                        if (firmwareState != StateReserved || (ulong)(received.Count + command.Length - 1) > reservedSize)
                        {
                            status = OpcodeNotSupported;
                            break;
                        }
                        received.AddRange(command.Skip(1));
                        if ((ulong)received.Count == reservedSize)
                            states.Add(firmwareState = StateTransferred);
                        break;
                    case 0x02:
                        if (firmwareState != StateTransferred || command.Length != 17)
                        {
                            status = firmwareState != StateTransferred ? OpcodeNotSupported : InvalidParameter;
                            break;
                        }
                        var valid = System.Security.Cryptography.MD5.HashData(received.ToArray()).SequenceEqual(command.Skip(1));
                        states.Add(firmwareState = valid ? StateValidated : StateError);
                        break;
                    case 0x03:
                        if (firmwareState != StateValidated)
                        {
                            status = OpcodeNotSupported;
                            break;
                        }
                        states.Add(StateUpdating);
                        states.Add(firmwareState = StateUpdated);
                        SoftwareVersion = offeredVersion;
                        break;
                    case 0x05:
                        received = new List<byte>();
                        firmwareState = StateIdle;
                        break;
                    default:
                        status = OpcodeNotSupported;
                        break;
                }
            }
            Later(() =>
            {
                updateCommand.Notify(new byte[] { ResponseCode, opcode, status });
                foreach (var state in states)
                    updateState.Notify(new[] { state });
                // With the new version running, the meter restarts: the link drops.
                if (states.Contains(StateUpdated))
                    Task.Delay(200).ContinueWith(_ => DropConnections());
            });
            return true;
        }

        /// <summary>Runs after the write that caused it has completed, in order with the other answers.</summary>
        void Later(Action action)
        {
            lock (controlPoint)
                sending = sending.ContinueWith(async _ => { await Task.Delay(5); action(); }).Unwrap();
        }

        #endregion

        void Send(byte opcode, byte status, byte[] payload)
        {
            // Packets fit the MTU the central can negotiate with this peripheral (MaxMtu), less the ATT header.
            var chunk = MaxMtu - 3 - HeaderLength;
            var packets = new List<byte[]>();
            for (var offset = 0; payload != null && offset < payload.Length; offset += chunk)
                packets.Add(new byte[] { opcode, 0, 0 }.Concat(payload.Skip(offset).Take(chunk)).ToArray());
            var total = packets.Sum(p => p.Length);
            var response = new byte[] { ResponseCode, opcode, status }.Concat(BitConverter.GetBytes(total)).ToArray();

            lock (controlPoint)
            {
                sending = sending.ContinueWith(async _ =>
                {
                    await Task.Delay(5);
                    controlPoint.Notify(response);
                    if (status != Success)
                        return;
                    foreach (var packet in packets)
                    {
                        await Task.Delay(1);
                        resultData.Notify(packet);
                    }
                }).Unwrap();
            }
        }
    }
}
