/*
 * Turns manually entered results into a saved OPM measurement for the test that is currently
 * selected in the test flow. SetCurrentTest has to run first. CreateAndSaveOpmMeasurement returns
 * without doing anything while no test info is set, and ReadFromFile throws in that case. Saving
 * takes results from ManualResultViewModel and job identifiers from the test info, builds an
 * OpmMeasurement and a TestRecord, passes both to ResultsStorage, walks the test enumerator back
 * to the matching test, and finally publishes the result through
 * offJobResultService.CurrentResult.
 */
using System;
using Easy.MessageHub;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.TestFlow;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Ralsanex.TestFlow.Plugin.Opm.Services
{
    internal class TestFlowResultService : ITestFlowResultService, IDisposable
    {
        private readonly ResultsStorage resultsStorage;
        private readonly IOffJobResultService offJobResultService;

        /// <summary>
        /// Keys looked up in JobProperties.Identifiers. Matching is exact, so the job must use
        /// these exact spellings.
        /// </summary>
        private const string LOCATION_A = @"Location A";
        private const string LOCATION_B = @"Location B";
        private const string OPERATOR_A = @"Operator A";
        private const string OPERATOR_B = @"Operator B";
        private const string COMPANY = @"Company";
        private const string CUSTOMER = @"Customer";
        private const string OPM_SCHEMA = @"OPM-R-2.0";
        private const string MANUAL_ENTRY = "Manual entry";
        private const string MANUAL = "Manual";
        private const string FILE_EXTENSION_JSON = ".json";
        private const string NA_VALUE = "N/A";
        /// <summary>
        /// Converts nanometres to metres: 1310 / 1e9 = 1.31e-6. ConverterCommon.WavelengthFormatter
        /// multiplies by the same factor to get back "1310".
        /// </summary>
        private const double NANOMETER_CONVERSION_VALUE = 1000000000.0;

        /// <summary>
        /// CurrentTest is created once here and has no setter. Later tests only update it through
        /// SetNewTest.
        /// </summary>
        public TestFlowResultService(IMessageHub messageHub, ResultsStorage resultsStorage, IOffJobResultService offJobResultService)
        {
            this.offJobResultService = offJobResultService;
            this.resultsStorage = resultsStorage;
            CurrentTest = new CurrentTest(messageHub);
        }

        public CurrentTest CurrentTest { get; }

        public void SetCurrentTest(ITestFlowTestHandle testFlowTestHandle, ITestInfo testInfo)
        {
            CurrentTest.SetNewTest(testFlowTestHandle, testInfo);
        }

        /// <summary>
        /// The view model must hold at least one result row, or First throws
        /// InvalidOperationException. The test's identifiers must include index 0 and the Operator
        /// A, Operator B, Company and Customer keys, or First and the indexer throw.
        /// </summary>
        private OpmMeasurement GenerateOpmMeasurement(ITestInfo testInfo, string measurementId)
        {
            var resultModel = Factory.IocInstance.Get<ManualResultViewModel>();
            // The "u" format gives "yyyy-MM-dd HH:mm:ssZ", and replacing the space gives an
            // ISO-like stamp such as 2024-05-01T10:20:30Z. The time is taken in UTC, so the Z
            // label is accurate.
            var date = DateTime.UtcNow.ToString("u").Replace(" ", "T");

            var measurementCollection = new List<Measurement>();
            // The verdict starts from the first row and is lowered to Fail when any row fails. If
            // it is still Unknown after the loop, any Pass row raises it to Pass. Rows (Unknown,
            // Pass) give Pass, and (Pass, Fail) give Fail.
            var verdict = resultModel.ManualResultModelCollection.First().Verdict;
            foreach (var result in resultModel.ManualResultModelCollection)
            {
                var measurement = new Measurement
                {
                    Type = resultModel.ResultType,
                    Name = testInfo.JobProperties.Identifiers[0].Value,
                };

                Reference reference = null;
                // Only Loss measurements carry a reference. ReferenceValue is parsed with the
                // invariant culture, so it must use a dot as the decimal separator, as in "-3.5".
                if (measurement.Type == MeasurementType.Loss)
                {
                    reference = new Reference
                    {
                        Timestamp = date,
                        Value = double.Parse(result.ReferenceValue, CultureInfo.InvariantCulture),
                        Unit = Resources.Resources.dBmUnit,
                        Method = null,
                        From = MANUAL,
                        Formatted = new FormattedIntensity
                        {
                            Log = $"{result.ReferenceValue} {Resources.Resources.dBmUnit}",
                        },
                    };
                }

                var reading = new Reading
                {
                    Status = result.Verdict,
                    Timestamp = DateTime.TryParse(date, out var measureDate) ? measureDate : DateTime.Now,
                    Unit = resultModel.ResultType == MeasurementType.Loss ? Resources.Resources.dBUnit : Resources.Resources.dBmUnit,
                };
                reading.Formatted = new FormattedIntensity
                {
                    Log = $"{result.Value} {reading.Unit}",
                    Linear = null,
                };
                reading.Validity = null;
                if (result.Verdict == TestVerdict.Fail)
                {
                    verdict = TestVerdict.Fail;
                }

                var wavelength = new Wavelength
                {
                    Value = double.Parse(result.Wavelength) / NANOMETER_CONVERSION_VALUE,
                    Formatted = new FormattedWavelength
                    {
                        Length = $"{result.Wavelength} {Resources.Resources.ManualResultWavelengthUnit}",
                    },
                    Name = null,
                };

                // Members with no manual counterpart are set to null explicitly.
                measurement.Thresholds = null;
                measurement.Wavelength = wavelength;
                measurement.ResultState = null;
                measurement.Direction = null;
                measurement.Modulation = null;
                measurement.Readings = new List<Reading> { reading };
                measurement.Reference = reference;
                measurementCollection.Add(measurement);
            }

            if (verdict == TestVerdict.Unknown)
            {
                verdict = resultModel.ManualResultModelCollection.Any(result => result.Verdict == TestVerdict.Pass) ? TestVerdict.Pass : TestVerdict.Unknown;
            }

            // Manual entries have no instrument, so fixed text stands in for model and serial, and
            // the calibration date is DateTime.MinValue marked as UTC.
            var unit = new Unit
            {
                ModelName = MANUAL_ENTRY,
                SerialNumber = NA_VALUE,
                LastCalibrationDate = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc),
            };

            var test = new TestMetadata
            {
                Name = testInfo.TestProperties.DisplayName,
                Operator = testInfo.JobProperties.Identifiers.First(id => id.Key == OPERATOR_A).Value,
                OperatorB = testInfo.JobProperties.Identifiers.First(id => id.Key == OPERATOR_B).Value,
                JobInformation = new JobInformation
                {
                    Company = testInfo.JobProperties.Identifiers.First(t => t.Key == COMPANY).Value,
                    Id = testInfo.JobProperties.Identifiers[0].Value,
                    Customer = testInfo.JobProperties.Identifiers.First(t => t.Key == CUSTOMER).Value,
                },
                CustomFields = new CustomIDCollection(),
            };

            // Only the Location A and Location B identifiers become custom fields. Each one keeps
            // its key as Name, takes Level 0, and keeps its order in the identifier list.
            foreach (var customId in testInfo.JobProperties.Identifiers
                         .Where(property => property.Key == LOCATION_A || property.Key == LOCATION_B)
                         .Select(property =>
                         {
                             var customField = new CustomID();
                             customField.Value = property.Value;
                             customField.Name = property.Key;
                             customField.Level = 0;
                             return customField;
                         }))
            {
                test.CustomFields.Add(customId);
            }

            // AutoWavelength is true only when more than one row was entered. DateTime is local
            // time, while the reference timestamp comes from UtcNow.
            return new OpmMeasurement
            {
                Measurements = measurementCollection.ToArray(),
                Unit = unit,
                Status = verdict,
                AutoWavelength = measurementCollection.Count > 1,
                DateTime = DateTime.Now,
                Id = measurementId,
                MpoDetails = null,
                Schema = OPM_SCHEMA,
                TestMetadata = test,
            };
        }

        public void CreateAndSaveOpmMeasurement()
        {
            if (CurrentTest.TestInfo == null)
            {
                return;
            }

            // resultId names the JSON file and the record's ResultId. The measurement Id and the
            // last argument of SaveResults each get a separate new GUID.
            var resultId = Guid.NewGuid().ToString();
            var measurement = GenerateOpmMeasurement(CurrentTest.TestInfo, Guid.NewGuid().ToString());
            ITestRecord testRecord = new TestRecord
            {
                Id = CurrentTest.TestInfo.TestProperties.UniqueId.ToString(),
                DateTime = measurement.DateTime,
                Timestamp = measurement.DateTime,
                Mode = measurement.Measurements.First().Type,
                Name = CurrentTest.TestInfo.TestProperties.DisplayName,
                ResultId = resultId,
                TestId = CurrentTest.TestInfo.TestProperties.UniqueId.ToString(),
                File = Path.Combine(CurrentTest.TestInfo.WorkspacePath, resultId + FILE_EXTENSION_JSON),
                FileExtention = FILE_EXTENSION_JSON,
                Status = measurement.Status.ToString(),
            };

            var measureCore = new MeasureCore(measurement, testRecord)
            {
                ReportName = CurrentTest.TestInfo.TestProperties.DisplayName,
            };

            // Finds the ITestInfo in the flow whose id matches the record, so results are stored
            // against that test rather than just whatever the enumerator last pointed at.
            ITestInfo info = GetTestInfoToSave(CurrentTest.TestFlowTestHandle, measureCore.TestRecord);

            resultsStorage.SaveResults(measureCore.TestRecord, CurrentTest.TestFlowTestHandle, info, measureCore, MANUAL_ENTRY, Guid.NewGuid().ToString());
            // Runs after saving and disposes the enumerator it receives.
            ReturnToCurrentTest(CurrentTest.TestFlowTestHandle.GetTestsEnumerator(), measureCore.TestRecord);

            // Published only after SaveResults returns, so if saving throws, the previous
            // CurrentResult stays in place.
            offJobResultService.CurrentResult = measureCore;
        }

        public void ReadFromFile()
        {
            // Unlike CreateAndSaveOpmMeasurement, this does not check for null, so it needs
            // SetCurrentTest to have run first.
            offJobResultService.CurrentResult = resultsStorage.GetResultFromFile(CurrentTest.TestInfo.TestProperties);
        }

        public void Dispose()
        {
            // Empty
        }

        /// <summary>
        /// The enumerator is reset, and whatever Current returns right after the reset is kept as
        /// the fallback. The do-while tests Current before each MoveNext, so the position right
        /// after the reset is checked as well. If no test matches, the fallback is returned. The
        /// enumerator is not disposed here.
        /// </summary>
        private ITestInfo GetTestInfoToSave(ITestFlowTestHandle testHandle, ITestRecord testRecord)
        {
            var enumerator = testHandle.GetTestsEnumerator();
            enumerator.Reset();
            ITestInfo current = enumerator.Current; //current iterated test - test , on the middle of the flow - switch cases

            do //if we arrived here, we reset the iterator and search until we found the correct test info
            {
                if (enumerator.Current != null
                    && IsTestRecordAndTestInfoHasSameId(enumerator.Current.TestProperties.UniqueId.ToString(), testRecord.TestId))
                {
                    current = enumerator.Current;
                    break;
                }
            } while (enumerator.MoveNext());

            return current;
        }

        private static bool IsTestRecordAndTestInfoHasSameId(string testPropertiesUniqueId, string testRecordTestId)
        {
            // Ordinal comparison: ids must match exactly, character for character and including
            // case.
            return string.CompareOrdinal(testPropertiesUniqueId, testRecordTestId) == 0;
        }

        /// <summary>
        /// Resets the enumerator and advances it until Current matches the record's TestId or the
        /// sequence ends, then disposes it.
        /// </summary>
        private void ReturnToCurrentTest(IEnumerator<ITestInfo> enumeratorTestInfo, ITestRecord testRecord)
        {
            enumeratorTestInfo.Reset();

            do
            {
                if (enumeratorTestInfo.Current != null
                    && IsTestRecordAndTestInfoHasSameId(enumeratorTestInfo.Current.TestProperties.UniqueId.ToString(), testRecord.TestId))
                {
                    break;
                }
            } while (enumeratorTestInfo.MoveNext());

            enumeratorTestInfo.Dispose();
        }
    }
}
