/*
 * Maps a JSON object holding a single "mode" string.
 */
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public class ReportMetadata
    {
        [JsonProperty("mode")]
        public string mode { get; set; }
    }
}
