/*
 * Carries four string parameters serialized under camel-case JSON keys: template id, time zone,
 * distance unit and locale.
 */
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public sealed class ParametersModel
    {
        [JsonProperty("templateId")]
        public string TemplateId { get; set; }

        [JsonProperty("timeZone")]
        public string TimeZone { get; set; }

        [JsonProperty("distanceUnit")]
        public string DistanceUnit { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }
    }
}
