/*
 * Contract for off-job results: an OLX device session, the current measurement, downloaded test
 * records, starting and stopping a download sequence, reading a record from the device or a file,
 * and summarizing measurements. The commands above need Session, and for reports
 * CurrentResult.OlmMeasurement, to be non-null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Model;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface IOffJobResultService
    {
        IOlxSession Session { get; }

        MeasureCore CurrentResult { get; set; }

        List<ITestRecord> TestRecordList { get; }

        void StartDownloadSequence();

        Task DownloadSelectedTestRecordAsync(ITestRecord selectedTestRecord);

        Task ReadTestRecordFromFile(ITestRecord selectedTestRecord, string testRecordPath);

        void StopDownloadSequence();

        Task<List<TestRecordModel>> GetMeasurementSummaryAsync();

        string GetActualDevicePath();
    }
}
