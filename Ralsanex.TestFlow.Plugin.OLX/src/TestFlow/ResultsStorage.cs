/*
 * Reads and writes test results as JSON files through IOlxJsonConverter. GetResultFromFile builds
 * a test record from the test properties. When result files exist, it loads the last file and
 * copies the measurement's time, type and advisor fields into that record. SaveResults writes the
 * MeasureCore to a file named after the record's ResultId in the test workspace. It then updates
 * the verdict, completion status and acquisition time, appends the file, and commits, all inside
 * one test transaction.
 */
using Ralsanex.Kernos;
using Ralsanex.Kernos.Optical;
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlowMobile.SDK;
using System;
using System.IO;
using System.Linq;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public class ResultsStorage
    {
        private readonly IOlxJsonConverter olxJsonConverter;

        public ResultsStorage(IOlxJsonConverter olxJsonConverter)
        {
            this.olxJsonConverter = olxJsonConverter;
        }

        public MeasureCore GetResultFromFile(TestProperties testProperties)
        {
            OlmMeasurement olmMeasurement = null;

            // The record is built before any file is read, so it still carries the name and
            // verdict when there are no files or the file cannot be loaded; the MeasureCore's
            // measurement is null in that case.
            var testRecordModel = new Model.TestRecordModel(testProperties.DisplayName, testProperties.Results.Verdict);

            if(testProperties.Results.Files != null && testProperties.Results.Files.Count > 0)
            {
                // The last file is taken, which is the one SaveResults appends most recently.
                var file = testProperties.Results.Files.Last();

                olmMeasurement = olxJsonConverter.OpenToOlmMeasurement(file.FilePath);

                if (olmMeasurement != null)
                {
                    testRecordModel.Timestamp = olmMeasurement.DateTime;
                    testRecordModel.Mode = olmMeasurement.GetMeasurementType();
                    testRecordModel.UseAdvisor = olmMeasurement.AdvisorMode;
                    testRecordModel.AdvisorRating = olmMeasurement.AdvisorRating;
                }
            }

            return new MeasureCore(olmMeasurement, testRecordModel);
        }

        public void SaveResults(ITestRecord unsyncedTestRecord, ITestFlowTestHandle testHandle, ITestInfo testInfo, MeasureCore measureCore, string deviceName, string uniqueId)
        {
            // Every property change below is made between BeginTestTransaction and Commit; if
            // writing the file throws, Commit is never reached.
            var transaction = testHandle.BeginTestTransaction(testInfo);

            var path = Path.Combine(testInfo.WorkspacePath, unsyncedTestRecord.ResultId + ".json");

            olxJsonConverter.SaveJsonToFile(path, measureCore, deviceName, uniqueId);

            testInfo.TestProperties.Results.Verdict = ConvertTestRecordVerdict(measureCore.TestRecord);
            testInfo.TestProperties.Results.CompletionStatus = TestFlowMobile.SDK.CompletionStatus.Completed;
            // The record's timestamp is converted to UTC before it is stored as the acquisition
            // time.
            testInfo.TestProperties.Results.AcquisitionUtcTime = measureCore.TestRecord.Timestamp.ToUniversalTime();
            
            testInfo.TestProperties.Results.Files.Add(new TestFile { FilePath = path });

            transaction.Commit();
        }

        private Verdict ConvertTestRecordVerdict(ITestRecord testRecord)
        {
            // Advisor mode yields Inconclusive whatever the verdict, so an advisor record marked
            // Pass is stored as Inconclusive; without advisor mode, Pass and Fail map straight
            // across and anything else becomes Inconclusive.
            if (testRecord.UseAdvisor) return Verdict.Inconclusive;

            if (testRecord.Verdict == TestVerdict.Pass) return Verdict.Pass;

            if (testRecord.Verdict == TestVerdict.Fail) return Verdict.Fail;

            if (testRecord.Verdict == TestVerdict.Unknown
                || testRecord.Verdict == TestVerdict.Unknown) return Verdict.Inconclusive;

            return Verdict.Inconclusive;
        }
    }
}
