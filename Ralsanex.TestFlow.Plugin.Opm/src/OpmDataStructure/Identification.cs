/*
 * A data contract named OpmIdentification that holds the job id, company, customer, two operators
 * and a comment as strings. The constructor sets each of them to empty. Clone is a memberwise copy
 * followed by an empty CloneReferenceMembers hook, which is enough because every member is a
 * string.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    [Serializable]
    [DataContractAttribute(Name = "OpmIdentification")]
    public class Identification : ICloneable
    {
        /// <summary>
        /// Deserialization through the data contract skips this constructor, so fields absent from
        /// the payload become null there. ConverterCommon.CreateIdentification overwrites these
        /// defaults with source values, which can themselves be null.
        /// </summary>
        public Identification()
        {
            // Initialize strings to prevent
            // null pointers

            JobId = string.Empty;
            CompanyName = string.Empty;
            CustomerName = string.Empty;
            OperatorA = string.Empty;
            OperatorB = string.Empty;
            Comment = string.Empty;
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            // Clone class (shallow)
            Identification clone = (Identification)this.MemberwiseClone();

            // Clone strings (deep)
            clone.CloneReferenceMembers();

            return clone;
        }

        /// <summary>
        /// Nothing needs a deep copy, since all members are strings. A subclass can override this
        /// to copy mutable members it adds.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
        }

        #endregion

        #region Data members

        [DataMember(IsRequired = false)]
        public string JobId
        { get; set; }

        [DataMember(IsRequired = false)]
        public string CompanyName
        { get; set; }

        [DataMember(IsRequired = false)]
        public string CustomerName
        { get; set; }

        [DataMember(IsRequired = false)]
        public string OperatorA
        { get; set; }

        [DataMember(IsRequired = false)]
        public string OperatorB
        { get; set; }

        [DataMember(IsRequired = false)]
        public string Comment
        { get; set; }

        #endregion
    }
}
