/*
 * Fetches measurement results from the device: the list of result ids, summaries for those ids and
 * single results by id. It also exposes notify callback registration and a counter reset;
 * disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralsanex.Opm.Core;

namespace Ralsanex.Opm.BleDeviceApi
{
    public interface IOpmMeasurementService : IDisposable
    {
        /// <summary>
        /// The lists and the count are settable, so callers can replace them outright.
        /// </summary>
        List<ITestRecord> ResultSummary { get; set; }

        /// <summary>
        /// As a ushort, the count cannot exceed 65535.
        /// </summary>
        ushort NumberOfResults { get; set; }

        List<string> FailedResultIdList { get; set; }

        Task RegisterNotifyCallbackAsync();

        Task UnregisterNotifyCallbackAsync();

        Task GetResultById(string id, CancellationToken cancellationToken);

        Task RequestOffJobResultSummaryByIdListAsync();

        Task RequestOffJobResultIdList();

        void ResetAllCounters();
    }
}
