/*
 * A data contract named OpmLinkThresholds that owns a list of per-wavelength thresholds. The
 * constructor and OnDeserialized both make sure the list exists. The setter, unlike the one in
 * LinkResults, accepts null, so CloneReferenceMembers checks for null before deep-copying. Clone
 * copies memberwise and then gives the copy its own cloned list, whose entries are cloned too.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    [Serializable]
    [DataContractAttribute(Name = "OpmLinkThresholds")]
    public class LinkThresholds : ICloneable
    {
        public LinkThresholds()
        {
            // An empty list lets CreateWavelength be called on a new instance straight away.
            thresholdsPerWavelength = new LinkThresholdsPerWavelengthCollection();
        }

        #region ICloneable Methods

        public virtual object Clone()
        {
            LinkThresholds clone = (LinkThresholds)this.MemberwiseClone();

            // Clone strings (deep)
            clone.CloneReferenceMembers();

            return clone;
        }

        protected virtual void CloneReferenceMembers()
        {
            // A null list, which only the public setter can produce, stays null in the copy.
            if (thresholdsPerWavelength != null)
            {
                thresholdsPerWavelength = (LinkThresholdsPerWavelengthCollection)thresholdsPerWavelength.Clone();
            }
        }

        #endregion

        #region Data members

        [DataMember(IsRequired = false)]
        public LinkThresholdsPerWavelengthCollection ThresholdsPerWavelength
        {
            get { return this.thresholdsPerWavelength; }
            set { this.thresholdsPerWavelength = value; }
        }
        LinkThresholdsPerWavelengthCollection thresholdsPerWavelength;

        #endregion

        #region De-Serialization Methods

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Deserialization does not call the constructor, so a payload without this member
            // would otherwise leave the list null.
            if (this.thresholdsPerWavelength == null)
            {
                this.thresholdsPerWavelength = new LinkThresholdsPerWavelengthCollection();
            }
        }

        #endregion
    }
}
