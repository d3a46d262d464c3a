/*
 * One stored result as returned in a results page. Brief, metadata and measurement are typed
 * object, so Newtonsoft fills them with raw JSON tokens, while importeddate is parsed into a
 * DateTime.
 */
using System;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class Result
    {
        [JsonProperty("brief")]
        public object Brief { get; set; }
        [JsonProperty("metadata")]
        public object Metadata { get; set; }
        [JsonProperty("resultid")]
        public string ResultId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("measurement")]
        public object Measurement { get; set; }
        [JsonProperty("importeddate")]
        public DateTime ImportedDate { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
