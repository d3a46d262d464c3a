/*
 * Sends commands to the device through the command service's Command, CommandDataLength and
 * CommandData characteristics, and turns the replies into test records, measurements, job hashes
 * and raw content. Every call goes through the adapter and session held by the base class. Simple
 * requests are an opcode byte with a small binary argument. Content requests wrap a verb, URL and
 * parameters in a JSON-encoded DeviceContentCommand, send it under the Content opcode and stream
 * the reply into an output stream. GetAndStoreMeasureJsonLookupAsync has to run before the
 * measurement reads, because it fills the property-name lookup they decode with and the
 * DeviceConnectInfo that the settings service reads for its API version. Failures other than
 * cancellation go to HandleException and become an empty list, null or nothing.
 */
using Ralsanex.Olm;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Device;
using Ralsanex.Olx.Core.Encoding;
using Ralsanex.Olx.Core.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Olx.DeviceApi
{
    internal class OlxDeviceCommandService : OlxDeviceServiceBase, IOlxDeviceCommandService
    {
        private Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Property-name lookup received from the device and used only to decode measurement
        /// payloads. It stays unset until GetAndStoreMeasureJsonLookupAsync succeeds; the
        /// content-command encoders pass null instead.
        /// </summary>
        private Olm.Json.PropertyNameLookup encodedJsonNameLookup;
        private readonly Ralsanex.Olx.Core.IOlxStorage olxStorage;
        private readonly IHostEnvironment hostEnvironment;
        /// <summary>
        /// Connection details from the last lookup call, null before it. They are exposed through
        /// DeviceConnectInfo so that the settings service can choose its date-time encoding by
        /// ApiVersion.
        /// </summary>
        private DeviceConnectInfo deviceConnectInfo;

        public OlxDeviceCommandService(
            Easy.MessageHub.IMessageHub msgHub,
            IOlxSession session,
            ICommunicationAdapter adapter,
            Ralsanex.Olx.Core.IOlxStorage olxStorage,
            IHostEnvironment hostEnvironment)
                : base(Ralsanex.Olx.Core.GattUuids.DeviceCommandService, msgHub, session, adapter)
        {
            this.olxStorage = olxStorage;
            this.hostEnvironment = hostEnvironment;
        }

        public async Task<List<ITestRecord>> GetOffJobTestRecordsSummaryAsync(CancellationToken cancellationToken)
        {
            try
            {
                // The opcode alone is the request. The reply text is parsed with Newtonsoft rather
                // than JsonStorage, so the device's name lookup plays no part here.
                var deviceCommandResult = await this.Adapter.GetBytesFromDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         GattUuids.CommandDataLength,
                                                         GattUuids.CommandData,
                                                         (byte)GattCmdCode.GetOffJobTestRecordsSummary,
                                                         cancellationToken);
                var listTestRecord = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TestRecord>>(deviceCommandResult.Data.DecodeToString());
                // Records are built as the concrete TestRecord and then cast to the interface. Any
                // failure, including a payload that does not parse, lands in the catch and yields
                // an empty list rather than null.
                return listTestRecord.Cast<ITestRecord>().ToList();
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                return new List<ITestRecord>();
            }
        }

        public async Task<MeasureCore> GetMeasureAsync(ITestRecord testRecord, CancellationToken cancellationToken)
        {
            try
            {
                // The request is the GetMeasure opcode byte followed by the raw bytes of
                // testRecord.Id from BitConverter, in the machine's byte order.
                var command = new byte[] { (byte)GattCmdCode.GetMeasure }.Concat(BitConverter.GetBytes(testRecord.Id)).ToArray();
                var deviceCommandResult = await this.Adapter.GetBytesFromDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         GattUuids.CommandDataLength,
                                                         GattUuids.CommandData,
                                                         command,
                                                         cancellationToken);
                // On a device error nothing is decoded. The result still carries testRecord, and
                // ErrorCode tells the caller why the measurement is missing.
                if (deviceCommandResult.ErrorCode == DataErrorCode.Success)
                {
                    // Decoding uses the name lookup stored by GetAndStoreMeasureJsonLookupAsync,
                    // so that call has to run first in the session.
                    var olmMeasurement = (OlmMeasurement)olxStorage.JsonStorage.DecodeToObject(encodedJsonNameLookup, deviceCommandResult.Data, typeof(OlmMeasurement));
                    return new MeasureCore(olmMeasurement, testRecord);
                }
                else
                {
                    return new MeasureCore(null, testRecord)
                    {
                        ErrorCode = deviceCommandResult.ErrorCode,
                    };
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
                // Unlike the error-code path, an exception yields null rather than a MeasureCore.
                return null;
            }
        }

        public async Task<MeasureCore> GetUnsyncMeasureAsync(
            ITestRecord testRecord,
            IProgress<DeviceCommandProgress> downloadProgress,
            CancellationToken cancellationToken)
        {
            try
            {
                var deviceContentCommand = new DeviceContentCommand();
                // The URL names the measurement by testRecord.ResultId, not Id. Invariant culture
                // keeps the text the same on every locale.
                deviceContentCommand.Url = string.Format(CultureInfo.InvariantCulture, "UnsyncMeasurement({0})", testRecord.ResultId);

                using (var contentMemoryStream = new MemoryStream())
                {
                    // The request is serialised without a name lookup and then rewound so that the
                    // adapter reads it from its first byte.
                    olxStorage.JsonStorage.EncodeToBytesStream(null, deviceContentCommand, contentMemoryStream);
                    contentMemoryStream.Position = 0;
                    var outputStream = new MemoryStream();
                    // The reply is written into outputStream, and downloadProgress is passed in
                    // the download slot so that it receives transfer progress.
                    var deviceCommandResult = await this.Adapter.InvokeCommandAsync(
                                                        this.Session,
                                                        GattUuids.DeviceCommandService,
                                                        GattUuids.Command,
                                                        GattUuids.CommandDataLength,
                                                        GattUuids.CommandData,
                                                        (byte)GattCmdCode.Content,
                                                        contentMemoryStream,
                                                        0,
                                                        outputStream,
                                                        null,
                                                        downloadProgress,
                                                        cancellationToken);
                    if (deviceCommandResult.ErrorCode == DataErrorCode.Success)
                    {
                        OlmMeasurement olmMeasurement = null;
                        // A successful reply with no bytes still returns a MeasureCore tied to
                        // testRecord, but with a null measurement.
                        if (outputStream.Length > 0)
                        {
                            // Writing the reply leaves the position after its last byte, so the
                            // stream is rewound before decoding.
                            outputStream.Position = 0;
                            olmMeasurement = (OlmMeasurement)olxStorage.JsonStorage.DecodeToObject(encodedJsonNameLookup, outputStream, typeof(OlmMeasurement));
                        }
                        return new MeasureCore(olmMeasurement, testRecord);
                    }
                    else
                    {
                        // On a device error neither measurement nor record is kept.
                        // GetMeasureAsync differs here: it still attaches testRecord.
                        return new MeasureCore(null, null)
                        {
                            ErrorCode = deviceCommandResult.ErrorCode,
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }

            // Reached only after HandleException has absorbed a non-cancellation exception.
            return null;
        }

        public async Task SetUnsyncMeasureSyncedFlagAsync(ITestRecord testRecord, bool synced, CancellationToken cancellationToken)
        {
            try
            {
                var deviceContentCommand = new DeviceContentCommand();
                // A PUT whose only parameter is the literal string "true" or "false" sets the flag
                // for the measurement named by ResultId. The reply and its error code are not
                // examined afterwards.
                deviceContentCommand.Verb = "PUT";
                deviceContentCommand.Url = string.Format(CultureInfo.InvariantCulture, "SyncedMeasurement({0})", testRecord.ResultId);
                deviceContentCommand.Parameters = new[] { synced ? "true" : "false" };
                using (var contentMemoryStream = new MemoryStream())
                {
                    olxStorage.JsonStorage.EncodeToBytesStream(null, deviceContentCommand, contentMemoryStream);
                    contentMemoryStream.Position = 0;
                    var outputStream = new MemoryStream();
                    await this.Adapter.InvokeCommandAsync(
                                                        this.Session,
                                                        GattUuids.DeviceCommandService,
                                                        GattUuids.Command,
                                                        GattUuids.CommandDataLength,
                                                        GattUuids.CommandData,
                                                        (byte)GattCmdCode.Content,
                                                        contentMemoryStream,
                                                        0,
                                                        outputStream,
                                                        null,
                                                        null,
                                                        cancellationToken);
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        public async Task AddNewMeasureAsync(OlmMeasurement olmMeasurement, CancellationToken cancellationToken)
        {
            try
            {
                // The measurement is saved with JsonStorage.SaveToString and converted with
                // EncodeToBytes, not with the lookup-based stream encoder. The bytes are sent
                // under the AddNewMeasure opcode.
                var bytes = this.olxStorage.JsonStorage.SaveToString(olmMeasurement).EncodeToBytes();
                await this.Adapter.SendBytesToDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         GattUuids.CommandDataLength,
                                                         GattUuids.CommandData,
                                                         (byte)GattCmdCode.AddNewMeasure,
                                                         bytes,
                                                         cancellationToken);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        public async Task DeleteAllMeasuresAsync()
        {
            try
            {
                // A bare opcode with a null payload. This method takes no cancellation token, so
                // it runs until the adapter finishes or fails.
                await this.Adapter.CallToDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         (byte)GattCmdCode.DeleteAllMeasures,
                                                         null);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        public async Task GetAndStoreMeasureJsonLookupAsync(CancellationToken cancellationToken)
        {
            try
            {
                var commandBytes = new byte[] { (byte)GattCmdCode.GetMeasureJsonLookup, 0x02 };
                var deviceCommandResult = await this.Adapter.GetBytesFromDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         GattUuids.CommandDataLength,
                                                         GattUuids.CommandData,
                                                         commandBytes,
                                                         cancellationToken);
                // The version comes from the reply itself. From 1 upward the payload is a
                // DeviceConnectInfo object that holds the lookup; version 0 returns only the
                // lookup as JSON text.
                if (deviceCommandResult.Version >= 1)
                {
                    deviceConnectInfo = (DeviceConnectInfo)olxStorage.JsonStorage.DecodeToObject(null, deviceCommandResult.Data, typeof(DeviceConnectInfo));
                    encodedJsonNameLookup = new Olm.Json.PropertyNameLookup(deviceConnectInfo.EncodedJsonNameLookup);
                }
                else
                {
                    var encodedJsonNameLookupJson = deviceCommandResult.Data.DecodeToString();
                    encodedJsonNameLookup = Olm.Json.PropertyNameLookup.FromJson(encodedJsonNameLookupJson);
                    // For version 0 a DeviceConnectInfo is built locally with SyncTimeZoneEnabled
                    // set, and the parsed lookup is copied into it, so both branches leave the
                    // same fields filled.
                    deviceConnectInfo = new DeviceConnectInfo();
                    deviceConnectInfo.SyncTimeZoneEnabled = true;
                    deviceConnectInfo.EncodedJsonNameLookup = encodedJsonNameLookup.Lookup;
                }
                // ApiVersion is stamped from the reply in both branches, and
                // SetSystemDateTimeAsync reads it to choose its encoding. If an exception occurs
                // before the object is assigned, deviceConnectInfo keeps its earlier value, which
                // is null on a first call.
                deviceConnectInfo.ApiVersion = deviceCommandResult.Version;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        public DeviceConnectInfo DeviceConnectInfo => deviceConnectInfo;

        public async Task<List<ITestRecord>> GetJobUnsyncTestRecordsSummaryAsync(Guid jobId, Guid lastKnownResultId, CancellationToken cancellationToken)
        {
            try
            {
                var deviceContentCommand = new DeviceContentCommand();
                deviceContentCommand.Url = string.Format(CultureInfo.InvariantCulture, "JobUnsyncTestRecords({0})", jobId);
                // Guid.Empty means there is no last known result, so no parameter is attached.
                // Otherwise the id is sent in its 36-character hyphenated "D" form.
                if (lastKnownResultId != Guid.Empty)
                {
                    deviceContentCommand.Parameters = new[] { lastKnownResultId.ToString("D", CultureInfo.InvariantCulture) };
                }

                using (var contentMemoryStream = new MemoryStream())
                {
                    olxStorage.JsonStorage.EncodeToBytesStream(null, deviceContentCommand, contentMemoryStream);
                    contentMemoryStream.Position = 0;
                    var outputStream = new MemoryStream();
                    var deviceCommandResult = await this.Adapter.InvokeCommandAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         GattUuids.CommandDataLength,
                                                         GattUuids.CommandData,
                                                         (byte)GattCmdCode.Content,
                                                         contentMemoryStream,
                                                         0,
                                                         outputStream,
                                                         null,
                                                         null,
                                                         cancellationToken);
                    // A device error, a null decode and an exception all fall through to the empty
                    // list at the end, so callers see the same result as for a job with no
                    // unsynced records.
                    if (deviceCommandResult.ErrorCode == DataErrorCode.Success)
                    {
                        outputStream.Position = 0;
                        // The record list is decoded without the name lookup, unlike the
                        // measurement reads.
                        var listTestRecord = (List<TestRecord>)olxStorage.JsonStorage.DecodeToObject(null, outputStream, typeof(List<TestRecord>));
                        if (listTestRecord != null)
                        {
                            return listTestRecord.Cast<ITestRecord>().ToList();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }

            return new List<ITestRecord>();
        }

        public async Task<byte[]> GetJobHashCodeAsync(Guid jobId, CancellationToken cancellationToken)
        {
            try
            {
                byte[] bytes;
                using (var memoryStream = new MemoryStream())
                {
                    // leaveOpen is true, so disposing the writer flushes it without closing
                    // memoryStream before ToArray copies the buffer.
                    using (var writer = new BinaryWriter(memoryStream, System.Text.Encoding.UTF8, true))
                    {
                        writer.Write((byte)GattCmdCode.GetJobHashCode);
                        // Guid.ToByteArray gives 16 bytes, so the request is 17 bytes: the opcode,
                        // then the job id in Guid's own byte layout.
                        writer.Write(jobId.ToByteArray());
                    }

                    bytes = memoryStream.ToArray();
                }

                // Only the raw reply payload is returned and its error code is not examined. Null
                // comes back only when an exception was absorbed.
                return (await this.Adapter.GetBytesFromDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         GattUuids.CommandDataLength,
                                                         GattUuids.CommandData,
                                                         bytes,
                                                         cancellationToken)).Data;
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }

            return null;
        }

        public async Task SendJobAsync(Ralsanex.Olx.Core.Models.TestFlow.Job job, CancellationToken cancellationToken)
        {
            // Delegates to the overload below with no progress reporter.
            await this.SendJobAsync(job, null, cancellationToken);
        }

        public async Task SendJobAsync(Ralsanex.Olx.Core.Models.TestFlow.Job job, IProgress<DeviceCommandProgress> uploadProgress, CancellationToken cancellationToken)
        {
            try
            {
                // The job is encoded without a name lookup and sent under the SyncJob opcode. The
                // (byte)0 argument matches the one SetSystemDateTimeAsync uses for API version 0.
                var bytes = olxStorage.JsonStorage.EncodeToBytes(null, job);
                await this.Adapter.SendBytesToDeviceAsync(this.Session,
                                                         GattUuids.DeviceCommandService,
                                                         GattUuids.Command,
                                                         GattUuids.CommandDataLength,
                                                         GattUuids.CommandData,
                                                         (byte)GattCmdCode.SyncJob,
                                                         bytes,
                                                         (byte)0,
                                                         uploadProgress,
                                                         cancellationToken);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        public async Task AddCertifcate(Stream stream, IProgress<DeviceCommandProgress> uploadProgress, CancellationToken cancellationToken)
        {
            try
            {
                var contentCommand = new DeviceContentCommand();
                contentCommand.Verb = "POST";
                contentCommand.Url = "Certifcate";
                // The whole stream is read into memory and carried inside the command as
                // BytesPayload, so stream.Length must be available. A stream that cannot report it
                // throws, and HandleException absorbs that exception.
                var payload = new byte[stream.Length];
                await stream.ReadAsync(payload, 0, payload.Length);
                contentCommand.BytesPayload = payload;
                using (var contentMemoryStream = new MemoryStream())
                {
                    olxStorage.JsonStorage.EncodeToBytesStream(null, contentCommand, contentMemoryStream);
                    contentMemoryStream.Position = 0;
                    // uploadProgress goes in the slot where the download methods pass null, and
                    // the same stream is also handed over as the reply target.
                    await this.Adapter.InvokeCommandAsync(
                            this.Session,
                            GattUuids.DeviceCommandService,
                            GattUuids.Command,
                            GattUuids.CommandDataLength,
                            GattUuids.CommandData,
                            (byte)GattCmdCode.Content,
                            contentMemoryStream,
                            0,
                            stream,
                            uploadProgress,
                            null,
                            cancellationToken);
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        /// <summary>
        /// Downloads the content at url into stream. The parameters argument is attached to the
        /// command.
        /// </summary>
        public async Task GetContentAsync(
                            string url,
                            string[] parameters,
                            Stream stream,
                            IProgress<DeviceCommandProgress> downloadProgress,
                            CancellationToken cancellationToken)
        {
            try
            {
                var contentCommand = new DeviceContentCommand();
                contentCommand.Url = url;
                // parameters is passed through unchanged, so null behaves like the content
                // commands above that never set Parameters.
                contentCommand.Parameters = parameters;

                using (var contentMemoryStream = new MemoryStream())
                {
                    olxStorage.JsonStorage.EncodeToBytesStream(null, contentCommand, contentMemoryStream);
                    contentMemoryStream.Position = 0;
                    // The reply is written straight into the caller's stream at its current
                    // position and is not rewound. No result or error code is returned, and only
                    // cancellation escapes.
                    await this.Adapter.InvokeCommandAsync(
                            this.Session,
                            GattUuids.DeviceCommandService,
                            GattUuids.Command,
                            GattUuids.CommandDataLength,
                            GattUuids.CommandData,
                            (byte)GattCmdCode.Content,
                            contentMemoryStream,
                            0,
                            stream,
                            null,
                            downloadProgress,
                            cancellationToken);
                }
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }
    }
}
