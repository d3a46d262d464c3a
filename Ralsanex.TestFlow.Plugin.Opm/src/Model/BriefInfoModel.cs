/*
 * Wraps an arbitrary brief object under the JSON key "brief", read and written without embedded
 * type names.
 */
using System.Runtime.Serialization;
using Ralsanex.Opm.Core;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{

    // FOR OPM MODEL


    [KnownType(typeof(OpmMeasurement))]
    public sealed class BriefInfoModel
    {
        [JsonProperty(PropertyName = "brief", TypeNameHandling = TypeNameHandling.None)]
        public object Brief { get; set; }
    }
}
