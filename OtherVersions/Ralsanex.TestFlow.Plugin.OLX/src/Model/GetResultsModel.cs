/*
 * Maps a JSON result listing made of top, count and skip numbers and a list of results. Each
 * Result keeps brief, metadata and measurement as untyped objects, so whatever reads them decides
 * their shape. It also holds a result id, a name, an import timestamp and a status string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public class GetResultsModel
    {
        [JsonProperty("top")]
        public Int32 Top { get; set; }

        [JsonProperty("count")]
        public Int32 Count { get; set; }

        [JsonProperty("skip")]
        public Int32 Skip { get; set; }

        [JsonProperty("results")]
        public List<Result> Results { get; set; }
    }

    public class Result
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
