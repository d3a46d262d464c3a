/*
 * Holds an OptionalIdCollection for data contract serialization and supports deep cloning. Clone
 * makes a memberwise copy and then calls CloneReferenceMembers on the copy, which replaces the
 * copy's collection with a clone of it, so the original and the clone do not share identifiers.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.Olx.Core.Models.TestFlow
{
    [Serializable]
    [DataContract(Name = "OlxIdentification")]
    public class Identification : ICloneable
    {
        public Identification()
        {
            this.identifiers = new OptionalIdCollection();
        }

        public Object Clone()
        {
            Identification clone = (Identification)this.MemberwiseClone();
            clone.CloneReferenceMembers();
            return clone;
        }

        /// <summary>
        /// Virtual so a derived class can copy its own reference fields; an override should call
        /// this base version so the identifiers are still cloned.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
            if (this.identifiers != null)
            {
                this.identifiers = (OptionalIdCollection)this.identifiers.Clone();
            }
        }

        [DataMember(IsRequired = false)]
        public OptionalIdCollection Identifiers
        {
            get
            {
                return this.identifiers;
            }

            set
            {
                // The setter rejects null with ArgumentNullException, so Identifiers cannot be
                // cleared through it.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                this.identifiers = value;
            }
        }

        OptionalIdCollection identifiers;
    }
}
