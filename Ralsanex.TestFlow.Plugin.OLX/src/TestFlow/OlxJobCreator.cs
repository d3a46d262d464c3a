/*
 * Builds an OLX Job from a sequence of test-flow tests. The job id, the name, the identifiers and
 * an optional configuration input file come from the first test only. One Test entry is then
 * appended for each element in the sequence. For each test, the stored result is loaded through
 * ResultsStorage to get its date and advisor rating, the result id is derived from the first
 * result file's name, and the verdict is converted by TestVerdictConverter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsanex.Kernos;
using Ralsanex.Kernos.Optical;
using Ralsanex.Olm;
using Ralsanex.Olm.Cidm;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.Core.Models.TestFlow;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlowMobile.SDK;
using Plugin.BLE.Abstractions.Contracts;
using Newtonsoft.Json;
using Ralsanex.Otdr;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public class OlxJobCreator
    {
        private readonly TestVerdictConverter testVerdictConverter;
        private readonly OlxTestConfigReader olxTestConfigReader;
        private readonly ResultsStorage resultsStorage;

        public OlxJobCreator(TestVerdictConverter testVerdictConverter,
            OlxTestConfigReader olxTestConfigReader,
            ResultsStorage resultsStorage)
        {
            this.testVerdictConverter = testVerdictConverter;
            this.olxTestConfigReader = olxTestConfigReader;
            this.resultsStorage = resultsStorage;
        }

        public Job CreateJob(IEnumerator<ITestInfo> enumeratorTestInfo)
        {
            var job = new Job();

            // Current is read right after Reset with no MoveNext, so the enumerator must already
            // point at the first test at this point.
            enumeratorTestInfo.Reset();
            var testInfo = enumeratorTestInfo.Current;
            
            job.JobId = testInfo.JobProperties.JobId;
            // The job name is the first identifier's value; an empty identifiers list throws here.
            job.Name = testInfo.JobProperties.Identifiers[0].Value;

            AddTestConfiguration(job, testInfo.TestProperties.InputFiles);

            AddIdentifiersCollection(testInfo.JobProperties.Identifiers, job.Identifiers);
   
            // A do-while is used so that the element already in Current is added before MoveNext
            // advances. With three tests, the first is added, MoveNext returns true twice to add
            // the second and third, and then returns false, giving three Test entries.
            do
            {
                testInfo = enumeratorTestInfo.Current;

                AddTestCollection(job, testInfo);

            } while (enumeratorTestInfo.MoveNext());

            // The enumerator is disposed here, so the caller must not use it after CreateJob
            // returns.
            enumeratorTestInfo.Dispose();

            return job;
        }
        
        /// <summary>
        /// Returns without adding anything when there are no input files or none has the
        /// configuration extension; only the first matching file is attached, read fully into
        /// memory.
        /// </summary>
        private void AddTestConfiguration(Job job, IList<TestInputFile> testInputFiles)
        {
            if (testInputFiles == null || testInputFiles.Count == 0) return;

            var olxTestConfigPath = olxTestConfigReader.GetFirstOlxTestConfigBetaPath(testInputFiles);
            if (string.IsNullOrEmpty(olxTestConfigPath)) return;

            job.InputFiles.Add(new InputFile()
            {
                Data = olxTestConfigReader.GetTestConfigData(olxTestConfigPath),
                FileType = olxTestConfigReader.OlxTestConfigurationBetaExtension,
                Name = olxTestConfigReader.GetTestConfigName(olxTestConfigPath)
            });
        }

        /// <summary>
        /// Copies every pair in source order; duplicate keys are kept as separate entries.
        /// </summary>
        private void AddIdentifiersCollection(List<KeyValuePair<string, string>> identifiersSource, OptionalIdCollection identifiersDestination)
        {
            foreach (var identifier in identifiersSource)
            {
                var identifierName = identifier.Key;
                var identifierValue = identifier.Value;

                identifiersDestination.Add( new OptionalId
                {
                    Name = identifierName,
                    Value = identifierValue
                });
            }
        }

        /// <summary>
        /// The result id comes from the first result file, while ResultsStorage reads the last one,
        /// so the two refer to different files when a test has more than one.
        /// </summary>
        private void AddTestCollection(Job job, ITestInfo testInfo)
        {
            var resultId = GetAcqId(testInfo);

            var measureCore = resultsStorage.GetResultFromFile(testInfo.TestProperties);

            job.Tests.Add(new Test
            {
                Name = testInfo.TestProperties.DisplayName,
                TestId = testInfo.TestProperties.UniqueId,
                ResultDateTime = GetResultDateTime(measureCore, testInfo.TestProperties),
                ResultId = resultId,
                Verdict = testVerdictConverter.ConvertTestVerdict(testInfo.TestProperties.Results.Verdict,
                    testInfo.TestProperties.Results.CompletionStatus),
                AdvisorRating = GetAdvisorRating(measureCore)
            });
        }

        /// <summary>
        /// A rating is returned only for a measurement in advisor mode; a missing measurement or
        /// non-advisor mode gives null.
        /// </summary>
        private int? GetAdvisorRating(MeasureCore measureCore)
        {
            if (measureCore == null || measureCore.OlmMeasurement == null) return null;

            if (measureCore.OlmMeasurement.AdvisorMode)
            {
                return measureCore.OlmMeasurement.AdvisorRating;
            }

            return null;
        }

        /// <summary>
        /// Falls back to new Guid() when there are no result files or the first file's name without
        /// its extension does not parse as a GUID, for example "trace.json".
        /// </summary>
        private Guid GetAcqId(ITestInfo testInfo)
        {
            var resultId = new Guid();

            if (testInfo.TestProperties.Results.Files.Count > 0)
            {
                var testResultFileName = testInfo.TestProperties.Results.Files.First().FilePath;

                if (!Guid.TryParse(Path.GetFileNameWithoutExtension(testResultFileName), out resultId))
                {
                    resultId = new Guid();
                }
            }

            return resultId;
        }

        /// <summary>
        /// The measurement's own DateTime is preferred; without a measurement the acquisition UTC
        /// time is used, or null when Results is null.
        /// </summary>
        private DateTime? GetResultDateTime(MeasureCore measureCore, TestProperties testProperties)
        {
            if (measureCore == null || measureCore.OlmMeasurement == null)
            {
                return testProperties.Results?.AcquisitionUtcTime;
            }
            else
            {
                return measureCore.OlmMeasurement.DateTime;
            }
        }
      
    }
}
