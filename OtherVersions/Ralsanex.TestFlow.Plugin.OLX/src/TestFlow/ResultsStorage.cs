/*
 * Moves OLX results between the test flow and JSON files. GetResultFromFile builds a MeasureCore
 * from a test's last result file, and SaveResults writes a MeasureCore to the workspace and
 * records the verdict, time and file on the test inside a transaction. The verdict stored depends
 * on the advisor flag as well as the record's own verdict.
 */
using System;
using System.IO;
using System.Linq;
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlowMobile.SDK;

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
            // Name and verdict come from the test properties; timestamp, mode and advisor fields
            // are filled only if a JSON file is read.
            TestRecordModel testRecordModel =
                new TestRecordModel(testProperties.DisplayName, testProperties.Results.Verdict);

            // Get json results
            if (testProperties.Results.Files != null && testProperties.Results.Files.Count > 0)
            {
                // Only the most recently added file is read, on the assumption that it holds the
                // latest JSON result.
                var filepath = testProperties.Results.Files.Last().FilePath;
                olmMeasurement = olxJsonConverter.OpenToOlmMeasurement(filepath);
                // When no file exists or the converter returns null, the measurement stays null
                // and the record keeps only name and verdict.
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

        public void SaveResults(
            ITestRecord unsyncedTestRecord,
            ITestFlowTestHandle testHandle,
            ITestInfo testInfo,
            MeasureCore measureCore,
            string deviceName,
            string uniqueId)
        {
            // The transaction is opened before any change and committed last, so the file,
            // verdict, status, time and file entry are all recorded under a single commit.
            ITestTransaction testTransaction = testHandle.BeginTestTransaction(testInfo);

            // The file is named after the record's result id, for example "abc.json" for ResultId
            // "abc", inside the workspace.
            string jsonFilepath = Path.Combine(testInfo.WorkspacePath, unsyncedTestRecord.ResultId + ".json");
            // Save to file
            olxJsonConverter.SaveJsonToFile(jsonFilepath, measureCore, deviceName, uniqueId);

            testInfo.TestProperties.Results.Verdict = ConvertTestRecordVerdict(measureCore.TestRecord);
            testInfo.TestProperties.Results.CompletionStatus = CompletionStatus.Completed;
            // The timestamp is converted to UTC because the property holds acquisition time in
            // UTC.
            testInfo.TestProperties.Results.AcquisitionUtcTime = measureCore.TestRecord.Timestamp.ToUniversalTime();

            // For json results
            var testFile = new TestFile
            {
                FilePath = jsonFilepath
            };
            testInfo.TestProperties.Results.Files.Add(testFile);
            testTransaction.Commit();
        }

        private Verdict ConvertTestRecordVerdict(ITestRecord testRecord)
        {
            // Advisor results are always stored as Inconclusive, whatever the record's own
            // verdict.
            if (testRecord.UseAdvisor)
            {
                return Verdict.Inconclusive;
            }

            if (testRecord.Verdict == TestVerdict.Passed)
            {
                return Verdict.Pass;
            }
            else if (testRecord.Verdict == TestVerdict.Failed)
            {
                return Verdict.Fail;
            }
            else
            {
                return Verdict.Inconclusive;
            }
        }
    }
}
