/*
 * Plain data classes that carry the host's test into the FIP application: its name, location,
 * input files, result, type and unique id. They hold no logic; NavigateTestCommand reads Results
 * to decide whether a saved result is shown again.
 */
using System.Collections.Generic;
using Ralsanex.TestFlowMobile.SDK;

namespace FipApp.TestFlow
{
    /// <summary>
    /// The host's test as the FIP application reads it.
    /// </summary>
    public class TestProperties
    {
        public string DisplayName { get; set; }
        public GeoLocation GeoLocation { get; set; }
        /// <summary>
        /// Files given to the test; Default marks a file from the input file list, and nothing here
        /// checks how many are marked.
        /// </summary>
        public IList<TestInputFile> InputFiles { get; set; }
        public TestResults Results { get; set; }
        public TestType TestType { get; set; }
        public string UniqueId { get; set; }
    }

    public class TestType
    {
        public TestType(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Set once by the constructor, so a test type keeps its name for its whole life.
        /// </summary>
        public string Name { get; private set; }
    }

    public class TestResults
    {
        public CompletionStatus CompletionStatus { get; set; }
        public Verdict Verdict { get; set; }
        /// <summary>
        /// NavigateTestCommand loads only the last file of this list, and only when
        /// CompletionStatus is Completed and the file exists on the device.
        /// </summary>
        public List<TestFile> Files { get; set; }
    }

    public class TestFile
    {
        public string FilePath { get; set; }
    }

    public class TestInputFile : TestFile
    {
        public bool Default { get; set; }
    }

    public class GeoLocation
    {
        public double Altitude { get; set; }
        public double Heading { get; set; }
        public double HorizontalAccuracy { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int SatelliteCount { get; set; }
        public double Speed { get; set; }
        public double VerticalAccuracy { get; set; }
    }
}
