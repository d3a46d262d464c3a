/*
 * Describes a file by its name, its type text and its raw bytes for data contract serialization,
 * and can be cloned along with its own copy of the bytes. Name and FileType turn null into an
 * empty string in both the getter and the setter, while Data may stay null.
 */
using System;
using System.Runtime.Serialization;

namespace Ralsanex.Olx.Core.Models.TestFlow
{
    [Serializable]
    [DataContract(Name = "OlxInputFile")]
    public class InputFile : ICloneable
    {
        public InputFile()
        {
        }

        /// <summary>
        /// Virtual here, unlike Identification.Clone, so a derived class can replace how the whole
        /// copy is made.
        /// </summary>
        public virtual Object Clone()
        {
            InputFile clone = (InputFile)this.MemberwiseClone();
            clone.CloneReferenceMembers();
            return clone;
        }

        protected virtual void CloneReferenceMembers()
        {
            if (this.data != null)
            {
                // Array Clone copies the bytes into a new array, so writing into one object's Data
                // does not reach the other.
                this.data = (byte[])this.data.Clone();
            }
        }

        [DataMember(IsRequired = false)]
        public string Name
        {
            get
            {
                // Deserialization can bypass constructors and field initializers and leave the
                // field null; the getter replaces null with an empty string on its first read.
                if (this.name == null)
                {
                    this.name = String.Empty;
                }

                return this.name;
            }
            
            set
            {
                // Both null and the empty string end up stored as the empty string.
                this.name = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }

        [DataMember(IsRequired = false)]
        public string FileType
        {
            get
            {
                if (this.fileType == null)
                {
                    this.fileType = String.Empty;
                }

                return this.fileType;
            }

            set
            {
                this.fileType = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }
        
        [DataMember(IsRequired = false)]
        public Byte[] Data
        {
            get => this.data;

            set => this.data = value;
        }

        Byte[] data;
        string fileType = String.Empty;
        string name = String.Empty;
    }
}
