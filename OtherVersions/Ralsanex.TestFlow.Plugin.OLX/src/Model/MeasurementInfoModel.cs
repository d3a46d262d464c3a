/*
 * Maps a measurement as JSON: a name, a device id and three untyped payloads. Metadata and brief
 * are written and read without embedded type names. Measurement keeps the serializer's default
 * setting, and OLM measurements are a declared known type.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    [KnownType(typeof(Olm.OlmMeasurement))]
    public class MeasurementInfoModel
    {
        public MeasurementInfoModel()
        {
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("metadata", TypeNameHandling = TypeNameHandling.None)]
        public object Metadata { get; set; }

        [JsonProperty("measurement")]
        public object Measurement { get; set; }

        [JsonProperty("brief", TypeNameHandling = TypeNameHandling.None)]
        public object Brief { get; set; }

        [JsonProperty("deviceid")]
        public string DeviceId { get; set; }
    }
}
