/*
 * Maps a JSON response with integer "top", "count" and "skip" fields and a list of Result items.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public class GetResultsModel
    {
        [JsonProperty("top")]
        public int Top { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("skip")]
        public int Skip { get; set; }

        [JsonProperty("results")]
        public List<Result> Results { get; set; }
    }

    /// <summary>
    /// Brief, Metadata and Measurement are typed object, so Json.NET fills them with JObject,
    /// JArray or primitive values as the JSON holds. A missing "importeddate" leaves ImportedDate
    /// at DateTime.MinValue.
    /// </summary>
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
