using Newtonsoft.Json;

using System.Collections.Generic;

namespace Ralsanex.Opm.Core.Model
{
    /// <summary>
    /// response holding a list of test result ids
    /// </summary>
    public class GetIdListResponse
    {
        /// <summary>
        /// Serialised under the key "Results", not under the property name.
        /// </summary>
        [JsonProperty(PropertyName = "Results")]
        public List<string> ResultIdList { get; set; }
    }
}
