using System.Runtime.Serialization;
using Ralsanex.Opm.Core;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    // FOR OPM MODEL


    [KnownType(typeof(OpmMeasurement))]
    public sealed class MeasurementInfoModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }


        // is is an Opm Measurement derived object
        [JsonProperty("metadata", TypeNameHandling = TypeNameHandling.None)]
        public object Metadata { get; set; }


        // is is an Opm Measurement derived object
        [JsonProperty("measurement")]
        public object Measurement { get; set; }

        // is is an Opm Measurement derived object
        [JsonProperty("brief", TypeNameHandling = TypeNameHandling.None)]
        public object Brief { get; set; }

        [JsonProperty("deviceid")]
        public string DeviceId { get; set; }
    }
}
