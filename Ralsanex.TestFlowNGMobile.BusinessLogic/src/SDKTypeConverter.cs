using Ralsanex.TestFlow.JobManager.Definitions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsanex.TestFlowMobile.SDK;
using JobHandler = Ralsanex.TestFlow.JobManager.Client.JobManager;
using TestVerdict = Ralsanex.TestFlow.JobManager.Definitions.TestVerdict;
using Verdict = Ralsanex.TestFlowMobile.SDK.Verdict;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Converts common business logic types to SDK compliant business logic types and otherwise 
    /// </summary>
    public class SDKTypeConverter
    {
        /// <summary>
        /// The supported list of file extensions for Result upload 
        /// </summary>
        public static readonly List<string> GetSupportedResultFileExtensions = new List<string> { ".alnerix2", ".json", ".oltsx" };

        /// <summary>
        /// Creates a TestFileAttachment business logic object based on an attachment file.
        /// </summary>
        /// <param name="testFile">File source</param>
        public static IResultFile GetResultAttachmentFile(TestFile testFile)
        {
            // Only the file path is passed on; any other data on the TestFile does not reach the
            // result file.
            return JobHandler.JobEntityFactory.CreateResultFile(testFile.FilePath);
        }

    
        /// <summary>
        /// Each path is built as &lt;user jobs
        /// folder&gt;/&lt;jobId&gt;/Configurations/&lt;FileName&gt;, and every entry is marked
        /// Default. An empty input list gives an empty result, and a null list throws.
        /// </summary>
        public static List<TestInputFile> GetTestInputFiles(List<IConfigurationFile> testConfigurationFileList,System.Guid jobId)
        {
            // The jobs folder is looked up again for each file, which means a current login user
            // must be available for every call.
            return testConfigurationFileList
                .Select(configurationFile => new 
                { 
                    configurationFile, 
                    jobFolderPath = Path.Combine(Utility.GetJobFolderPath(), jobId.ToString())
                })
                .Select(e => new 
                { 
                    e.configurationFile, 
                    e.jobFolderPath, 
                    configFolderPath = Path.Combine(e.jobFolderPath, Utility.ConfigurationsFolder) 
                })
                .Select(e => Path.Combine(e.configFolderPath, e.configurationFile.FileName))
                .Select(filePath => new TestInputFile
                {
                    Default = true, 
                    FilePath = filePath
                })
                .ToList(); 
        }
        
        /// <summary>
        /// Converts the PCL SDK verdict to the business logic type
        /// </summary>
        /// <param name="verdict">The PCL SDK verdict</param>
        /// <returns>The business logic verdict</returns>
        public static TestVerdict GetTestVerdictFromTest(Verdict verdict)
        {
            switch (verdict)
            {
                case Verdict.Pass:
                    return TestVerdict.Passed;
                case Verdict.Fail:
                    return TestVerdict.Failed;
                case Verdict.Unknown:
                    return TestVerdict.None;
                // Every SDK verdict other than Pass, Fail and Unknown maps to Issue, so the round
                // trip is not exact: Inconclusive becomes Issue, and Issue comes back as
                // Inconclusive.
                default:
                    return TestVerdict.Issue;
            }
        }

        /// <summary>
        /// Converts the business logic verdict to the PCL SDK verdict
        /// </summary>
        /// <param name="testVerdict"></param>
        /// <returns></returns>
        public static Verdict GetVerdictFromTest(TestVerdict testVerdict)
        {
            switch (testVerdict)
            {
                case TestVerdict.Passed:
                    return Verdict.Pass;
                case TestVerdict.Failed:
                    return Verdict.Fail;
                case TestVerdict.None:
                    return Verdict.Unknown;
                // Issue, along with any other value not listed, maps to Inconclusive.
                default:
                    return Verdict.Inconclusive;    
            }
        }
    }
}
