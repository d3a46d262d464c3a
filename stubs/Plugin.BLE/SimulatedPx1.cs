// Stand-in for the PX1 optical power meter that the OPM plug-in (010) reaches through Plugin.BLE: a simulated peripheral
// that answers the GATT protocol 010 speaks (device information, current time, firmware update and result services)
// from the result files (OpmMeasurement JSON, one per file) in its data folder. It is registered when Plugin.BLE loads
// if the folder exists: PX1_DATA_FOLDER, else "data/px1" beside this assembly.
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
        Task sending = Task.CompletedTask;

        [ModuleInitializer]
        internal static void RegisterFromDataFolder()
        {
            var folder = Environment.GetEnvironmentVariable("PX1_DATA_FOLDER");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(AppContext.BaseDirectory, "data", "px1");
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
            AddText(information, "00002a28", "1.0.0");

            AddService(CurrentTimeService, "Current Time")
                .AddCharacteristic(new Guid("00002A2B-0000-1000-8000-00805f9b34fb"), "Current Time", onWrite: value => value.Length == 10);

            var firmware = AddService(FirmwareUpdateService, "Firmware Update");
            firmware.AddCharacteristic(new Guid("5a211002-d327-41e3-a9b9-030e192324ad"), "Firmware Update Command", onWrite: value => value.Length > 0, canNotify: true);
            firmware.AddCharacteristic(new Guid("5a211003-d327-41e3-a9b9-030e192324ad"), "Update Error Handling", onWrite: value => value.Length > 0, canNotify: true);
            // The meter has no update pending: its update state stays Idle (0).
            firmware.AddCharacteristic(new Guid("5a211004-d327-41e3-a9b9-030e192324ad"), "Firmware Update State", onRead: () => new byte[] { 0x00 }, canNotify: true);
            firmware.AddCharacteristic(new Guid("5a211005-d327-41e3-a9b9-030e192324ad"), "Check For Update Request", onWrite: value => value.Length > 0, canNotify: true);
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
