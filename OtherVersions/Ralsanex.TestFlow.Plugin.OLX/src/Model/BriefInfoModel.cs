/*
 * Wraps a loosely typed JSON "brief" value, read and written without embedded type names; OLM
 * measurements are a declared known type.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    [KnownType(typeof(Olm.OlmMeasurement))]
    public class BriefInfoModel
    {
        [JsonProperty("brief", TypeNameHandling = TypeNameHandling.None)]
        public object Brief { get; set; }
    }
}
