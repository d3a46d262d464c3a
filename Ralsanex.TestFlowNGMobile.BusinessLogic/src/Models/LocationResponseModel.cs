/*
 * Maps the JSON response of a location lookup onto typed objects with Newtonsoft.Json. The root
 * holds data, which splits into a status (flag, code, info) and a result carrying the geolocation.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Newtonsoft.Json;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.Models
{
    /// <summary>
    /// This class represents the response from Synergy service when complete is made
    /// </summary>
    public class LocationResponseModel
    {
        /// <summary>
        /// JsonProperty fixes the lowercase JSON keys, so renaming a C# property does not change
        /// which key is read.
        /// </summary>
        [JsonProperty("data")]
        public Data Data { get; set; }
    }

    public class Data
    {
        [JsonProperty("status")]
        public Status Status { get; set; }

        [JsonProperty("result")]
        public Result Result { get; set; }
    }

    public class Result
    {
        [JsonProperty("geolocation")]
        public Geolocation Geolocation { get; set; }
    }

    public class Status
    {
        [JsonProperty("flag")]
        public string Flag { get; set; }

        /// <summary>
        /// Code is a long, so numeric codes beyond the int range still deserialise.
        /// </summary>
        [JsonProperty("code")]
        public long Code { get; set; }

        [JsonProperty("info")]
        public string Info { get; set; }
    }
}
