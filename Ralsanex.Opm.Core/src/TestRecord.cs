using Newtonsoft.Json;
using System;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// Test record template
    /// </summary>
    public sealed class TestRecord : ITestRecord, IShareable
    {
        #region ITestRecord implementation

        /// <summary>
        /// Only properties marked with JsonProperty have a fixed JSON name; the rest are still
        /// written by Newtonsoft.Json under their own member names unless serializer settings say
        /// otherwise.
        /// </summary>
        [JsonProperty(PropertyName = "Id")]
        public string Id { set; get; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { set; get; }

        [JsonProperty(PropertyName = "DateTime")]
        public DateTime DateTime { set; get; }

        /// <summary>
        /// Null means the record has no rating yet, as distinct from a rating of zero.
        /// </summary>
        [JsonProperty(PropertyName = "StarRating")]
        public float? StarRating { set; get; }

        [JsonProperty(PropertyName = "TestId")]
        public string TestId { set; get; }

        [JsonProperty(PropertyName = "Status")]
        public string Status { set; get; }

        /// <summary>
        /// Kept apart from DateTime; the serializer writes both as given and converts neither from
        /// the other.
        /// </summary>
        [JsonProperty(PropertyName = "DateTimeWithTimeZone")]
        public DateTime DateTimeWithTimeZone { set; get; }

        /// <summary>
        /// Verdict
        /// </summary>
        public TestVerdict Verdict { set; get; }

        /// <summary>
        /// ResultId
        /// </summary>
        public string ResultId { set; get; }

        /// <summary>
        /// Mode
        /// </summary>
        public MeasurementType Mode { set; get; }

        /// <summary>
        /// Timestamp
        /// </summary>
        public DateTime Timestamp { set; get; }

        /// <summary>
        /// File name
        /// </summary>
        public string File { set; get; }

        /// <summary>
        /// Path
        /// </summary>
        public string Path { set; get; }

        /// <summary>
        /// File extension
        /// </summary>
        public string FileExtention { set; get; }

        /// <summary>
        /// Remote path
        /// </summary>
        /// <param name="serialNumber">Serial number </param>
        public string RemotePath(string serialNumber)
        {
            // The serial number is not used here, so every input, null included, yields an empty
            // string.
            return string.Empty;
        }
        #endregion

    }
}
