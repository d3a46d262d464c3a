/*
 * A data contract named OpmLinkLossThreshold with a Fail value held as text and an Applicable
 * flag. Clone is a memberwise copy followed by an empty hook, which is enough for a string and a
 * bool. Applicable defaults to false and Fail to null.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    [Serializable]
    [DataContractAttribute(Name = "OpmLinkLossThreshold")]
    public class LinkLossThreshold : ICloneable
    {
        #region ICloneable Methods

        public virtual object Clone()
        {
            // Clone class (shallow)
            LinkLossThreshold clone = (LinkLossThreshold)this.MemberwiseClone();

            // Clone strings (deep)
            clone.CloneReferenceMembers();

            return clone;
        }

        /// <summary>
        /// There is nothing to deep-copy, because the only members are a string and a bool.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
        }

        #endregion

        #region Data members

        [DataMember(IsRequired = false)]
        public string Fail
        { get; set; }

        [DataMember(IsRequired = false)]
        public bool Applicable
        { get; set; }

        #endregion
    }
}
