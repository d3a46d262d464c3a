using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Ralsanex.Kernos;
using Ralsanex.Kernos.Optical;
using Ralsanex.Opm.Core;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    ///  This class is an opm identifier that allows information defined by the user to be placed in the table header when reporting.
    /// </summary>
    /// <remarks>
    ///  <p>Unless you are implementing your own equipment communications you will never have to use this class. Please see Opm Overview for more information.</p>
    /// </remarks>
    [Serializable]
    [XmlInclude(typeof(Ralsanex.Kernos.Optical.CustomIDConfiguration))]
    [ComVisible(true)]
    [Guid("3D541776-E967-4E31-8B9F-5709D0CC470C")]
    [DataContract(Name = "CustomField")]
    [KnownType(typeof(Ralsanex.Kernos.Optical.CustomIDConfiguration))]
    public class CustomID: ICloneable, ISerializableInfo
    {
        private int level;
        private string name=string.Empty; 
        private string value=string.Empty; 
        /// <summary>
        ///  Creates an instance of this class
        /// </summary>
        /// <remarks>
        ///  <p>Unless you are implementing your own equipment communications you will never have to use this class. Please see Opm Overview for more information.</p>
        /// </remarks>
        public CustomID()
        {}
        /// <summary>
        /// Create an instance of CustomID with a name and value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public CustomID(string name, string value)
        {
            if (!String.IsNullOrEmpty(name))
            {
                this.name = name;
            }

            if (String.IsNullOrEmpty(value))
                return;

            this.value = value;
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
		[CLSCompliant(false)]
        protected CustomID(ISerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            level = info.GetInt32("level");
            name = info.GetString("name");
            value = info.GetString("value");
        }
        /// <summary>
        /// Required by ISerializable in order to serialize this object
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [CLSCompliant(false)]
        public virtual void GetObjectData(ISerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            info.AddValue("level", level);
            info.AddValue("name", name);
            info.AddValue("value", value);
        }
        /// <summary>
        /// Required by Managed C++ bindings to support deserializing;
        /// otherwise this method has NO effect in C# for deserializing.
        /// In general, this method should not be called
        /// </summary>
        /// <param name="context">not really relevant to this call</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void OnDeserialized(StreamingContext context)
        {
            if (name == null)
            { name = string.Empty; }
            if (this.value == null)
            { this.value = string.Empty; }
        }

        #region ICloneable Members
        /// <summary>
        /// Creates a deep clone of CustomID
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual object Clone()
        {
            CustomID clone = (CustomID)this.MemberwiseClone();
            clone.CloneReferenceMembers();
            return clone;
        }
        /// <summary>
        /// Protected method to clone reference members of CustomID.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        { }
        #endregion
        #region Public Properties

        /// <summary>
        ///  This attribute indicates which preprogrammed level of ID this is associated with. The firmware provides specific ID levels
        /// for use defined as follows:
        /// 0 Job
        /// 1 Fiber 
        /// 5 Equipment
        /// 6 Custom
        /// </summary>
        /// <remarks>
        ///  <p>Unless you are implementing your own equipment communications you will never have to use this class. Please see Opm Overview for more information.</p>
        /// </remarks>
        [DataMember(IsRequired = false)]
        public int Level
        {
            get{ return level;}
            set{level = value;}
        }
        /// <summary>
        ///  This attribute indicates the name of associated with this custom ID.
        /// </summary>
        /// <remarks>
        ///  <p>Unless you are implementing your own equipment communications you will never have to use this class. Please see Opm Overview for more information.</p>
        /// </remarks>
        [DataMember(IsRequired = false)]
        public string Name
        {
            get{ return name;}
            set
            { 
                if(String.IsNullOrEmpty(value))
                    name = string.Empty;
                else
                    name = value;
            }
        }

        /// <summary>
        ///  This attribute indicates the value associated with this custom ID.
        /// </summary>
        /// <remarks>
        ///  <p>Unless you are implementing your own equipment communications you will never have to use this class. Please see Opm Overview for more information.</p>
        /// </remarks>
        [DataMember(IsRequired = false)]
        public string Value
        {
            get{ return value;}
            set
            {
                if (String.IsNullOrEmpty(value))
                    this.value = string.Empty;
                else
                    this.value = value;
            }
        }
        #endregion
    }
}
