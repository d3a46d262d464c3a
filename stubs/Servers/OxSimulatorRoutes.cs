// Stand-in for the OX1 device simulator that 009's SimRestSessionsClient and SimRestDeviceClient talk to: the list of
// simulated instruments (sessions), their activation, and per session the GATT characteristics as routes (command,
// length, data, errorCode, info, forgetMe, wlanState). It runs the commands 009 sends (opcodes of GattCmdCode) on the
// records, measurements, jobs and Wi-Fi networks held under <data>/ox1/<session>/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ralsanex.Olx.Core.Encoding;

namespace Servers
{
    public static class OxSimulatorRoutes
    {
        // WlanState flags, as the device reports them.
        const int WlanDown = 0, WlanUp = 2, WlanScanning = 0x08, WlanScanResultsAvail = 0x10, WlanConnected = 0x40;
        // While its radio is up the device scans again every ScanPeriod ms: Scanning for the first half, then results.
        const int ScanPeriod = 4000;
        // DataErrorCode values the device answers with.
        const int Success = 0, UnsupportedCommand = 2, InvalidCommandArgs = 3, InvalidFormat = 4, InvalidId = 5;
        // WifiEntry flags.
        const int WifiSaved = 1, WifiCurrent = 2, WifiConnectedFlag = 4;

        static readonly object sync = new object();
        static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

        public static void Map(WebApplication app, string dataFolder)
        {
            var root = Path.Combine(dataFolder, "ox1");
            Directory.CreateDirectory(root);

            app.MapGet("/session", () => Results.Ok());

            app.MapGet("/session/list/inactive", () =>
            {
                var list = LoadSessionList(root).Where(s => !Get(root, (string)s["Name"]).Active).ToList();
                return Results.Content(JsonConvert.SerializeObject(list), "application/json");
            });

            app.MapPost("/session/{name}", (string name) =>
            {
                if (!LoadSessionList(root).Any(s => (string)s["Name"] == name))
                    return Results.NotFound();
                var session = Get(root, name);
                lock (session)
                {
                    if (session.Active)
                        return Results.Conflict();
                    session.Active = true;
                    session.ResetExchange();
                }
                return Results.Ok();
            });

            app.MapDelete("/session/{name}", (string name) =>
            {
                var session = Get(root, name);
                lock (session)
                    session.Active = false;
                return Results.Ok();
            });

            app.MapPut("/session/{name}/command", async (string name, HttpRequest request) =>
            {
                var body = await ReadBody(request);
                return WithActive(root, name, s => { s.OnCommand(body); return null; });
            });
            app.MapPut("/session/{name}/command/length", async (string name, HttpRequest request) =>
            {
                var body = await ReadBody(request);
                return WithActive(root, name, s => { s.OnLength(body); return null; });
            });
            app.MapPut("/session/{name}/command/data", async (string name, HttpRequest request) =>
            {
                var body = await ReadBody(request);
                return WithActive(root, name, s => { s.OnData(body); return null; });
            });
            app.MapGet("/session/{name}/command/length", (string name) => WithActive(root, name, s => s.ReplyLength()));
            app.MapGet("/session/{name}/command/data", (string name) => WithActive(root, name, s => s.NextReplyChunk()));
            app.MapGet("/session/{name}/command/errorCode", (string name) => WithActive(root, name, s => BitConverter.GetBytes(s.ErrorCode)));
            app.MapGet("/session/{name}/info/{field}", (string name, string field) =>
                WithActive(root, name, s => Encoding.UTF8.GetBytes((string)s.Load("info.json", new JObject())[field] ?? string.Empty)));
            app.MapGet("/session/{name}/forgetMe", (string name) =>
                WithActive(root, name, s => new[] { (byte)((bool?)s.Load("state.json", new JObject())["ForgetMe"] == true ? 1 : 0) }));
            app.MapGet("/session/{name}/wlanState", (string name) => WithActive(root, name, s => BitConverter.GetBytes(s.WlanState)));
        }

        static List<JObject> LoadSessionList(string root)
        {
            var file = Path.Combine(root, "sessions.json");
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)).OfType<JObject>().ToList() : new List<JObject>();
        }

        static Session Get(string root, string name)
        {
            lock (sync)
            {
                if (!sessions.TryGetValue(root + "|" + name, out var session))
                    sessions[root + "|" + name] = session = new Session(Path.Combine(root, name));
                return session;
            }
        }

        static async Task<byte[]> ReadBody(HttpRequest request)
        {
            using var memory = new MemoryStream();
            await request.Body.CopyToAsync(memory);
            return memory.ToArray();
        }

        /// <summary>Runs an exchange on an active session (one at a time); an inactive or unknown one answers 404.</summary>
        static IResult WithActive(string root, string name, Func<Session, byte[]> exchange)
        {
            var session = Get(root, name);
            byte[] answer;
            lock (session)
            {
                if (!session.Active)
                    return Results.NotFound();
                answer = exchange(session);
            }
            return answer == null ? Results.Ok() : Results.Bytes(answer, "application/octet-stream");
        }

        static byte[] Gzip(string text)
        {
            using var memory = new MemoryStream();
            using (var zip = new GZipStream(memory, CompressionLevel.Optimal, true))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                zip.Write(bytes, 0, bytes.Length);
            }
            return memory.ToArray();
        }

        static string Gunzip(byte[] data)
        {
            using var zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
            using var reader = new StreamReader(zip, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        /// <summary>One simulated instrument: its files and the state of the command exchange.</summary>
        class Session
        {
            readonly string folder;
            // Opcodes whose command is followed by input data, and those answered with data.
            static readonly byte[] sendOpcodes = { 4, 7, 11, 13, 22 };
            static readonly byte[] getOpcodes = { 1, 3, 6, 10, 19, 20, 21 };

            byte opcode;
            int expectedInput;
            byte inputVersion;
            bool inputDone = true;
            MemoryStream input = new MemoryStream();
            byte[] reply = new byte[0];
            byte replyVersion;
            int replyPosition;
            DateTime scanStarted = DateTime.UtcNow;

            public Session(string folder)
            {
                this.folder = folder;
                Directory.CreateDirectory(folder);
            }

            public bool Active { get; set; }
            public int ErrorCode { get; private set; }

            /// <summary>The radio state kept in state.json (Up, Connected) with the phase of the device's periodic scan.</summary>
            public int WlanState
            {
                get
                {
                    var state = StoredWlanState;
                    if ((state & WlanUp) == 0)
                        return state;
                    var scanning = (DateTime.UtcNow - scanStarted).TotalMilliseconds % ScanPeriod < ScanPeriod / 2;
                    return state & ~(WlanScanning | WlanScanResultsAvail) | (scanning ? WlanScanning : WlanScanResultsAvail);
                }
            }

            int StoredWlanState => (int?)Load("state.json", new JObject())["WlanState"] ?? WlanDown;

            public void ResetExchange()
            {
                inputDone = true;
                input = new MemoryStream();
                SetReply(new byte[0], 0, Success);
            }

            public JToken Load(string file, JToken empty)
            {
                var path = Path.Combine(folder, file);
                return File.Exists(path) ? JToken.Parse(File.ReadAllText(path)) : empty;
            }

            void Save(string file, JToken content)
            {
                var path = Path.Combine(folder, file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, content.ToString(Formatting.Indented));
            }

            void SetState(string key, JToken value)
            {
                var state = (JObject)Load("state.json", new JObject());
                state[key] = value;
                Save("state.json", state);
            }

            void SetReply(byte[] data, byte version, int errorCode)
            {
                reply = data ?? new byte[0];
                replyVersion = version;
                replyPosition = 0;
                ErrorCode = errorCode;
            }

            public void OnCommand(byte[] command)
            {
                if (command.Length == 0)
                {
                    SetReply(null, 0, 1);
                    return;
                }
                opcode = command[0];
                if (sendOpcodes.Contains(opcode))
                {
                    // [opcode][int32 input length][schema version]: the input follows on the data characteristic.
                    expectedInput = command.Length >= 5 ? BitConverter.ToInt32(command, 1) : 0;
                    inputVersion = command.Length >= 6 ? command[5] : (byte)0;
                    input = new MemoryStream();
                    inputDone = false;
                    SetReply(null, 0, Success);
                    return;
                }
                Run(command.Skip(1).ToArray());
            }

            public void OnLength(byte[] length)
            {
                if (!inputDone && length.Length >= 5)
                {
                    expectedInput = BitConverter.ToInt32(length, 0);
                    inputVersion = length[4];
                }
            }

            public void OnData(byte[] chunk)
            {
                if (inputDone)
                    return;
                input.Write(chunk, 0, chunk.Length);
                if (input.Length >= expectedInput)
                {
                    inputDone = true;
                    Run(input.ToArray());
                }
            }

            /// <summary>The reply length (int32) and its schema version.</summary>
            public byte[] ReplyLength()
            {
                return BitConverter.GetBytes(reply.Length).Concat(new[] { replyVersion }).ToArray();
            }

            /// <summary>The next chunk of the reply (at most 182 bytes, what an MTU of 185 carries).</summary>
            public byte[] NextReplyChunk()
            {
                var count = Math.Min(182, reply.Length - replyPosition);
                var chunk = reply.Skip(replyPosition).Take(count).ToArray();
                replyPosition += count;
                return chunk;
            }

            void Run(byte[] args)
            {
                try
                {
                    switch (opcode)
                    {
                        case 1: SetReply(Gzip(Records().Where(r => string.IsNullOrEmpty((string)r["JobId"])).Select(Public).ToJsonArray()), 0, Success); break;
                        case 3: GetMeasure(args); break;
                        case 4: AddMeasure(Gunzip(args)); break;
                        case 5: DeleteAllMeasures(); break;
                        case 6: GetConnectInfo(args); break;
                        case 7: SetDateTime(args); break;
                        case 10: GetJobHash(args); break;
                        case 11: StoreJob(args); break;
                        case 13: Content(args); break;
                        case 16:
                        case 18: SetState("WlanState", WlanUp | (StoredWlanState & WlanConnected)); scanStarted = DateTime.UtcNow; SetReply(null, 0, Success); break;
                        case 17: SetState("WlanState", WlanDown); SetReply(null, 0, Success); break;
                        case 19: SetReply(Gzip(Networks()["Scanned"].ToString(Formatting.None)), 0, Success); break;
                        case 20: SetReply(Gzip(Networks()["Saved"].ToString(Formatting.None)), 0, Success); break;
                        case 21: GetConnectedNetwork(); break;
                        case 22: ConnectNetwork(Gunzip(args)); break;
                        case 23: ForgetNetwork(args); break;
                        default: SetReply(null, 0, UnsupportedCommand); break;
                    }
                }
                catch (Exception e) when (e is JsonException || e is InvalidDataException || e is ArgumentException || e is FormatException)
                {
                    SetReply(null, 0, InvalidFormat);
                }
            }

            List<JObject> Records() => ((JArray)Load("records.json", new JArray())).OfType<JObject>().ToList();

            /// <summary>A record as the app sees it, without the simulator's own fields.</summary>
            static JObject Public(JObject record)
            {
                var copy = (JObject)record.DeepClone();
                copy.Remove("MeasurementFile");
                copy.Remove("Synced");
                return copy;
            }

            /// <summary>
            /// The device's short names for property names: every property name of the measurement files gets the next
            /// hex counter value the first time it is met, and keeps it (the table is kept in lookup.json).
            /// </summary>
            JObject Lookup()
            {
                var lookup = (JObject)Load("lookup.json", new JObject());
                var used = new HashSet<string>(lookup.Properties().Select(p => (string)p.Value));
                var next = lookup.Count;
                var changed = false;
                var measurements = Path.Combine(folder, "measurements");
                var files = Directory.Exists(measurements) ? Directory.GetFiles(measurements).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
                foreach (var file in files)
                {
                    foreach (var name in ((JContainer)JToken.Parse(File.ReadAllText(file))).Descendants().OfType<JProperty>().Select(p => p.Name))
                    {
                        if (lookup.ContainsKey(name))
                            continue;
                        string shortName;
                        do shortName = (next++).ToString("x", CultureInfo.InvariantCulture); while (used.Contains(shortName));
                        used.Add(shortName);
                        lookup[name] = shortName;
                        changed = true;
                    }
                }
                if (changed)
                    Save("lookup.json", lookup);
                return lookup;
            }

            /// <summary>A measurement file with its property names replaced by their short names (deepest first, as a
            /// replaced property takes a copy of its value).</summary>
            byte[] EncodedMeasurement(string file)
            {
                var lookup = Lookup();
                var measurement = (JContainer)JToken.Parse(File.ReadAllText(Path.Combine(folder, "measurements", file)));
                foreach (var property in measurement.Descendants().OfType<JProperty>().Reverse().ToList())
                {
                    var shortName = (string)lookup[property.Name];
                    if (shortName != null)
                        property.Replace(new JProperty(shortName, property.Value));
                }
                return Gzip(measurement.ToString(Formatting.None));
            }

            void GetMeasure(byte[] args)
            {
                if (args.Length < 4)
                {
                    SetReply(null, 0, InvalidCommandArgs);
                    return;
                }
                var id = BitConverter.ToInt32(args, 0);
                var record = Records().FirstOrDefault(r => (int?)r["Id"] == id);
                if (record == null || record["MeasurementFile"] == null)
                    SetReply(null, 0, InvalidId);
                else
                    SetReply(EncodedMeasurement((string)record["MeasurementFile"]), 1, Success);
            }

            /// <summary>A measurement sent by the app becomes a new off-job record.</summary>
            void AddMeasure(string json)
            {
                var measurement = JObject.Parse(json);
                var records = Records();
                var id = records.Select(r => (int?)r["Id"] ?? 0).DefaultIfEmpty(0).Max() + 1;
                var file = $"measurement{id}.json";
                Save(Path.Combine("measurements", file), measurement);
                var resultId = Guid.NewGuid().ToString();
                records.Add(new JObject
                {
                    ["Id"] = id,
                    ["Timestamp"] = measurement["DateTime"] ?? DateTime.UtcNow,
                    ["ResultId"] = resultId,
                    ["Name"] = (string)measurement["TestMetadata"]?["Name"] ?? $"Measure {id}",
                    ["Mode"] = "Unknown",
                    ["Verdict"] = "None",
                    ["AdvisorRating"] = -1,
                    ["FileExtention"] = "olx",
                    ["MeasurementFile"] = file,
                    ["Synced"] = false
                });
                Save("records.json", new JArray(records));
                SetReply(null, 0, Success);
            }

            void DeleteAllMeasures()
            {
                var measurements = Path.Combine(folder, "measurements");
                if (Directory.Exists(measurements))
                    Directory.Delete(measurements, true);
                Save("records.json", new JArray());
                SetReply(null, 0, Success);
            }

            /// <summary>The name lookup and connection info (schema version 1); version 0 of the reply is the lookup alone.</summary>
            void GetConnectInfo(byte[] args)
            {
                var info = (JObject)Load("info.json", new JObject());
                var state = (JObject)Load("state.json", new JObject());
                var connectInfo = new JObject
                {
                    ["1"] = Lookup(),
                    ["2"] = (bool?)info["SyncTimeZoneEnabled"] ?? true,
                    ["3"] = state["TimeZoneHash"],
                    ["4"] = info["fwrev"],
                    ["5"] = info["hwrev"],
                    ["6"] = info["sn"]
                };
                SetReply(Gzip(connectInfo.ToString(Formatting.None)), 1, Success);
            }

            /// <summary>
            /// Sets the clock: an ISO 8601 UTC time, then optionally '\0' and a serialized time zone (plain text in
            /// schema version 0, gzipped from version 1).
            /// </summary>
            void SetDateTime(byte[] args)
            {
                var text = inputVersion == 0 ? Encoding.UTF8.GetString(args) : Gunzip(args);
                var parts = text.Split('\0');
                var time = DateTimeOffset.Parse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                SetState("ClockOffsetSeconds", (time - DateTimeOffset.UtcNow).TotalSeconds);
                if (parts.Length > 1 && parts[1].Length > 0)
                {
                    SetState("TimeZone", parts[1]);
                    using var sha1 = SHA1.Create();
                    SetState("TimeZoneHash", sha1.ComputeHash(Encoding.UTF8.GetBytes(parts[1])));
                }
                SetReply(null, 0, Success);
            }

            void GetJobHash(byte[] args)
            {
                if (args.Length < 16)
                {
                    SetReply(null, 0, InvalidCommandArgs);
                    return;
                }
                var path = Path.Combine(folder, "jobs", new Guid(args.Take(16).ToArray()) + ".json");
                if (!File.Exists(path))
                {
                    SetReply(null, 0, InvalidId);
                    return;
                }
                using var sha1 = SHA1.Create();
                SetReply(sha1.ComputeHash(File.ReadAllBytes(path)), 0, Success);
            }

            /// <summary>A job sent by the app is kept as jobs/&lt;JobId&gt;.json.</summary>
            void StoreJob(byte[] args)
            {
                var job = JObject.Parse(Gunzip(args));
                var jobId = (string)job["JobId"];
                if (!Guid.TryParse(jobId, out var id))
                {
                    SetReply(null, 0, InvalidFormat);
                    return;
                }
                Save(Path.Combine("jobs", id + ".json"), job);
                SetReply(null, 0, Success);
            }

            /// <summary>Opcode 13: a content command {1 Url, 2 Verb, 3 StringPayload, 4 BytesPayload, 5 Parameters}.</summary>
            void Content(byte[] args)
            {
                var command = JObject.Parse(Gunzip(args));
                var url = (string)command["1"] ?? string.Empty;
                var verb = ((string)command["2"] ?? "GET").ToUpperInvariant();
                var parameters = command["5"]?.Select(p => (string)p).ToArray() ?? new string[0];
                var open = url.IndexOf('(');
                var close = url.IndexOf(')');
                var name = open > 0 ? url.Substring(0, open) : url;
                var id = open > 0 && close > open ? url.Substring(open + 1, close - open - 1) : string.Empty;
                var records = Records();

                if (verb == "GET" && name == "UnsyncMeasurement")
                {
                    var record = records.FirstOrDefault(r => string.Equals((string)r["ResultId"], id, StringComparison.OrdinalIgnoreCase));
                    SetReply(record?["MeasurementFile"] == null ? null : EncodedMeasurement((string)record["MeasurementFile"]), 1, Success);
                }
                else if (verb == "GET" && name == "JobUnsyncTestRecords")
                {
                    var unsynced = records.Where(r => string.Equals((string)r["JobId"], id, StringComparison.OrdinalIgnoreCase) && (bool?)r["Synced"] != true).ToList();
                    if (parameters.Length > 0)
                    {
                        // Only the records after the last one the app already knows.
                        var known = unsynced.FindIndex(r => string.Equals((string)r["ResultId"], parameters[0], StringComparison.OrdinalIgnoreCase));
                        unsynced = unsynced.Skip(known + 1).ToList();
                    }
                    SetReply(Gzip(unsynced.Select(Public).ToJsonArray()), 1, Success);
                }
                else if (verb == "PUT" && name == "SyncedMeasurement")
                {
                    var record = records.FirstOrDefault(r => string.Equals((string)r["ResultId"], id, StringComparison.OrdinalIgnoreCase));
                    if (record == null)
                    {
                        SetReply(null, 0, InvalidId);
                        return;
                    }
                    record["Synced"] = parameters.Length > 0 && bool.Parse(parameters[0]);
                    Save("records.json", new JArray(records));
                    SetReply(null, 0, Success);
                }
                else if (verb == "POST" && name == "Certifcate")
                {
                    File.WriteAllBytes(Path.Combine(folder, "certificate.bin"), Convert.FromBase64String((string)command["4"] ?? string.Empty));
                    SetReply(null, 0, Success);
                }
                else
                {
                    SetReply(null, 0, UnsupportedCommand);
                }
            }

            JObject Networks()
            {
                var networks = (JObject)Load("networks.json", new JObject());
                networks["Scanned"] ??= new JArray();
                networks["Saved"] ??= new JArray();
                return networks;
            }

            void GetConnectedNetwork()
            {
                var connected = ((JArray)Networks()["Scanned"]).OfType<JObject>().FirstOrDefault(n => (((int?)n["Flags"] ?? 0) & WifiConnectedFlag) != 0);
                SetReply(connected == null ? null : Gzip(connected.ToString(Formatting.None)), 0, Success);
            }

            /// <summary>
            /// Joins a scanned network: it becomes saved, current and connected. A network with a key under "Keys" in
            /// networks.json joins only with that key, sent encrypted or else the one saved with it; with another key
            /// the join fails on the air and the device stays as it was.
            /// </summary>
            void ConnectNetwork(string json)
            {
                var request = JObject.Parse(json);
                var ssid = (string)request["Ssid"];
                var networks = Networks();
                var scanned = ((JArray)networks["Scanned"]).OfType<JObject>().ToList();
                var target = scanned.FirstOrDefault(n => (string)n["Ssid"] == ssid);
                if (target == null)
                {
                    SetReply(null, 0, InvalidId);
                    return;
                }
                var saved = (JArray)networks["Saved"];
                var entry = saved.OfType<JObject>().FirstOrDefault(n => (string)n["Ssid"] == ssid);
                var psk = (string)request["NewPsk"] ?? (string)entry?["Psk"];
                var key = (string)networks["Keys"]?[ssid];
                if (key != null && key != psk?.Decrypt())
                {
                    SetReply(null, 0, Success);
                    return;
                }
                if (entry == null)
                {
                    var id = saved.Select(n => (int?)n["Id"] ?? 0).DefaultIfEmpty(-1).Max() + 1;
                    entry = new JObject { ["Ssid"] = ssid, ["Auth"] = request["Auth"], ["Id"] = id, ["Priority"] = 0, ["Flags"] = WifiSaved };
                    saved.Add(entry);
                }
                entry["Psk"] = psk;
                foreach (var network in scanned)
                    network["Flags"] = ((int?)network["Flags"] ?? 0) & ~(WifiCurrent | WifiConnectedFlag);
                target["Id"] = entry["Id"];
                target["Flags"] = ((int?)target["Flags"] ?? 0) | WifiSaved | WifiCurrent | WifiConnectedFlag;
                Save("networks.json", networks);
                SetState("WlanState", WlanUp | WlanConnected);
                SetReply(null, 0, Success);
            }

            void ForgetNetwork(byte[] args)
            {
                if (args.Length < 4)
                {
                    SetReply(null, 0, InvalidCommandArgs);
                    return;
                }
                var id = BitConverter.ToInt32(args, 0);
                var networks = Networks();
                var saved = (JArray)networks["Saved"];
                var entry = saved.OfType<JObject>().FirstOrDefault(n => (int?)n["Id"] == id);
                if (entry == null)
                {
                    SetReply(null, 0, InvalidId);
                    return;
                }
                entry.Remove();
                foreach (var network in ((JArray)networks["Scanned"]).OfType<JObject>().Where(n => (int?)n["Id"] == id))
                {
                    if ((((int?)network["Flags"] ?? 0) & WifiConnectedFlag) != 0)
                        SetState("WlanState", StoredWlanState & ~WlanConnected);
                    network["Id"] = -1;
                    network["Flags"] = 0;
                }
                Save("networks.json", networks);
                SetReply(null, 0, Success);
            }
        }

        static string ToJsonArray(this IEnumerable<JObject> items) => new JArray(items).ToString(Formatting.None);
    }
}
