/*
 * Defines the data-contract and JSON shapes that hold an OPM result. OpmOpticalMeasurement is the
 * top object, OpmResultMeasurement and OpmResultData carry the raw measurement block, and
 * UnitInformation holds device data. Each class clones the same way: MemberwiseClone makes a
 * shallow copy, then CloneReferenceMembers, called on the copy, replaces cloneable reference
 * fields with their own clones. Dates are kept UTC-kind, either by relabelling Unspecified values
 * as UTC or, for LastChangeDate, by rejecting other kinds. Identifiers is kept non-null by the
 * constructor, the setter and the deserialization callback.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using Ralsanex.Opm.Core;
    using Newtonsoft.Json;

    /// <summary>
    /// Because the class carries DataContract, both DataContractSerializer and Json.NET serialize
    /// only the members marked DataMember or JsonProperty.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OpmOpticalMeasurement")]

    public class OpmOpticalMeasurement : ICloneable
    {
        private readonly DateTime testDateTime;
        private DateTime lastChangeDate;

        private Identification identification;
        private IdentifierCollection identifiers;
        private HardwareInformation hardware;
        private FiberInformation fiberInformation;
        private LinkResults linkResults;
        private LinkThresholds linkThresholds;
        private object measurement;

        /// <summary>
        /// The default DateTime fields are relabelled as UTC, so LastChangeDate reads as
        /// DateTime.MinValue with Kind Utc until it is set.
        /// </summary>
        public OpmOpticalMeasurement()
        {
            this.testDateTime = DateTime.SpecifyKind(this.testDateTime, DateTimeKind.Utc);
            this.lastChangeDate = DateTime.SpecifyKind(this.lastChangeDate, DateTimeKind.Utc);

            // Starts with an empty collection, so Identifiers is non-null on a new object.
            this.identifiers = new IdentifierCollection();
            this.Standards = string.Empty;
        }

        public virtual object Clone()
        {
            // The cast holds because MemberwiseClone keeps the runtime type. A subclass that
            // overrides CloneReferenceMembers gets its own fields deep-copied by the same call.
            var clone = (OpmOpticalMeasurement)this.MemberwiseClone();
            clone.CloneReferenceMembers();
            return clone;
        }

        /// <summary>
        /// Runs on the copy, so each assignment below replaces the copy's field and leaves the
        /// original's objects untouched.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
            if (this.identification != null)
            {
                this.identification = (Identification)this.identification.Clone();
            }

            if (this.identifiers != null)
            {
                this.identifiers = (IdentifierCollection)this.identifiers.Clone();
            }

            if (this.hardware != null)
            {
                this.hardware = (HardwareInformation)this.hardware.Clone();
            }

            if (this.fiberInformation != null)
            {
                this.fiberInformation = (FiberInformation)this.fiberInformation.Clone();
            }

            if (this.linkResults != null)
            {
                this.linkResults = (LinkResults)this.linkResults.Clone();
            }

            if (this.linkThresholds != null)
            {
                this.linkThresholds = (LinkThresholds)this.linkThresholds.Clone();
            }

            // Measurement is typed object, so it is cloned only when it implements ICloneable, and
            // the clone is cast to OpmResultMeasurement, the type the converter stores here.
            // Otherwise the copy keeps the same reference.
            if (measurement is ICloneable theMeasurement)
            {
                this.measurement = (OpmResultMeasurement)theMeasurement.Clone();
            }
        }

        [DataMember(IsRequired = false)]
        public string JsonVersion { get; set; }

        [DataMember(IsRequired = false)]
        public DateTime TestDateTime { get; set; }

        [DataMember(IsRequired = false)]
        public string MeasurementId { get; set; }

        [DataMember(IsRequired = false)]
        public string MeasurementName { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore a null value, which the converter sets, is left out of the
        /// JSON.
        /// </summary>
        [JsonProperty("TestConfigName", NullValueHandling = NullValueHandling.Ignore)]
        [DataMember(IsRequired = false)]
        public string TestConfigName { get; set; }

        [DataMember(IsRequired = false)]
        public DateTime LastChangeDate
        {
            get => this.lastChangeDate;
            set
            {
                // An Unspecified value keeps its clock time and is only labelled UTC, so 10:00
                // stays 10:00. A Local value raises ArgumentException, so callers must convert
                // with ToUniversalTime first.
                if (value.Kind == DateTimeKind.Unspecified)
                {
                    value = DateTime.SpecifyKind(value, DateTimeKind.Utc);
                }
                else if (value.Kind != DateTimeKind.Utc)
                {
                    throw new ArgumentException("The given DateTime is not UTC.");
                }

                this.lastChangeDate = value;
            }
        }

        [DataMember(IsRequired = false)]
        public string GlobalVerdict { get; set; }

        [DataMember(IsRequired = false)]
        public Identification Identification
        {
            get => this.identification;
            set => this.identification = value;
        }

        [DataMember(IsRequired = false)]
        public IdentifierCollection Identifiers
        {
            get => this.identifiers;
            set
            {
                // Null is refused so Identifiers stays non-null; an empty collection is the way to
                // clear it.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                this.identifiers = value;
            }
        }

        [DataMember(IsRequired = false)]
        public HardwareInformation Hardware
        {
            get => this.hardware;
            set => this.hardware = value;
        }

        [DataMember(IsRequired = false)]
        public FiberInformation FiberInformation
        {
            get => this.fiberInformation;
            set => this.fiberInformation = value;
        }

        /// <summary>
        /// Has no DataMember or JsonProperty, so under the class-level DataContract it is not
        /// serialized.
        /// </summary>
        public string Standards { get; set; }

        [DataMember(IsRequired = false)]
        [JsonProperty("LinkResults", NullValueHandling = NullValueHandling.Ignore)]
        public LinkResults LinkResults
        {
            get => this.linkResults;
            set => this.linkResults = value;
        }

        [DataMember(IsRequired = false)]
        [JsonProperty("LinkThresholds", NullValueHandling = NullValueHandling.Ignore)]
        public LinkThresholds LinkThresholds
        {
            get => this.linkThresholds;
            set => this.linkThresholds = value;
        }

        [DataMember(IsRequired = false)]
        public object MpoDetails { get; set; }

        [DataMember(IsRequired = false)]
        public object Measurement
        {
            get => this.measurement;
            set => this.measurement = value;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (this.identifiers == null)
            {
                this.identifiers = new IdentifierCollection();
            }
        }
    }

    [Serializable]
    [DataContract(Name = "OpmResultData")]
    public class OpmResultData : ICloneable
    {
        public virtual object Clone()
        {
            var clone = (OpmResultData)this.MemberwiseClone();
            clone.CloneReferenceMembers();
            return clone;
        }

        /// <summary>
        /// Empty, so a clone shares the Measurements list and its Measurement objects with the
        /// original.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
        }

        [DataMember(IsRequired = false)]
        public string Schema { get; set; }

        [DataMember(IsRequired = false)]
        public string Id { get; set; }

        [DataMember(IsRequired = false)]
        public string Warnings { get; set; }

        [DataMember(IsRequired = false)]
        public string Status { get; set; }

        [DataMember(IsRequired = false)]
        public bool AutoWavelength { get; set; }

        [DataMember(IsRequired = false)]
        public List<Measurement> Measurements { get; set; }
    }

    [Serializable]
    [DataContract(Name = "OpmResultMeasurement")]
    public class OpmResultMeasurement : ICloneable
    {
        private OpmResultData opmResultData;

        /// <summary>
        /// Creates the data block up front, because the converter's nested object initializer fills
        /// this instance and does not create one.
        /// </summary>
        public OpmResultMeasurement()
        {
            this.opmResultData = new OpmResultData();
        }

        public virtual object Clone()
        {
            var clone = (OpmResultMeasurement)this.MemberwiseClone();
            clone.CloneReferenceMembers();
            return clone;
        }

        protected virtual void CloneReferenceMembers()
        {
            if (this.opmResultData != null)
            {
                this.opmResultData = (OpmResultData)this.opmResultData.Clone();
            }
        }

        /// <summary>
        /// Json.NET writes this property as "__type", while the data contract uses the property
        /// name Type.
        /// </summary>
        [DataMember(IsRequired = false)]
        [JsonProperty("__type")]
        public string Type { get; set; }

        [DataMember(IsRequired = false)]
        [JsonProperty("__subType")]
        public string SubType { get; set; }

        [DataMember(IsRequired = false)]
        public OpmResultData OpmResultData
        {
            get => this.opmResultData;
            set => this.opmResultData = value;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
        }
    }

    /// <summary>
    /// Serialized under the contract name OpmUnitInformation, not the class name.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OpmUnitInformation")]
    public class UnitInformation : ICloneable
    {
        private DateTime manufacturingDate;
        private DateTime lastCalibrationDate;

        public virtual object Clone()
        {
            var clone = (UnitInformation)this.MemberwiseClone();
            clone.CloneReferenceMembers();
            return clone;
        }

        /// <summary>
        /// Empty because the class holds only strings, ints, bools and DateTimes, which need no
        /// deep copy.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
        }

        [DataMember(IsRequired = false)]
        public string ModelName { get; set; }

        [DataMember(IsRequired = false)]
        public string SerialNumber { get; set; }

        [DataMember(IsRequired = false)]
        [JsonProperty("ManufacturingDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime ManufacturingDate
        {
            get => this.UpdateTimeZoneInfo(this.manufacturingDate);
            set => this.manufacturingDate = value;
        }

        [DataMember(IsRequired = false)]
        [JsonProperty("NumberOfOutputPorts", NullValueHandling = NullValueHandling.Ignore)]
        public int NumberOfOutputPorts { get; set; }

        [DataMember(IsRequired = false)]
        public DateTime LastCalibrationDate
        {
            get => this.UpdateTimeZoneInfo(this.lastCalibrationDate);
            set => this.lastCalibrationDate = value;
        }

        /// <summary>
        /// Labels an Unspecified value as UTC without shifting its clock time. Local and Utc values
        /// are returned unchanged, and the stored field itself is never modified.
        /// </summary>
        private DateTime UpdateTimeZoneInfo(DateTime datetime)
        {
            if (datetime.Kind == DateTimeKind.Unspecified)
            {
                return DateTime.SpecifyKind(datetime, DateTimeKind.Utc);
            }

            return datetime;
        }
    }
}
