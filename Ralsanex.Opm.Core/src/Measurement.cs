using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// Encapsulates a specific measurement 
    /// </summary>
    public sealed class Measurement
    {
        /// <inheritdoc />
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        /// <inheritdoc />
        public MeasurementType Type { get; set; }
        /// <inheritdoc />
        [JsonProperty("Direction", NullValueHandling = NullValueHandling.Ignore)]
        public string Direction { get; set; }
        /// <inheritdoc />
        [JsonProperty("ResultState", NullValueHandling = NullValueHandling.Ignore)]
        public string ResultState { get; set; }
        /// <inheritdoc />
        [JsonProperty("Wavelength", NullValueHandling = NullValueHandling.Ignore)]
        public Wavelength Wavelength { get; set; }
        /// <inheritdoc />
        [JsonProperty("Modulation", NullValueHandling = NullValueHandling.Ignore)]
        public int? Modulation { get; set; }
        /// <inheritdoc />
        [JsonProperty("Reference", NullValueHandling = NullValueHandling.Ignore)]
        public Reference Reference { get; set; }

        /// <inheritdoc />
        public List<Reading> Readings { get; set; }

        /// <inheritdoc />
        [JsonProperty("Thresholds", NullValueHandling = NullValueHandling.Ignore)]
        public Thresholds Thresholds { get; set; }
    }
}
