/*
 * Report parameters sent as JSON. distanceUnit and powerUnit are dropped when null, while
 * templateId, timeZone and locale are written as null under Newtonsoft's default handling.
 */
using System;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class ParametersModel
    {
        [JsonProperty("templateId")]
        public string TemplateId { get; set; }
        [JsonProperty("timeZone")]
        public string TimeZone { get; set; }
        [JsonProperty("distanceUnit", NullValueHandling = NullValueHandling.Ignore)]
        public string DistanceUnit { get; set; }
        [JsonProperty("powerUnit", NullValueHandling = NullValueHandling.Ignore)]
        public string PowerUnit { get; set; }
        [JsonProperty("locale")]
        public string Locale { get; set; }
    }
}
