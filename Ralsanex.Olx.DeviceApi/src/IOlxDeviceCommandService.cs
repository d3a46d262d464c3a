/*
 * Declares the device command set: test-record summaries, job hash and upload, measure download,
 * sync flags, adding and deleting measures, the measure JSON lookup, certificate upload and
 * content fetches, plus the device connect info. Every method except DeleteAllMeasuresAsync takes
 * a cancellation token, and several also take progress reporters.
 */
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Device;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.Core.Models.TestFlow;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Olx.DeviceApi
{
    public interface IOlxDeviceCommandService : IDisposable
    {
        Task<List<ITestRecord>> GetOffJobTestRecordsSummaryAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Takes a job id and a last known result id, where the off-job summary call takes neither.
        /// </summary>
        Task<List<ITestRecord>> GetJobUnsyncTestRecordsSummaryAsync(Guid jobId, Guid lastKnownResultId, CancellationToken cancellationToken);

        Task<byte[]> GetJobHashCodeAsync(Guid jobId, CancellationToken cancellationToken);

        Task SendJobAsync(Job job, CancellationToken cancellationToken);

        Task SendJobAsync(Job job, IProgress<DeviceCommandProgress> uploadProgress, CancellationToken cancellationToken);

        Task<MeasureCore> GetMeasureAsync(ITestRecord testRecord, CancellationToken cancellationToken);

        Task<MeasureCore> GetUnsyncMeasureAsync(ITestRecord testRecord, IProgress<DeviceCommandProgress> downloadProgress, CancellationToken cancellationToken);

        Task SetUnsyncMeasureSyncedFlagAsync(ITestRecord testRecord, bool synced, CancellationToken cancellationToken);

        Task AddNewMeasureAsync(OlmMeasurement olmMeasurement, CancellationToken cancellationToken);

        Task DeleteAllMeasuresAsync();

        Task GetAndStoreMeasureJsonLookupAsync(CancellationToken cancellationToken);

        DeviceConnectInfo DeviceConnectInfo { get; }

        Task AddCertifcate(Stream stream, IProgress<DeviceCommandProgress> uploadProgress, CancellationToken cancellationToken);

        /// <summary>
        /// Takes a url with a parameter array, an output stream and a download progress reporter.
        /// </summary>
        Task GetContentAsync(string url, string[] parameters, Stream stream, IProgress<DeviceCommandProgress> downloadProgress, CancellationToken cancellationToken);
    }
}
