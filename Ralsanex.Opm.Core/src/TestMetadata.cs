using System;
using Ralsanex.Kernos.Optical;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// Encapsulates custom fields, fiber and job related information
    /// </summary>
    public sealed class TestMetadata
    {
        /// <summary>
        /// There is no default collection, so CustomFields is null until assigned.
        /// </summary>
        private CustomIDCollection customFields;
        /// <inheritdoc />
        public FiberInformation FiberInformation { get; set; }
        /// <inheritdoc />
        public JobInformation JobInformation { get; set; }
        /// <inheritdoc/>
        public CustomIDCollection CustomFields
        {
            // Returns the stored instance itself, so changes made through it affect this metadata.
            get => customFields;
            // Stores the caller's reference without cloning, so later changes the caller makes are
            // visible here.
            set => customFields = value;
        }
        /// <inheritdoc/>
        public string Name { get; set; }
        /// <inheritdoc/>
        public string Operator { get; set; }
        /// <inheritdoc/>
        public string OperatorB { get; set; }
    }

    /// <summary>
    /// Encapsulates job information
    /// </summary>
    public sealed class JobInformation
    {
        /// <inheritdoc />
        public string Id { get; set; }
        /// <inheritdoc />
        public string Comment { get; set; }
        /// <inheritdoc />
        public string Company { get; set; }
        /// <inheritdoc />
        public string Customer { get; set; }
        /// <inheritdoc />
        public string Reason { get; set; }
    }

    /// <summary>
    /// Encapsulates fiber information
    /// </summary>
    public sealed class FiberInformation
    {
        /// <inheritdoc />
        public string Id { get; set; }
        /// <inheritdoc />
        public string ConnectorId { get; set; }
        /// <inheritdoc />
        public string Location { get; set; }
        /// <inheritdoc />
        public string LocationB { get; set; }
        /// <inheritdoc />
        public string LocationsDirection { get; set; }
        /// <inheritdoc />
        public string Type { get; set; }
    }
}
