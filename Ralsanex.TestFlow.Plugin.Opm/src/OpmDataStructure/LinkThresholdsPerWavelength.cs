/*
 * A data contract named OpmLinkThresholdsPerWavelength that ties a wavelength label to optional
 * minimum and maximum link-loss thresholds. Clone copies memberwise and then clones each threshold
 * that is present, so the copy never shares a LinkLossThreshold with the original.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    [Serializable]
    [DataContractAttribute(Name = "OpmLinkThresholdsPerWavelength")]
    public class LinkThresholdsPerWavelength : ICloneable
    {
        #region ICloneable Methods

        public virtual object Clone()
        {
            LinkThresholdsPerWavelength clone = (LinkThresholdsPerWavelength)this.MemberwiseClone();

            // Clone strings (deep)
            clone.CloneReferenceMembers();

            return clone;
        }

        /// <summary>
        /// The two thresholds are checked separately: either one may be null, and a null stays null
        /// in the copy.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
            if (minimumLinkLoss != null)
            {
                minimumLinkLoss = (LinkLossThreshold)minimumLinkLoss.Clone();
            }
            if (maximumLinkLoss != null)
            {
                maximumLinkLoss = (LinkLossThreshold)maximumLinkLoss.Clone();
            }
        }

        #endregion

        #region Data members

        [DataMember(IsRequired = false)]
        public string Wavelength
        { get; set; }

        [DataMember(IsRequired = false)]
        public LinkLossThreshold MinimumLinkLoss
        {
            get { return this.minimumLinkLoss; }
            set { this.minimumLinkLoss = value; }
        }
        /// <summary>
        /// Backing field for MinimumLinkLoss. It is null until assigned.
        /// </summary>
        LinkLossThreshold minimumLinkLoss;

        [DataMember(IsRequired = false)]
        public LinkLossThreshold MaximumLinkLoss
        {
            get { return this.maximumLinkLoss; }
            set { this.maximumLinkLoss = value; }
        }
        /// <summary>
        /// Backing field for MaximumLinkLoss. It is null until assigned.
        /// </summary>
        LinkLossThreshold maximumLinkLoss;

        #endregion
    }
}
