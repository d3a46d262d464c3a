/*
 * Newtonsoft.Json data shapes for report work. GetResultsModel is a page of results with top,
 * count and skip. JobSummaryReportModel nests a Brief whose Measurement carries job properties,
 * custom properties, test-type statistics, comments and per-test details, while
 * MeasurementInfoResponse and TestDetailTfsResponse are smaller response bodies. The classes hold
 * no logic; each JsonProperty attribute fixes the exact, mixed-case JSON key, so renaming a C#
 * property keeps the wire format but editing a key string changes it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
#pragma warning disable CS8618
namespace Ralsanex.TestFlowNG.ViewModels.Reports
{
    public class GetResultsModel
    {
        /// <summary>
        /// The paging values are stored as read; nothing checks that Results holds Top or Count
        /// items.
        /// </summary>
        [JsonProperty("top")]
        public int Top { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("skip")]
        public int Skip { get; set; }

        [JsonProperty("results")]
        public List<Result> Results { get; set; }
    }

    public class Result
    {
        /// <summary>
        /// Typed as object so any JSON shape is accepted; Newtonsoft fills such properties with its
        /// JToken types rather than a fixed class.
        /// </summary>
        [JsonProperty("brief")]
        public object Brief { get; set; }

        [JsonProperty("metadata")]
        public Metadata Metadata { get; set; }

        [JsonProperty("resultid")]
        public string ResultId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("measurement")]
        public object Measurement { get; set; }

        /// <summary>
        /// This is a non-nullable DateTime, so a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("importeddate")]
        public DateTime ImportedDate { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class Metadata
    {
        /// <summary>
        /// The keys mix casing: sourceId and deviceName are camelCase, while jobid, testid and
        /// resultid are all lower case.
        /// </summary>
        [JsonProperty("sourceId")]
        public string SourceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("jobid")]
        public string JobId { get; set; }

        [JsonProperty("testid")]
        public string TestId { get; set; }

        [JsonProperty("resultid")]
        public string ResultId { get; set; }
    }

    public class JobSummaryReportModel
    {
        /// <summary>
        /// Pre-creates Brief and its Measurement so callers can fill nested fields directly;
        /// Metadata and the top-level Measurement stay null until assigned.
        /// </summary>
        public JobSummaryReportModel()
        {
            Brief = new Brief()
            {
                Measurement = new Measurement()
            };
        }

        [JsonProperty("brief")]
        public Brief Brief { get; set; }

        [JsonProperty("metadata")]
        public MetadataClass Metadata { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("measurement")]
        public MeasurementClass Measurement { get; set; }
    }

    public class Brief
    {
        /// <summary>
        /// Keys in Brief start with capitals (JsonVersion, Measurement, TestDateTime), unlike most
        /// keys elsewhere.
        /// </summary>
        [JsonProperty("JsonVersion")]
        public string JsonVersion { get; set; }

        [JsonProperty("Measurement")]
        public Measurement Measurement { get; set; }

        [JsonProperty("TestDateTime")]
        public DateTime TestDateTime { get; set; }
    }

    public class Measurement
    {
        /// <summary>
        /// The literal JSON key is "__type", with two underscores.
        /// </summary>
        [JsonProperty("__type")]
        public string Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("creator")]
        public string Creator { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("lastGeoLocation")]
        public string LastGeoLocation { get; set; }

        [JsonProperty("configFiles")]
        public List<string> ConfigFiles { get; set; }

        /// <summary>
        /// "Properties" is the only capitalized key in this class.
        /// </summary>
        [JsonProperty("Properties")]
        public Properties Properties { get; set; }

        /// <summary>
        /// The JSON object's keys become dictionary keys, and each value carries its own value,
        /// isRequired flag and order number.
        /// </summary>
        [JsonProperty("customProperties")]
        public Dictionary<string, CustomProperties>CustomProperties { get; set; }

        [JsonProperty("isArchived")]
        public bool IsArchived { get; set; }

        [JsonProperty("testTypes")]
        public List<TestType> TestTypes { get; set; }

        [JsonProperty("testsStats")]
        public TestsStats TestsStats { get; set; }

        /// <summary>
        /// Kept as a string, unlike CreationDate, so its text is not parsed as a date.
        /// </summary>
        [JsonProperty("expectedEndDate")]
        public string ExpectedEndDate { get; set; }

        [JsonProperty("comments")]
        public Comments Comments { get; set; }

        [JsonProperty("attachments")]
        public List<string> Attachments { get; set; }

        [JsonProperty("testDetails")]
        public List<TestDetails> TestDetails { get; set; }
    }

    public class Comments
    {
        [JsonProperty("predefinedComment")]
        public string PredefinedComment { get; set; }

        [JsonProperty("userComment")]
        public string UserComment { get; set; }

        [JsonProperty("commentor")]
        public string Commentor { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }
    }

    public class CustomProperties
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("isRequired")]
        public bool IsRequired { get; set; }

        [JsonProperty("order")]
        public long Order { get; set; }
    }

    public class Properties
    {
        [JsonProperty("customer")]
        public string Customer { get; set; }

        [JsonProperty("company")]
        public string Company { get; set; }

        [JsonProperty("operatorA")]
        public string OperatorA { get; set; }

        [JsonProperty("operatorB")]
        public string OperatorB { get; set; }

        [JsonProperty("locationA")]
        public string LocationA { get; set; }

        [JsonProperty("locationB")]
        public string LocationB { get; set; }
    }

    public class TestType
    {
        [JsonProperty("subType")]
        public string SubType { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("stats")]
        public Stats Stats { get; set; }
    }

    public class Stats
    {
        [JsonProperty("count")]
        public long Count { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore, a null Completed or Remaining is left out when
        /// serializing, and a JSON null is skipped when reading, which leaves the current value.
        /// </summary>
        [JsonProperty("completed", NullValueHandling = NullValueHandling.Ignore)]
        public StatsCompleted Completed { get; set; }

        [JsonProperty("remaining", NullValueHandling = NullValueHandling.Ignore)]
        public StatsRemaining Remaining { get; set; }
    }

    public class StatsCompleted
    {
        [JsonProperty("count")]
        public long Count { get; set; }

        /// <summary>
        /// Passed, failed and done reuse the count-only StatsRemaining shape.
        /// </summary>
        [JsonProperty("passed")]
        public StatsRemaining Passed { get; set; }

        [JsonProperty("failed")]
        public StatsRemaining Failed { get; set; }

        [JsonProperty("done")]
        public StatsRemaining Done { get; set; }
    }

    public class StatsRemaining
    {
        [JsonProperty("count")]
        public long Count { get; set; }
    }

    public class TestsStats
    {
        [JsonProperty("count")]
        public long Count { get; set; }

        /// <summary>
        /// Unlike Stats, null values here are written out as null under default settings.
        /// </summary>
        [JsonProperty("completed")]
        public TestsStatsCompleted Completed { get; set; }

        [JsonProperty("remaining")]
        public TestsStatsRemaining Remaining { get; set; }
    }

    public class TestsStatsCompleted
    {
        [JsonProperty("count")]
        public long Count { get; set; }

        [JsonProperty("percentage")]
        public double Percentage { get; set; }

        /// <summary>
        /// Same reuse as in StatsCompleted, but TestsStatsRemaining also carries a percentage.
        /// </summary>
        [JsonProperty("passed")]
        public TestsStatsRemaining Passed { get; set; }

        [JsonProperty("failed")]
        public TestsStatsRemaining Failed { get; set; }

        [JsonProperty("done")]
        public TestsStatsRemaining Done { get; set; }
    }

    public class TestsStatsRemaining
    {
        [JsonProperty("count")]
        public long Count { get; set; }

        /// <summary>
        /// Taken as supplied; no class here computes or checks percentages.
        /// </summary>
        [JsonProperty("percentage")]
        public double Percentage { get; set; }
    }

    /// <summary>
    /// Has no members, so an assigned instance serializes as an empty JSON object.
    /// </summary>
    public class MeasurementClass
    {

    }

    public class MetadataClass
    {
        /// <summary>
        /// The key is "jobId" here but "jobid" in Metadata.
        /// </summary>
        [JsonProperty("jobId")]
        public string JobId { get; set; }
    }

    public class MeasurementInfoResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class TestDetailTfsResponse
    {
        /// <summary>
        /// The same TestDetails shape appears under "testDetails" in Measurement.
        /// </summary>
        [JsonProperty("list")]
        public List<TestDetails> TestDetails { get; set; }
    }

    public class TestDetails
    {
        [JsonProperty("testType")]
        public string TestType { get; set; }

        /// <summary>
        /// The C# names differ from the keys here: subType maps to TestSubType, identifier to
        /// TestIdentifier and geoLocation to Geolocation.
        /// </summary>
        [JsonProperty("subType")]
        public string TestSubType { get; set; }

        [JsonProperty("identifier")]
        public string TestIdentifier { get; set; }

        [JsonProperty("verdict")]
        public string Verdict { get; set; }

        [JsonProperty("executedBy")]
        public string ExecutedBy { get; set; }

        /// <summary>
        /// Non-nullable, so a missing executedOn reads as DateTime.MinValue.
        /// </summary>
        [JsonProperty("executedOn")]
        public DateTime ExecutedOn { get; set; }

        [JsonProperty("geoLocation")]
        public string Geolocation { get; set; }
    }
    #pragma warning restore CS8618
}
