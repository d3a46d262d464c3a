/*
 * Maps a JSON reply made of an id string and a type string.
 */
using Newtonsoft.Json;
using System;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public class MeasurementInfoResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
