/*
 * Report display options mapped to camelCase JSON keys: language, metric and power units, two
 * title texts, a hide-title flag and a report mode.
 */
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class LocalReportSettings
    {
        [JsonProperty("lang")]
        public string Lang { get; set; }
        [JsonProperty("metricUnit")]
        public string MetricUnit { get; set; }
        [JsonProperty("powerUnit")]
        public string PowerUnit { get; set; }
        [JsonProperty("hideTitle")]
        public bool HideTitle { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("extendedTitle")]
        public string ExtendedTitle { get; set; }
        [JsonProperty("reportMode")]
        public string ReportMode { get; set; }
    }
}
