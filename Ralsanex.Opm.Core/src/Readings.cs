/*
 * Defines the JSON shapes for a measurement's wavelength, reference, readings and thresholds, with
 * text views of the values held in FormattedWavelength and FormattedIntensity. Properties marked
 * NullValueHandling.Ignore are left out of the serialized JSON when they are null. When Status is
 * missing, it is populated with TestVerdict.None. Wavelength and Reading normalize a few values on
 * the way in or out: the '#' in names, the Live reading kind, and timestamps that have no time
 * zone kind.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// Represent formatted wavelength
    /// </summary>
    public sealed class FormattedWavelength
    {
        /// <inheritdoc />
        public string Length { get; set; }
        /// <inheritdoc />
        [JsonProperty("Frequency", NullValueHandling = NullValueHandling.Ignore)]
        public string Frequency { get; set; }
    }

    /// <summary>
    /// Represent formatted intensity
    /// </summary>
	public sealed class FormattedIntensity
    {
        /// <inheritdoc />
        [JsonProperty("Linear", NullValueHandling = NullValueHandling.Ignore)]
        public string Linear { get; set; }
        /// <inheritdoc />
		public string Log { get; set; }
	}

    /// <summary>
    /// Represent a wavelength
    /// </summary>
    public sealed class Wavelength
    {
        private const char HASH = '#';

        /// <summary>
        /// Backing field for Name. Null and empty values are stored unchanged; any other value has
        /// every '#' replaced by a space, so 1310#nm becomes 1310 nm.
        /// </summary>
        private string name;
        /// <inheritdoc />
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get => name; set { name = value; if (!string.IsNullOrEmpty(value)) { name = value.Replace(HASH, ' '); } } }
        /// <inheritdoc />
        public double Value { get; set; }
        /// <inheritdoc />
        [JsonProperty("CF", NullValueHandling = NullValueHandling.Ignore)]
        public double CorrectionFactor { get; set; }
        /// <inheritdoc />
        [JsonProperty("Formatted", NullValueHandling = NullValueHandling.Ignore)]
        public FormattedWavelength Formatted { get; set; }
    }

    /// <summary>
    /// Represents a reference
    /// </summary>
	public sealed class Reference
	{
        /// <inheritdoc />
        public double Value { get; set; }
        /// <inheritdoc />
        public FormattedIntensity Formatted { get; set; }
        /// <inheritdoc />
        public string Unit { get; set; }
        /// <inheritdoc />
        public string From { get; set; }
        /// <inheritdoc />
        public string Timestamp { get; set; }

        /// <inheritdoc />
        public string Method { get; set; }
	}

    /// <summary>
    /// Represents a reading
    /// </summary>
	public sealed class Reading
	{
        /// <inheritdoc />
        [JsonProperty("Kind", NullValueHandling = NullValueHandling.Ignore)]
        public ReadingKind? Kind
        {
            get => kind;
            set
            {
                // Live is stored as null, so Kind reads back as null and, with
                // NullValueHandling.Ignore, is omitted from the JSON. A reading set to Live cannot
                // then be told apart from a reading with no kind.
                if (value == ReadingKind.Live)
                {
                    kind = null;
                }
                else
                {
                    kind = value;
                }
            }
        }
        private ReadingKind? kind;

        /// <inheritdoc />
        [JsonProperty("Validity", NullValueHandling = NullValueHandling.Ignore)]
        public string Validity { get; set; }
        /// <inheritdoc />
		public double Value { get; set; }
        /// <inheritdoc />
        public FormattedIntensity Formatted { get; set; }

        /// <inheritdoc />
        public string Unit { get; set; }
        /// <inheritdoc />
        [DefaultValue(TestVerdict.None)]
        [JsonProperty("Status", DefaultValueHandling = DefaultValueHandling.Populate)]
        public TestVerdict Status { get; set; }

        /// <inheritdoc />
        public DateTime Timestamp
        {
            get
            {
                // A timestamp with kind Unspecified is relabeled as UTC with the same clock value
                // rather than converted. Local and Utc values are returned exactly as stored.
                if (timestamp.Kind == DateTimeKind.Unspecified)
                {
                    return DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
                }
                else
                {
                    return timestamp;
                }
            }
            // The setter keeps the value and its kind as given. Relabeling happens only on read,
            // so the field itself may still be Unspecified.
            set { timestamp = value; }
        }
        private DateTime timestamp;
	}

    /// <summary>
    /// Represents a threshold
    /// </summary>
    public sealed class Threshold
    {
        /// <inheritdoc />
        public double Value { get; set; }
        /// <inheritdoc />
        public string Unit { get; set; }
        /// <inheritdoc />
        public FormattedIntensity Formatted { get; set; }
    }

    /// <summary>
    /// Represents thresholds
    /// </summary>
    public sealed class Thresholds
    {
        /// <inheritdoc />
        [JsonProperty("Max", NullValueHandling = NullValueHandling.Ignore)]
        public Threshold Max { get; set; }
        /// <inheritdoc />
        [JsonProperty("Min", NullValueHandling = NullValueHandling.Ignore)]
        public Threshold Min { get; set; }
    }
}
