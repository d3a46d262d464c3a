/*
 * Finds the beta OLX test configuration among a test's input files and reads its bytes and name. A
 * file counts as a configuration only when its extension, compared ordinally, equals "." plus the
 * lowercased OlxCfgBeta constant.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public class OlxTestConfigReader
    {
        private const string olxTestConfigurationBetaExtension = "OlxCfgBeta";

        /// <summary>
        /// Returns the path of the first matching file in list order, or an empty string when none
        /// matches.
        /// </summary>
        public string GetFirstOlxTestConfigBetaPath(IList<TestInputFile> testInputFiles)
        {
            var testInputFile =
                testInputFiles
                    .FirstOrDefault(inputFile => IsOlxTestConfigInTest(inputFile.FilePath));

            return testInputFile == null
                ? string.Empty
                : testInputFile.FilePath;
        }

        public byte[] GetTestConfigData(string testInputFilePath)
        {
            // Reads the whole file into memory; missing or unreadable paths throw from
            // File.ReadAllBytes.
            return File.ReadAllBytes(testInputFilePath);
        }

        public string GetTestConfigName(string testInputFilePath)
        {
            return Path.GetFileNameWithoutExtension(testInputFilePath);
        }

        public string OlxTestConfigurationBetaExtension
        {
            get { return olxTestConfigurationBetaExtension; }
        }

        private bool IsOlxTestConfigInTest(string testInputFilePath)
        {
            string extension = Path.GetExtension(testInputFilePath);

            // Path.GetExtension keeps the leading dot, so "x.olxcfgbeta" matches, while
            // "x.OlxCfgBeta" does not because the comparison is case-sensitive.
            return 0 == string.CompareOrdinal(
                       "." + OlxTestConfigurationBetaExtension.ToLowerInvariant(),
                       extension);
        }
    }
}
