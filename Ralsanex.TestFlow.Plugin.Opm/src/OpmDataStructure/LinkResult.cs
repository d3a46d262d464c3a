/*
 * A data contract named OpmLinkResult holding one link result as three strings: wavelength, loss
 * and loss verdict. Clone makes a memberwise copy and then calls an empty CloneReferenceMembers
 * hook, since strings can be shared safely between copies.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    [Serializable]
    [DataContractAttribute(Name = "OpmLinkResult")]
    public class LinkResult : ICloneable
    {
        #region ICloneable Methods

        public virtual object Clone()
        {
            // Clone class (shallow)
            LinkResult clone = (LinkResult)this.MemberwiseClone();

            // Clone strings (deep)
            clone.CloneReferenceMembers();

            return clone;
        }

        /// <summary>
        /// Left empty because all three members are immutable strings. Subclasses can add deep
        /// copies of their own members.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
        }

        #endregion

        #region Data members

        [DataMember(IsRequired = false)]
        public string Wavelength
        { get; set; }

        [DataMember(IsRequired = false)]
        public string Loss
        { get; set; }

        [DataMember(IsRequired = false)]
        public string LossVerdict
        { get; set; }

        #endregion
    }
}
