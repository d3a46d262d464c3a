/*
 * A name and value string pair, serialized as OlxOptionalId, whose properties never return null:
 * setters turn null or empty into string.Empty, and getters repair a null field. Clone is a
 * memberwise copy with a virtual hook for subclasses.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.Olx.Core.Models.TestFlow
{
    /// <summary>
    /// Optional identifier specified by name/value pair.  
    /// Examples include: 
    /// 	-	"Name", "My Test"
    ///     -	"JobId", "12345"
    ///     -	"Comments", "Recently spliced"
    /// </summary>
    [Serializable]
    [DataContract(Name = "OlxOptionalId")]
    public class OptionalId : ICloneable
    {
        private string name = string.Empty;
        private string value = string.Empty;

        public OptionalId()
        {
        }

        public object Clone()
        {
            // Both fields are immutable strings, so the shallow copy already stands on its own.
            OptionalId result = (OptionalId)this.MemberwiseClone();
            result.CloneReferenceMembers();
            return result;
        }

        protected virtual void CloneReferenceMembers()
        {
        }

        #region Properties

        [DataMember(IsRequired = false)]
        public string Name
        {
            get
            {
                // When deserialization creates the object without running field initializers and
                // Name is absent, the field is null; the getter resets it here.
                if (name == null)
                    name = string.Empty;

                return name;
            }
            set { name = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        [DataMember(IsRequired = false)]
        public string Value
        {
            get
            {
                // Inside this getter the bare name value refers to the field, since a getter has
                // no value parameter, so this check matches the one in Name.
                if (value == null)
                    value = string.Empty;

                return this.value;
            }
            set { this.value = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }
        #endregion
    }
}
