/*
 * A data contract named OpmFiberInformation that holds six optional string descriptors of a tested
 * fiber, such as its id, connector, both locations and type. The constructor sets every string to
 * empty. Clone makes a memberwise copy and then calls the CloneReferenceMembers hook, which does
 * nothing here because the members are strings and can be shared.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    [Serializable]
    [DataContractAttribute(Name = "OpmFiberInformation")]
    public class FiberInformation : ICloneable
    {
        /// <summary>
        /// Data contract deserialization does not run constructors, so a property missing from the
        /// payload comes back null rather than empty.
        /// </summary>
        public FiberInformation()
        {
            // Initialize strings to prevent
            // null pointers

            Id = string.Empty;
            ConnectorId = string.Empty;
            Location = string.Empty;
            LocationB = string.Empty;
            LocationDirection = string.Empty;
            Type = string.Empty;
        }

        #region ICloneable Members

        /// <summary>
        /// The copy shares its string instances with the original. Strings cannot change in place,
        /// so this cannot let the copy and the original affect each other.
        /// </summary>
        public virtual object Clone()
        {
            // Clone class (shallow)
            FiberInformation clone = (FiberInformation)this.MemberwiseClone();

            // Clone strings (deep)
            clone.CloneReferenceMembers();

            return clone;
        }

        /// <summary>
        /// Virtual so that a subclass with mutable reference members can deep-copy them after the
        /// memberwise copy.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
        }

        #endregion

        #region Data members

        [DataMember(IsRequired = false)]
        public string Id
        { get; set; }
        
        [DataMember(IsRequired = false)]
        public string ConnectorId
        { get; set; }

        [DataMember(IsRequired = false)]
        public string Location
        { get; set; }

        [DataMember(IsRequired =false)]
        public string LocationB
        { get; set; }

        [DataMember(IsRequired=false)]
        public string LocationDirection
        { get; set; }

        [DataMember(IsRequired = false)]
        public string Type
        { get; set; }

        #endregion
    }
}
