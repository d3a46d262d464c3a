/*
 * Holds the current measurement result and the device session, and lists test records. It
 * downloads records in sequence or singly and retrieves measurement summaries. The commands in
 * this namespace do not open their modals while Session is null.
 */
using System.Collections.Generic;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Model;

namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    public interface IOffJobResultService
    {
        MeasureCore CurrentResult { get; set; }
        List<ITestRecord> TestRecordList { get; }
        IOpmSession Session { get; }

        void StartDownloadSequence(List<ITestRecord> testsList = null);

        void DownloadSelectedTestRecordAsync(ITestRecord selectedTestRecord);

        void StopDownloadSequence();

        void GetMeasurementSummary();

        string GetActualDevicePath();

        /// <summary>
        /// Update the ResultSummaryList and returns it
        /// </summary>
        /// <returns>new ResultSummaryList</returns>
        List<TestRecordModel> UpdateResultSummaryList();
    }
}
