using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// Represents an OPM measurement
    /// </summary>
    [Serializable]
    public sealed class OpmMeasurement : IOpmMeasurement
    {
        /// <inheritdoc />
        public string Schema { get; set; }
        /// <inheritdoc />
        public string Id { get; set; }
        /// <inheritdoc />
        public DateTime DateTime { get; set; }
        /// <inheritdoc />
        public Unit Unit { get; set; }
        /// <inheritdoc />
        [DefaultValue(TestVerdict.None)]
        [JsonProperty("Status", DefaultValueHandling = DefaultValueHandling.Populate)]
        public TestVerdict Status { get; set; }

        /// <inheritdoc/>
        public Measurement[] Measurements { get; set; }

        /// <inheritdoc/>
        public bool AutoWavelength { get; set; }

        /// <inheritdoc/>
        public TestMetadata TestMetadata { get; set; }

        /// <inheritdoc/>
        public GeoPosition GeoPosition { get; set; }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] Warnings { get; set; }

        /// <inheritdoc />
        [JsonProperty("MpoDetails", NullValueHandling = NullValueHandling.Ignore)]
        public MpoDetail MpoDetails { get; set; }
    }

    /// <summary>
    /// MPO
    /// </summary>
    public sealed class MpoDetail
    {
        /// <inheritdoc />
        public string PolarityType { get; set; }
        /// <inheritdoc />
        public string ConnectorEnd { get; set; }
        /// <inheritdoc />
        public string EndType { get; set; }
        /// <inheritdoc />
        public string KeyOrientation { get; set; }
        /// <inheritdoc />
        public int[] UsedPorts { get; set; }
        /// <inheritdoc />
        public int[] UnusedPorts { get; set; }
        /// <inheritdoc />
        public string[] Pairing { get; set; }
    }
}
