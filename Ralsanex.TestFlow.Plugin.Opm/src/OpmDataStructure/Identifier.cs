/*
 * A data contract named OpmIdentifier for one custom name/value pair with an integer Level. Clone
 * is a memberwise copy followed by an empty hook, because the members are an int and two strings.
 * No constructor sets defaults, so Name and Value start as null and Level starts at zero.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    [Serializable]
    [DataContractAttribute(Name = "OpmIdentifier")]
    public class Identifier : ICloneable
    {
        #region ICloneable Members

        public virtual object Clone()
        {
            // Clone class (shallow)
            Identifier clone = (Identifier)this.MemberwiseClone();

            // Clone strings (deep)
            clone.CloneReferenceMembers();

            return clone;
        }

        protected virtual void CloneReferenceMembers()
        {
        }

        #endregion

        #region Data members

        [DataMember(IsRequired = false)]
        public int Level
        { get; set; }

        [DataMember(IsRequired = false)]
        public string Name
        { get; set; }

        [DataMember(IsRequired = false)]
        public string Value
        { get; set; }

        #endregion
    }
}
