/*
 * Reads stored OPM results into a MeasureCore and saves new results through a test transaction.
 * Reading takes the last result file of a test, converts it from JSON, and copies its time, mode,
 * status and ids into a test record. Any failure while reading gives null. Saving writes the JSON
 * to the workspace and sets the verdict, completion status and UTC acquisition time. It adds the
 * file to the results and commits. Verdicts are matched by comparing the record's status text with
 * TestVerdict names.
 */
using System;
using System.IO;
using System.Linq;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.Opm.TestFlow
{
    public class ResultsStorage
    {
        private readonly IOpmJsonConverter opmJsonConverter;

        public ResultsStorage(IOpmJsonConverter opmJsonConverter)
        {
            this.opmJsonConverter = opmJsonConverter;
        }

        public MeasureCore GetResultFromFile(TestProperties testProperties)
        {
            // Stays null when the test has no result files or the converter returns nothing. A
            // MeasureCore is still returned, holding only the record.
            OpmMeasurement testOutputFile = null;
            try
            {
                if (testProperties?.Results != null)
                {
                    ITestRecord testRecord = new TestRecordModel(testProperties.DisplayName,
                        testProperties.Results.Verdict);

                    if (testProperties.Results.Files != null && testProperties.Results.Files.Count > 0)
                    {
                        var testOutputFiles = testProperties.Results.Files;
                        // Only the last file in the list is read. Earlier entries are ignored.
                        var validFile = testOutputFiles.Last().FilePath;

                        testOutputFile = opmJsonConverter.OpenToOpmMeasurement(validFile);
                        if (testOutputFile != null)
                        {
                            testRecord.Timestamp = testOutputFile.DateTime;
                            // First() throws when the measurement list is empty. The catch below
                            // then turns that into a null result.
                            testRecord.Mode = testOutputFile.Measurements.First().Type;
                            testRecord.Status = testOutputFile.Status.ToString();
                            testRecord.Id = testOutputFile.Id;
                            // The record's TestId is the test's UniqueId as a string. Id comes
                            // from the measurement file.
                            testRecord.TestId = testProperties.UniqueId.ToString();
                        }
                    }

                    return new MeasureCore(testOutputFile, testRecord) {ReportName = testProperties.DisplayName};
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the JSON into the test workspace and updates the test results inside one
        /// transaction; a failure leaves the transaction uncommitted and is passed to the caller.
        /// </summary>
        public void SaveResults(ITestRecord unsyncedTestRecord, ITestFlowTestHandle testHandle, ITestInfo testInfo,
            MeasureCore measureCore, string deviceName, string uniqueId)
        {
            // Changes below are made inside this transaction. Until Commit runs, they are not
            // committed.
            var transaction = testHandle.BeginTestTransaction(testInfo);
            try
            {
                // The file is named from the record's ResultId, so ResultId "r1" gives "r1.json"
                // in the workspace folder.
                var jsonPath = Path.Combine(testInfo.WorkspacePath, unsyncedTestRecord.ResultId + ".json");
                // The JSON is written before any result property changes, so a write failure
                // leaves the result properties as they were.
                opmJsonConverter.SaveJsonToFile(jsonPath, measureCore, deviceName, uniqueId);


                testInfo.TestProperties.Results.Verdict = ConvertTestRecordVerdict(measureCore.TestRecord);
                testInfo.TestProperties.Results.CompletionStatus = CompletionStatus.Completed;
                // Local time is converted to UTC here. A DateTime whose Kind is already Utc keeps
                // its value.
                testInfo.TestProperties.Results.AcquisitionUtcTime = measureCore.TestRecord.DateTime.ToUniversalTime();

                var testOutputFile = new TestFile {FilePath = jsonPath};

                // The path is appended to the existing Files list, and this is the list
                // GetResultFromFile later reads the last entry from.
                testInfo.TestProperties.Results.Files.Add(testOutputFile);

                transaction.Commit();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Maps a record status onto a Verdict: "Pass" to Pass, "Fail" to Fail, "Undetermined" to
        /// Inconclusive. A null record or any other text, including "None", gives Unknown.
        /// </summary>
        private static Verdict ConvertTestRecordVerdict(ITestRecord testRecord)
        {
            if (testRecord != null)
            {
                if (testRecord.Status == TestVerdict.Pass.ToString())
                    return Verdict.Pass;
                if (testRecord.Status == TestVerdict.Fail.ToString())
                    return Verdict.Fail;
                if (testRecord.Status == TestVerdict.Undetermined.ToString())
                    return Verdict.Inconclusive;

                return testRecord.Status == TestVerdict.None.ToString()
                    ? Verdict.Unknown
                    : Verdict.Unknown;
            }

            return Verdict.Unknown;
        }
    }
}
