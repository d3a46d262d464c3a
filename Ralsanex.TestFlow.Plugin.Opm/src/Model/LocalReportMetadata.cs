/*
 * Maps the "mode" field of a JSON report metadata object to a string.
 */
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class LocalReportMetadata
    {
        [JsonProperty("mode")]
        public string Mode { get; set; }
    }
}
