/*
 * Holds off-job measurement state: the current result, the list of test records and the device
 * session. Records are handled through start and stop download calls, loaded one at a time from
 * the device or from a file, and summarised asynchronously.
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
        MeasureCore CurrentResult { get; set; }

        List<ITestRecord> TestRecordList { get; }

        IOlxSession Session { get; }

        void StartDownloadSequence();

        Task DownloadSelectedTestRecordAsync(ITestRecord selectedTestRecord);

        Task ReadTestRecordFromFile(ITestRecord selectedTestRecord, string testRecordPath);

        void StopDownloadSequence();

        Task<List<TestRecordModel>> GetMeasurementSummaryAsync();

        string GetActualDevicePath();
    }
}
