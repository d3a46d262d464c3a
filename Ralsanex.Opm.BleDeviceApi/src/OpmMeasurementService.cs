/*
 * Downloads stored measurement results from an OPM device over BLE in three stages, each started
 * by a one-byte opcode written to the result command control point: 0x05 asks for result IDs by
 * index range, 0x02 for summaries of a batch of IDs, and 0x01 for one full result. For each
 * command the device first answers on the control point with a status and a total byte count,
 * which sizes a receive buffer. It then streams packets on the result data characteristic, and
 * these are copied into that buffer until the count is reached and the buffer is decoded. Stages
 * that need several commands send them one at a time by awaiting a TaskCompletionSource that the
 * packet handlers complete. RequestOffJobResultIdList must run before
 * RequestOffJobResultSummaryByIdListAsync, because the summary request reads the ID list the first
 * one fills; progress and failures go out as message hub events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Easy.MessageHub;
using Ralsanex.Opm.Core;

namespace Ralsanex.Opm.BleDeviceApi
{
    /// <summary>
    /// Each kind of download has a single buffer and a single set of counters in fields, so a
    /// second reply of the same kind replaces the state of the first. Notification callbacks and
    /// the public request methods share these fields without locking.
    /// </summary>
    public sealed class OpmMeasurementService : OpmDeviceServiceBase, IOpmMeasurementService
    {
        #region Private Variables

        /// <summary>
        /// Upper bound on how many IDs go into one summary command; the batch size is clamped to
        /// the range 1 to this value.
        /// </summary>
        private const int MAX_IDS_TO_GET_SUMMARY = 10;
        /// <summary>
        /// Bytes of each BLE packet that carry no payload. They are subtracted from the session MTU
        /// to get the usable size, e.g. an MTU of 185 leaves 182.
        /// </summary>
        private const int BLE_HEADER_BYTES = 3;
        private const int NUMBER_OF_RESULTS_TO_OBTAIN_AT_ONCE = 1000;
        /// <summary>
        /// Every data notification begins with a three-byte header, so the payload is copied from
        /// this offset and the header length is subtracted when working out where in the buffer it
        /// goes.
        /// </summary>
        private const int DATA_INDEX = 3;
        private const int HEADER_LENGTH = 3;

        private readonly IMessageHub msgHub;
        private readonly int effectiveMtu;

        /// <summary>
        /// Completed when an index-range reply has been fully buffered or has failed;
        /// SendIndexRange awaits it before it writes the next range.
        /// </summary>
        private TaskCompletionSource<bool> tcsToSendIndexRange;
        /// <summary>
        /// Completed when a summary reply has been fully buffered or has failed; the summary loop
        /// awaits it before it writes the next batch.
        /// </summary>
        private TaskCompletionSource<bool> tcsToGetSummary;

        private bool isNotifyCallbackRegistered;
        /// <summary>
        /// Read from the information characteristic; a full result is decoded only when there is no
        /// compression and no dictionary.
        /// </summary>
        private bool usesDictionary;
        private byte compressionType;
        /// <summary>
        /// Kept so a failed result download can be matched to its summary record and its ID added
        /// to FailedResultIdList.
        /// </summary>
        private string currentResultIdDownloading;

        /// <summary>
        /// Every ID the device reports in the current list download, gathered across all
        /// index-range replies; a new list is created on each RequestOffJobResultIdList.
        /// </summary>
        private List<string> latestListOfAllResultIds;

        /// <summary>
        /// IDs whose summaries were already requested. Later summary requests use it to ask only
        /// for new IDs and to drop records for IDs the device no longer lists.
        /// </summary>
        private readonly List<string> resultIdsFetchedPreviously;
        private List<string> newIdsToGetSummary;

        private byte[] resultIdsBufferForIndexRange;
        private byte[] resultBuffer;
        private byte[] resultSummaryBuffer;

        /// <summary>
        /// Expected is the length announced on the control point, and zero means no packets are
        /// accepted. Received adds up raw packet lengths with headers included, and the packet
        /// count lets the headers be subtracted to find where the next payload is written.
        /// </summary>
        private int numberOfBytesExpectedForIndexRange;
        private int numberOfBytesReceivedForIndexRange;
        private int numberOfPacketsReceivedForIndexRange;

        private int numberOfBytesExpectedForSummary;
        private int numberOfBytesReceivedForSummary;
        private int numberOfPacketsReceivedForSummary;

        private int numberOfBytesExpectedForResultById;
        private int numberOfBytesReceivedForResultById;
        private int numberOfPacketsReceivedForResultById;

        /// <summary>
        /// Counts failed single-result downloads in a row; the second failure for an ID stops the
        /// retries.
        /// </summary>
        private int failCountForGetResultByIdOpCode;

        /// <summary>
        /// Set when the command just written covers the final chunk. When that reply completes, the
        /// count actually received replaces NumberOfResults.
        /// </summary>
        private bool isLastCommandSentToGetSummary;
        private bool isLastCommandSentToGetIdList;

        #endregion

        #region Public Properties

        /// <summary>
        /// Count reported by the device; it is later corrected to the number the list or summary
        /// download actually produced.
        /// </summary>
        public ushort NumberOfResults { get; set; }

        /// <summary>
        /// Filled by summary downloads and searched by result downloads. The constructor does not
        /// create it, so the caller assigns the list.
        /// </summary>
        public List<ITestRecord> ResultSummary { get; set; }

        public List<string> FailedResultIdList { get; set; }

        /// <summary>
        /// Chunk size for index-range commands. It drops by one each time the device answers an
        /// index-range command with status 0x03, and ResetAllCounters does not restore it.
        /// </summary>
        private int numberOfResultsToObtainAtOnce = NUMBER_OF_RESULTS_TO_OBTAIN_AT_ONCE;

        #endregion

        #region Constructor

        public OpmMeasurementService(IMessageHub msgHub, IOpmSession session, ICommunicationAdapter adapter) 
            : base(GattUuids.ResultService, msgHub, session, adapter)
        {
            this.msgHub = msgHub;

            // Worked out once from the session's MTU at construction, so a later MTU change does
            // not alter batch sizing.
            this.effectiveMtu = session.Mtu - BLE_HEADER_BYTES;

            resultIdsFetchedPreviously = new List<string>();
            newIdsToGetSummary = new List<string>();

            FailedResultIdList = new List<string>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only writes the 0x01 command. The result arrives through the control point and data
        /// notifications and ends in a MeasureCoreAvailable event. Callbacks are not registered
        /// here, so the replies are handled only if registration has already happened. Cancellation
        /// is checked only before the write.
        /// </summary>
        public async Task GetResultById(string id, CancellationToken cancellationToken)
        {
            // Stored before the write so the failure handling triggered by the reply knows which
            // ID was requested.
            currentResultIdDownloading = id;
            // Command is the opcode byte followed by the ASCII bytes of the ID, so an ID of n
            // characters gives an n+1 byte command.
            var idCommand = new byte[] { 0x01 }.Concat(System.Text.Encoding.ASCII.GetBytes(id)).ToArray();

            cancellationToken.ThrowIfCancellationRequested();
            await Adapter.SetValueAsync(Session, GattUuids.ResultService, GattUuids.ResultCommandControlPoint, idCommand);
        }
        /// <summary>
        /// Fire-and-follow request: it returns once the last index range has been written, and the
        /// IDs are reported later by a ResultIdsAvailable event. A zero count ends at once with
        /// ResultSummaryAvailable.
        /// </summary>
        public async Task RequestOffJobResultIdList()
        {
            // Nulling the buffers makes late packets from an earlier run hit the early return in
            // the buffer handlers. ResultSummary and the set of already fetched IDs are kept so
            // summaries can be fetched incrementally.
            resultIdsBufferForIndexRange = null;
            resultSummaryBuffer = null;
            resultBuffer = null;
            latestListOfAllResultIds = new List<string>();
            FailedResultIdList.Clear();
            isLastCommandSentToGetSummary = false;
            isLastCommandSentToGetIdList = false;

            try
            {
                await GetResultCountAndOptimizationType();

                 // A zero count also results when reading the information characteristic fails, so
                 // that failure ends as an empty summary as well.
                 if (NumberOfResults == 0)
                {
                    ResetAllCounters();
                    msgHub.Publish(new ResultSummaryAvailable());
                    return;
                }

                // Ceiling division: 2500 results at 1000 per chunk gives 2 plus 1 for the
                // remainder, so 3 range commands.
                var numberOfIterationsToSendIndexRange = NumberOfResults / numberOfResultsToObtainAtOnce + (NumberOfResults % numberOfResultsToObtainAtOnce > 0 ? 1 : 0);

                // Unregistering first clears the flag and the characteristic list, so the
                // registration below always fetches the characteristics again.
                await UnregisterNotifyCallbackAsync();
                await RegisterNotifyCallbackAsync();
                await SendIndexRange(numberOfIterationsToSendIndexRange);
            }
            catch (Exception e)
            {
                // Frees any range loop waiting on the previous command before the exception is
                // handled.
                tcsToSendIndexRange?.TrySetResult(true);
                HandleException(e);
            }
        }

        /// <summary>
        /// Does nothing while the flag is set, so repeated calls register each callback only once.
        /// </summary>
        public async Task RegisterNotifyCallbackAsync()
        {
            if (!isNotifyCallbackRegistered)
            {
                // The characteristics are fetched before registering so the base class holds them
                // when the callbacks are attached.
                await GetCharacteristicAsync(GattUuids.ResultCommandControlPoint);
                await GetCharacteristicAsync(GattUuids.ResultDataCharacteristic);

                await RegisterNotifyCallbackAsync(GattUuids.ResultCommandControlPoint, ResultCommandControlPointNotified, null);
                await RegisterNotifyCallbackAsync(GattUuids.ResultDataCharacteristic, ResultDataCharacteristicNotified, null);

                isNotifyCallbackRegistered = true;
            }
        }

        /// <summary>
        /// Unregistration errors are swallowed. The finally block always clears the characteristic
        /// list and the flag, so the next registration starts over.
        /// </summary>
        public async Task UnregisterNotifyCallbackAsync()
        {
            try
            {
                if (isNotifyCallbackRegistered)
                {
                    await UnregisterNotifyCallbackAsync(GattUuids.ResultCommandControlPoint);
                    await UnregisterNotifyCallbackAsync(GattUuids.ResultDataCharacteristic);
                }
            }
            catch (Exception) { /*nop*/
            }
            finally
            {
                CleanupCharacteristicList();
                isNotifyCallbackRegistered = false;
            }
        }

        /// <summary>
        /// Requests summaries only for IDs not fetched before, in batches sized to fit the MTU,
        /// writing each batch only after the previous reply completed. ResultSummaryAvailable is
        /// published right away when there is nothing new to ask for.
        /// </summary>
        public async Task RequestOffJobResultSummaryByIdListAsync()
        {
            if (latestListOfAllResultIds.Count == 0)
            {
                msgHub.Publish(new ResultSummaryAvailable());
                return;
            }

            // Also drops summaries of IDs the device no longer lists, so ResultSummary may shrink
            // before any command is sent.
            newIdsToGetSummary = GetNewAndUpdateResultIdsFetchedPreviously(latestListOfAllResultIds);

            if (newIdsToGetSummary.Count == 0)
            {
                msgHub.Publish(new ResultSummaryAvailable());
                return;
            }

            try
            {
                int iteration = 0;
                // One byte of each packet is taken by the 0x02 opcode.
                int mtu = effectiveMtu - 1;

                var resultIdsCount = newIdsToGetSummary.Count;

                var encodedResultIdsLength = newIdsToGetSummary.ToArray().EncodeToByteArray().Length;
                // Packets needed for all IDs, by ceiling division. With 30 IDs encoding to 400
                // bytes and mtu 181, that is 2 plus 1 for the remainder, so 3 packets, and 30 / 3
                // gives 10 IDs per batch.
                var packetsToSendResults = encodedResultIdsLength / mtu + (encodedResultIdsLength % mtu > 0 ? 1 : 0);
                var sendNumberOfIdsToGetSummary = resultIdsCount / packetsToSendResults;

                if (sendNumberOfIdsToGetSummary > MAX_IDS_TO_GET_SUMMARY)
                {
                    sendNumberOfIdsToGetSummary = MAX_IDS_TO_GET_SUMMARY;
                }

                // Integer division gives 0 when there are fewer IDs than packets; the batch size
                // is kept at least 1 so the loop advances.
                if (sendNumberOfIdsToGetSummary < 1)
                {
                    sendNumberOfIdsToGetSummary = 1;
                }

                for (int prepareNumberOfIds = 0; prepareNumberOfIds < resultIdsCount; prepareNumberOfIds += sendNumberOfIdsToGetSummary)
                {
                    // Each batch after the first waits until the previous reply has been fully
                    // buffered or has failed.
                    if (iteration > 0)
                    {
                        await tcsToGetSummary.Task;
                    }

                    // Created before the write so the notification for this batch completes this
                    // instance and not the previous one.
                    tcsToGetSummary = new TaskCompletionSource<bool>();

                    var encodedIds = newIdsToGetSummary.Skip(prepareNumberOfIds)
                        .Take(sendNumberOfIdsToGetSummary)
                        .ToArray()
                        .EncodeToByteArray();

                    var getSummaryCommand = new byte[] { 0x02 }.Concat(encodedIds).ToArray();

                    // With 25 IDs in batches of 10, this is false at offsets 0 and 10 and true at
                    // offset 20.
                    isLastCommandSentToGetSummary = resultIdsCount <= prepareNumberOfIds + sendNumberOfIdsToGetSummary;
                    await Adapter.SetValueAsync(Session, GattUuids.ResultService, GattUuids.ResultCommandControlPoint, getSummaryCommand);
                    iteration++;
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                // Completes the last source whatever happens, so nothing is left waiting on it.
                tcsToGetSummary?.TrySetResult(true);
            }
        }

        /// <summary>
        /// Compares the device's current ID list with the IDs fetched before and returns the IDs
        /// whose summaries are still needed, updating the fetched set and ResultSummary as it goes.
        /// Errors are handled and leave an empty result.
        /// </summary>
        private List<string> GetNewAndUpdateResultIdsFetchedPreviously(List<string> resultIds)
        {
            var resultIdsToReturn = new List<string>();

            try
            {
                if (resultIds != null)
                {
                    if (resultIdsFetchedPreviously.Count > 0 && resultIds.Count > 0)
                    {
                        // With previous A, B, C and device list B, C, D, the new IDs are D and the
                        // deleted IDs are A, so the fetched set becomes B, C, D and A's summary is
                        // removed.
                        resultIdsToReturn = resultIds.Where(id => resultIdsFetchedPreviously.All(a => a != id)).ToList();

                        var deletedIds = resultIdsFetchedPreviously.Where(id => resultIds.All(a => a != id)).ToList();

                        resultIdsFetchedPreviously.RemoveAll(a => deletedIds.Contains(a));
                        ResultSummary.RemoveAll(a => deletedIds.Contains(a.Id));

                        resultIdsFetchedPreviously.AddRange(resultIdsToReturn);
                    }
                    else if (resultIds.Count > 0)
                    {
                        // Nothing fetched yet: returns IDs without a summary record, but adds
                        // every ID to the fetched set.
                        resultIdsToReturn = resultIds.Where(id => ResultSummary.All(a => a.Id != id)).ToList();
                        resultIdsFetchedPreviously.AddRange(resultIds);
                    }
                    else
                    {
                        // The device lists no IDs, so all fetched IDs and summaries are dropped.
                        resultIdsFetchedPreviously.Clear();
                        ResultSummary.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return resultIdsToReturn;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Routes each data packet by its first byte, the opcode of the command it answers; packets
        /// with any other first byte are ignored.
        /// </summary>
        private void ResultDataCharacteristicNotified(object characteristic, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }

            try
            {
                switch (data[0])
                {
                    case 0x05:
                        BufferResultIdsByIndexRange(data);
                        break;
                    case 0x02:
                        BufferAndDecodeResultSummaryByIdList(data);
                        break;
                    case 0x01:
                        BufferAndDecodeResultForGivenId(data);
                        break;
                }
            }

            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Handles the control point reply that precedes each data transfer. Only a 0x20 response
        /// with status 0x01 sets up a buffer. Byte 1 echoes the opcode and bytes 3 to 6 hold the
        /// total length.
        /// </summary>
        private async void ResultCommandControlPointNotified(object characteristic, byte[] data)
        {
            // Being async void, HandleFailCases runs only up to its first await before this
            // handler goes on to the success check below.
            HandleFailCases(data);

            if (data[0] == 0x20 && data[2] == 0x01)
            {
                switch (data[1])
                {
                    case 0x05:
                        try
                        {
                            // Reads the announced length as Int32 in platform byte order; a reply
                            // shorter than 7 bytes throws and ends up in the catch.
                            numberOfBytesExpectedForIndexRange = BitConverter.ToInt32(data, 3);
                            resultIdsBufferForIndexRange = new byte[numberOfBytesExpectedForIndexRange];

                            numberOfBytesReceivedForIndexRange = 0;
                            numberOfPacketsReceivedForIndexRange = 0;
                        }
                        catch (Exception e)
                        {
                            // A failure here stops the stage, and zeroing the expected lengths
                            // makes the buffer handlers ignore any later packets.
                            await UnregisterNotifyCallbackAsync();
                            OnSummaryDownloadFailed();
                            HandleException(e);
                        }
                        break;
                    case 0x02:
                        try
                        {
                            numberOfBytesExpectedForSummary = BitConverter.ToInt32(data, 3);
                            resultSummaryBuffer = new byte[numberOfBytesExpectedForSummary];

                            numberOfBytesReceivedForSummary = 0;
                            numberOfPacketsReceivedForSummary = 0;
                        }
                        catch (Exception e)
                        {
                            await UnregisterNotifyCallbackAsync();
                            OnSummaryDownloadFailed();
                            HandleException(e);
                        }
                        break;
                    case 0x01:
                        try
                        {
                            numberOfBytesExpectedForResultById = BitConverter.ToInt32(data, 3);
                            resultBuffer = new byte[numberOfBytesExpectedForResultById];

                            numberOfBytesReceivedForResultById = 0;
                            numberOfPacketsReceivedForResultById = 0;
                        }
                        catch (Exception e)
                        {
                            await UnregisterNotifyCallbackAsync();
                            // A single-result failure goes through the retry logic instead of
                            // ending a summary stage.
                            RestartResultDownloadIfFailedOnce();
                            HandleException(e);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reacts to a control point reply that is missing, failed or unexpected by unregistering
        /// and then either freeing waiters, restarting the list download, ending a summary stage or
        /// retrying a result download.
        /// </summary>
        private async void HandleFailCases(byte[] data)
        {
            // A reply to anything other than an index-range command is dropped as an abort while
            // no IDs have been collected.
            if (data == null || (data[1] != 0x05 && (latestListOfAllResultIds == null || latestListOfAllResultIds.Count == 0)))
            {
                await UnregisterNotifyCallbackAsync();

                tcsToGetSummary?.TrySetResult(true);
                tcsToSendIndexRange?.TrySetResult(true);

                return;
            }
            // Status 0x03 on an index range shrinks the chunk, e.g. 1000 to 999, and publishes
            // StartSummaryDownload so the list download can begin again.
            if ((data[2] == 0x03) && data[1] == 0x05)
            {
                await UnregisterNotifyCallbackAsync();
                --numberOfResultsToObtainAtOnce;
                msgHub.Publish(new StartSummaryDownload());
                return;
            }

            // Any status other than success ends an index-range or summary stage.
            if (data[2] != 0x01)
            {
                if ((data[1] == 0x02)
                    || (data[1] == 0x05))
                {
                    await UnregisterNotifyCallbackAsync();
                    OnSummaryDownloadFailed();
                }
            }

            if (data[2] != 0x01)
            {
                if (data[1] == 0x01)
                {
                    await UnregisterNotifyCallbackAsync();
                    RestartResultDownloadIfFailedOnce();
                }
            }
        }

        /// <summary>
        /// Publishes StartResultDownload on the first failure for an ID. On the second failure in a
        /// row, or when the ID has failed before, it gives up: it publishes a MeasureCore without
        /// measurement data and a ResultDownloadFailed event.
        /// </summary>
        private void RestartResultDownloadIfFailedOnce()
        {
            failCountForGetResultByIdOpCode++;

            if (failCountForGetResultByIdOpCode >= 2
                || (FailedResultIdList.Contains(currentResultIdDownloading)))
            {
                // Reset so the next ID gets its own retry.
                failCountForGetResultByIdOpCode = 0;
                var testRecord = ResultSummary.Find(x => x.Id == currentResultIdDownloading);
                var measurementCore = new MeasureCore(null, testRecord);

                if (!FailedResultIdList.Contains(currentResultIdDownloading))
                {
                    FailedResultIdList.Add(testRecord.Id);
                }

                msgHub.Publish(new MeasureCoreAvailable { MeasurementCore = measurementCore });
                msgHub.Publish(new ResultDownloadFailed { ResultName = testRecord.Name, ResultId = testRecord.Id });
            }
            else
            {
                msgHub.Publish(new StartResultDownload());
            }
            // Zero makes later data packets for this result get ignored as a null
            // MeasureCoreAvailable.
            numberOfBytesExpectedForResultById = 0;
        }
        
        /// <summary>
        /// Zero expected lengths make both buffer handlers stop buffering and release their waiters
        /// on the next packet.
        /// </summary>
        private void OnSummaryDownloadFailed()
        {
            numberOfBytesExpectedForSummary = 0;
            numberOfBytesExpectedForIndexRange = 0;
        }

        /// <summary>
        /// Reads the information characteristic: bytes 0 and 1 are the result count as UInt16 in
        /// platform byte order, byte 3 the compression type and byte 4 a dictionary flag.
        /// </summary>
        private async Task GetResultCountAndOptimizationType()
        {
            try
            {
                var information = await Adapter.GetValueAsync(Session, GattUuids.ResultService, GattUuids.ResultInformationCharacteristic);
                NumberOfResults = BitConverter.ToUInt16(information, 0);
                compressionType = information[3];
                usesDictionary = Convert.ToBoolean(information[4]);
            }
            catch (Exception e)
            {
                NumberOfResults = 0;
                HandleException(e);
            }
        }

        /// <summary>
        /// Writes one 0x05 command per chunk: the opcode, then the start and inclusive end index as
        /// Int32, 9 bytes in all. With 1000 per chunk the ranges are 0 to 999, then 1000 to 1999.
        /// </summary>
        private async Task SendIndexRange(int numberOfIterationsToSendIndexRange)
        {
            var startIndex = 0;
            for (var iteration = 0; iteration < numberOfIterationsToSendIndexRange; iteration++)
            {
                if (iteration > 0)
                {
                    // Waits until the previous range reply has been buffered or has failed; it is
                    // completed by the data and failure handlers.
                    await tcsToSendIndexRange.Task;
                }

                tcsToSendIndexRange = new TaskCompletionSource<bool>();
                var command = new byte[] { 0x05 }
                        .Concat(BitConverter.GetBytes(startIndex))
                        .Concat(BitConverter.GetBytes(startIndex + numberOfResultsToObtainAtOnce - 1))
                        .ToArray();

                // True for the final chunk, so its reply can correct NumberOfResults to the number
                // of IDs actually received.
                isLastCommandSentToGetIdList = numberOfIterationsToSendIndexRange <= iteration + 1;
                await Adapter.SetValueAsync(Session, GattUuids.ResultService, GattUuids.ResultCommandControlPoint, command);
                startIndex += numberOfResultsToObtainAtOnce;
            }
        }

        /// <summary>
        /// Appends one index-range packet to the ID buffer. Once the announced length is reached,
        /// it decodes the buffer, adds the IDs to the running list and frees the range loop.
        /// </summary>
        private async void BufferResultIdsByIndexRange(byte[] data)
        {
            // No reply has been set up, or the stage has failed, so the packet is dropped and the
            // waiting loop is freed.
            if (resultIdsBufferForIndexRange == null
                || numberOfBytesExpectedForIndexRange == 0)
            {
                tcsToSendIndexRange?.TrySetResult(true);
                return;
            }

            try
            {
                // The offset subtracts 3 header bytes per earlier packet: after two 20-byte
                // packets, 40 received minus 6 gives 34.
                Buffer.BlockCopy(data,
                    DATA_INDEX,
                    resultIdsBufferForIndexRange,
                    numberOfBytesReceivedForIndexRange - numberOfPacketsReceivedForIndexRange * HEADER_LENGTH,
                    data.Length - HEADER_LENGTH);

                numberOfBytesReceivedForIndexRange += data.Length;
                numberOfPacketsReceivedForIndexRange++;


                // Completion compares raw bytes with headers included against the announced
                // length.
                if (numberOfBytesExpectedForIndexRange == numberOfBytesReceivedForIndexRange)
                {
                    var response = resultIdsBufferForIndexRange.FromByteArrayToObject<ResultIdListResponseModel>();
                    latestListOfAllResultIds.AddRange(response.Results);

                    // After the last range, the count of IDs actually received becomes the
                    // expected count.
                    if (isLastCommandSentToGetIdList && latestListOfAllResultIds.Count != NumberOfResults)
                    {
                        NumberOfResults = (ushort)latestListOfAllResultIds.Count;
                    }

                    tcsToSendIndexRange?.TrySetResult(true);

                    // IDs are published only once the whole list is in, not after each chunk.
                    if (latestListOfAllResultIds.Count == NumberOfResults)
                    {
                        msgHub.Publish(new ResultIdsAvailable { ResultIds = latestListOfAllResultIds });
                    }

                    // An empty list, or more IDs than expected, ends the stage as failed.
                    if (latestListOfAllResultIds.Count == 0 || latestListOfAllResultIds.Count > NumberOfResults)
                    {
                        tcsToSendIndexRange?.TrySetResult(true);
                        await UnregisterNotifyCallbackAsync();

                        OnSummaryDownloadFailed();
                    }
                }
            }
            catch (Exception e)
            {
                tcsToSendIndexRange?.TrySetResult(true);

                await UnregisterNotifyCallbackAsync();
                OnSummaryDownloadFailed();
                HandleException(e);
            }
        }

        /// <summary>
        /// Same buffering scheme as the ID list, for summary replies. Each decoded batch is
        /// appended to ResultSummary, and ResultSummaryAvailable is published once the count
        /// matches.
        /// </summary>
        private async void BufferAndDecodeResultSummaryByIdList(byte[] data)
        {
            if (resultSummaryBuffer == null || numberOfBytesExpectedForSummary == 0)
            {
                tcsToGetSummary?.TrySetResult(true);

                return;
            }
            try
            {
                Buffer.BlockCopy(data,
                    DATA_INDEX,
                    resultSummaryBuffer,
                    numberOfBytesReceivedForSummary - numberOfPacketsReceivedForSummary * HEADER_LENGTH,
                    data.Length - HEADER_LENGTH);

                numberOfBytesReceivedForSummary += data.Length;
                numberOfPacketsReceivedForSummary++;

                if (numberOfBytesExpectedForSummary == numberOfBytesReceivedForSummary)
                {
                    var response = resultSummaryBuffer.FromByteArrayToObject<SummaryResponseModel>();
                    ResultSummary.AddRange(response.Results.ToList());

                    // After the last batch, the number of summaries actually held becomes the
                    // expected count.
                    if (isLastCommandSentToGetSummary && ResultSummary.Count != NumberOfResults)
                    {
                        NumberOfResults = (ushort)ResultSummary.Count;
                    }

                    tcsToGetSummary?.TrySetResult(true);

                    if (ResultSummary.Count == NumberOfResults)
                    {
                        msgHub.Publish(new ResultSummaryAvailable());
                    }

                    if (ResultSummary.Count == 0 || ResultSummary.Count > NumberOfResults)
                    {
                        await UnregisterNotifyCallbackAsync();
                        OnSummaryDownloadFailed();
                        tcsToGetSummary?.TrySetResult(true);
                    }
                }
            }

            catch (Exception e)
            {
                await UnregisterNotifyCallbackAsync();
                OnSummaryDownloadFailed();
                HandleException(e);

                tcsToGetSummary?.TrySetResult(true);
            }
        }

        /// <summary>
        /// Buffers one full result and publishes it as a MeasureCore once the announced length has
        /// arrived.
        /// </summary>
        private async void BufferAndDecodeResultForGivenId(byte[] data)
        {
            if (resultBuffer == null
                 || numberOfBytesExpectedForResultById == 0)
            {
                // No active transfer: a null MeasureCore is published so a listener waiting for
                // this result still gets an event.
                msgHub.Publish(new MeasureCoreAvailable { MeasurementCore = null });

                return;
            }
            try
            {
                Buffer.BlockCopy(data,
                       DATA_INDEX,
                        resultBuffer,
                        numberOfBytesReceivedForResultById - numberOfPacketsReceivedForResultById * HEADER_LENGTH,
                        data.Length - HEADER_LENGTH);

                numberOfBytesReceivedForResultById += data.Length;
                numberOfPacketsReceivedForResultById++;

                if (numberOfBytesExpectedForResultById == numberOfBytesReceivedForResultById)
                {
                    // A measurement is decoded only from an uncompressed buffer without a
                    // dictionary; otherwise it stays null.
                    OpmMeasurement opmData = (compressionType == (int)ResultCompressionType.None && !usesDictionary)
                        ? resultBuffer.FromByteArrayToObject<OpmMeasurement>()
                        : null;

                    failCountForGetResultByIdOpCode = 0;
                    // The summary record is matched by the decoded ID, so with no decoded
                    // measurement the lookup uses a null ID.
                    var testRecord = ResultSummary.Find(x => x.Id == opmData?.Id);
                    var measurementCore = new MeasureCore(opmData, testRecord);
                    msgHub.Publish(new MeasureCoreAvailable{MeasurementCore = measurementCore});
                }
            }
            catch (Exception e)
            {
                await UnregisterNotifyCallbackAsync();
                RestartResultDownloadIfFailedOnce();
                HandleException(e);
            }
        }

        #endregion
        
        #region CleanUp

        /// <summary>
        /// Returns all download state to its initial values. The list instances are kept and only
        /// emptied, and the chunk size is left as it is.
        /// </summary>
        public void ResetAllCounters()
        {
            tcsToSendIndexRange = null;
            tcsToGetSummary = null;

            // The flag is cleared without unregistering, so the next registration attaches
            // callbacks again.
            isNotifyCallbackRegistered = false;

            numberOfBytesExpectedForIndexRange = 0;
            numberOfBytesExpectedForSummary = 0;
            numberOfBytesExpectedForResultById = 0;

            numberOfBytesReceivedForIndexRange = 0;
            numberOfBytesReceivedForSummary = 0;
            numberOfBytesReceivedForResultById = 0;

            numberOfPacketsReceivedForIndexRange = 0;
            numberOfPacketsReceivedForSummary = 0;
            numberOfPacketsReceivedForResultById = 0;

            isLastCommandSentToGetSummary = false;
            isLastCommandSentToGetIdList = false;

            NumberOfResults = 0;
            usesDictionary = false;
            compressionType = 0;

            resultIdsBufferForIndexRange = null;
            resultSummaryBuffer = null;
            resultBuffer = null;

            if (ResultSummary != null)
            {
                ResultSummary.Clear();
            }

            if (FailedResultIdList != null)
            {
                FailedResultIdList.Clear();
            }

            if (resultIdsFetchedPreviously != null)
            {
                resultIdsFetchedPreviously.Clear();
            }

            if (latestListOfAllResultIds != null)
            {
                latestListOfAllResultIds.Clear();
            }

            if (newIdsToGetSummary != null)
            {
                newIdsToGetSummary.Clear();
            }
        }

        /// <summary>
        /// The base is disposed first, then this service's state is reset.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            ResetAllCounters();
        }
        #endregion
    }
}
