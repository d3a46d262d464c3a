/*
 * Finds, reads and names OLX configuration input files, which are recognised by the "OlxCfgBeta"
 * extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlowMobile.SDK;
using System.IO;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public class OlxTestConfigReader
    {
        private const string olxTestConfigurationBetaExtension = "OlxCfgBeta";

        /// <summary>
        /// Returns an empty string rather than null when no file matches, and callers test for it
        /// with IsNullOrEmpty.
        /// </summary>
        public string GetFirstOlxTestConfigBetaPath(IList<TestInputFile> testInputFiles)
        {
            var testInputFile = testInputFiles.FirstOrDefault(testInputFile => IsOlxTestConfigInTest(testInputFile.FilePath));

            if (testInputFile == null) return string.Empty;

            return testInputFile.FilePath;
        }

        public byte[] GetTestConfigData(string testInputFilePath)
        {
            return File.ReadAllBytes(testInputFilePath);
        }

        public string GetTestConfigName(string testInputFilePath)
        {
            return Path.GetFileNameWithoutExtension(testInputFilePath);
        }

        public string OlxTestConfigurationBetaExtension => olxTestConfigurationBetaExtension;

        private bool IsOlxTestConfigInTest(string testInputFilePath)
        {
            var extension = Path.GetExtension(testInputFilePath);
            // The comparison is ordinal against the lower-cased ".olxcfgbeta", and GetExtension
            // keeps the file's casing, so "a.olxcfgbeta" matches but "a.OlxCfgBeta" does not.
            return string.CompareOrdinal($".{OlxTestConfigurationBetaExtension.ToLowerInvariant()}", extension) == 0;
        }
    }
}
