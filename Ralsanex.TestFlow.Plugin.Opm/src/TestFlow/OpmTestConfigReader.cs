/*
 * Finds and reads OPM beta test configuration files among a test's input files. A file qualifies
 * only when its extension matches ".opmcfgbeta" exactly, using ordinal comparison. For example
 * "a.opmcfgbeta" matches, but "a.OpmCfgBeta" does not. The first matching path can then be read as
 * raw bytes, and its name without the extension is used as the configuration name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsanex.TestFlowMobile.SDK;


namespace Ralsanex.TestFlow.Plugin.Opm.TestFlow
{
    public class OpmTestConfigReader
    {
        private const string Opm_TEST_CONFIGURATION_BETA_EXTENSION = "OpmCfgBeta";

        public string GetFirstOpmTestConfigBetaPath(IList<TestInputFile> testInputFiles)
        {
            // Order matters: only the first matching file in the list is used.
            var opmTestConfigBeta = testInputFiles
                .FirstOrDefault(testInputFile => IsOpmTestConfigInTest(testInputFile.FilePath));

            // Returns an empty string, not null, when no input file matches.
            return opmTestConfigBeta == null ? string.Empty : opmTestConfigBeta.FilePath;
        }


        public byte[] GetTestConfigData(string testInputFilePath)
        {
            return File.ReadAllBytes(testInputFilePath);
        }

        public string GetTestConfigName(string testInputFilePath)
        {
            return Path.GetFileNameWithoutExtension(testInputFilePath);
        }

        private string OpmTestConfigurationBetaExtension => Opm_TEST_CONFIGURATION_BETA_EXTENSION;

        private bool IsOpmTestConfigInTest(string testInputFilePath)
        {
            var extension = Path.GetExtension(testInputFilePath);
            // The constant is lowercased but the file's extension is not, so the match is
            // case-sensitive against the lowercase form.
            return string.CompareOrdinal("." + OpmTestConfigurationBetaExtension.ToLowerInvariant(), extension) == 0;
        }
    }
}
