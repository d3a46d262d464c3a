/*
 * Extension methods that copy test descriptions from the test-flow SDK types into the app's own
 * TestProperties, TestType, TestResults, file and geolocation types, field by field. Convert on
 * TestProperties dispatches to the overload matching each member's type, so each nested object is
 * translated by its own method. Null handling differs per overload: type, results, input files and
 * geolocation map null to null, while a null result-file list becomes an empty list.
 */
using FipApp.TestFlow;
using System.Collections.Generic;
using System.Linq;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    static class TestPropertiesConverter
    {
        /// <summary>
        /// The argument itself must not be null because it is dereferenced directly, and UniqueId
        /// is stored as its ToString text.
        /// </summary>
        public static TestProperties Convert(this Ralsanex.TestFlowMobile.SDK.TestProperties testProperties)
        {
            return new TestProperties() {
                DisplayName = testProperties.DisplayName,
                GeoLocation = testProperties.GeoLocation.Convert(),
                InputFiles = testProperties.InputFiles.Convert(),
                Results = testProperties.Results.Convert(),
                TestType = testProperties.TestType.Convert(),
                UniqueId = testProperties.UniqueId.ToString() 
            };
        }

        public static TestType Convert(this Ralsanex.TestFlowMobile.SDK.TestType testType)
        {
            if(testType != null)
                return new TestType(testType.Name);
            return null;
        }

        public static TestResults Convert(this Ralsanex.TestFlowMobile.SDK.TestResults testResults)
        {
            if (testResults == null)
                return null;

            return new TestResults()
            {
                CompletionStatus = testResults.CompletionStatus,
                Verdict = testResults.Verdict,
                Files = testResults.Files.Convert()
            };
        }

        /// <summary>
        /// Mapping a null list to an empty one means converted results never carry a null Files
        /// list.
        /// </summary>
        public static List<TestFile> Convert(this List<Ralsanex.TestFlowMobile.SDK.TestFile> files)
        {
            if (files == null)
                return new List<TestFile>();

            return files.Select(file => file.Convert()).ToList();
        }

        /// <summary>
        /// Each element is dereferenced, so a list containing a null file throws a
        /// NullReferenceException.
        /// </summary>
        public static TestFile Convert(this Ralsanex.TestFlowMobile.SDK.TestFile file)
        {
            return new TestFile()
            {
                FilePath = file.FilePath
            };
        }

        /// <summary>
        /// An IList comes in and a List is returned; unlike the result files, a null list stays
        /// null.
        /// </summary>
        public static IList<TestInputFile> Convert(this IList<Ralsanex.TestFlowMobile.SDK.TestInputFile> inputFiles)
        {
            if(inputFiles == null)
                return null;

            return inputFiles.Select(testInputFile => testInputFile.Convert()).ToList();
        }

        /// <summary>
        /// Input-file elements must be non-null for the same reason as result files.
        /// </summary>
        public static TestInputFile Convert(this Ralsanex.TestFlowMobile.SDK.TestInputFile inputFile)
        {
            return new TestInputFile()
            {
                Default = inputFile.Default,
                FilePath = inputFile.FilePath
            };
        }

        /// <summary>
        /// All eight position and accuracy fields are copied unchanged, with no unit conversion.
        /// </summary>
        public static GeoLocation Convert(this Ralsanex.TestFlowMobile.SDK.GeoLocation geoLocation)
        {
            if(geoLocation == null)
                return null;

            return new GeoLocation()
            {
                Altitude = geoLocation.Altitude,
                Heading = geoLocation.Heading,
                HorizontalAccuracy = geoLocation.HorizontalAccuracy,
                Latitude = geoLocation.Latitude,
                Longitude = geoLocation.Longitude,
                SatelliteCount = geoLocation.SatelliteCount,
                Speed = geoLocation.Speed,
                VerticalAccuracy = geoLocation.VerticalAccuracy
            };
        }
    }
}
