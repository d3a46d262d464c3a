/*
 * Deserialization target for one page of stored results, which carries the JSON paging fields top,
 * count and skip alongside the list.
 */
using System.Collections.Generic;
using Ralsanex.Opm.Core;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class GetResultsModel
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
}
