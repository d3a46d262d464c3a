/*
 * Reads the id and type strings from a JSON response about a measurement.
 */
using System;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class MeasurementInfoResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
