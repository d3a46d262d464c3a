/*
 * A data contract named OpmHardwareInformation that holds one optional UnitInformation. Clone
 * first makes a memberwise copy and then replaces the copy's unit with its own clone, so changing
 * the copy's unit leaves the original untouched.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    [Serializable]
    [DataContractAttribute(Name = "OpmHardwareInformation")]
    public class HardwareInformation : ICloneable
    {
        #region ICloneable Members

        public virtual object Clone()
        {
            // Clone class (shallow)
            HardwareInformation clone = (HardwareInformation)this.MemberwiseClone();

            // Clone strings (deep)
            clone.CloneReferenceMembers();

            return clone;
        }

        protected virtual void CloneReferenceMembers()
        {
            // After MemberwiseClone, the copy's unitA points to the original's object. A null unit
            // stays null.
            if (unitA != null)
            {
                unitA = (UnitInformation)unitA.Clone();
            }
        }

        #endregion

        #region Data members

        [DataMember(IsRequired = false)]
        public UnitInformation UnitA
        {
            get { return this.unitA; }
            set { this.unitA = value; }
        }
        /// <summary>
        /// Backing field for UnitA. CloneReferenceMembers works on it directly.
        /// </summary>
        UnitInformation unitA;

        #endregion
    }
}
