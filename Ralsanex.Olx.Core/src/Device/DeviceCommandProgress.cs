/*
 * Holds a command's progress as a percentage, an optional byte count and an optional start time,
 * in a data contract named OlxDeviceCommandProgress whose three members are all optional. Clone
 * makes a shallow copy, then lets a subclass deep-copy its own reference fields through
 * CloneReferenceMembers.
 */
using System;
using Ralsanex.Olm.Json;
using System.Runtime.Serialization;

namespace Ralsanex.Olx.Core.Device
{
    [DataContract(Name = "OlxDeviceCommandProgress")]
    public class DeviceCommandProgress : ICloneable
    {
        #region Properties

        private int percentage;
        private int? numberOfBytes;
        private DateTime? startTime;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor using default field values.
        /// </summary>
        public DeviceCommandProgress()
        {
        }

        /// <summary>
        /// Constructor that initalises Percentage
        /// </summary>
        public DeviceCommandProgress(int percentage)
        {
            this.percentage = percentage;
        }


        #endregion

        #region ICloneable Members

        public virtual DeviceCommandProgress Clone()
        {
            // MemberwiseClone copies the int and the two nullable value fields by value, so
            // nothing declared here needs a deeper copy.
            DeviceCommandProgress result = (DeviceCommandProgress)this.MemberwiseClone();
            result.CloneReferenceMembers();
            return result;
        }

        /// <summary>
        /// The untyped ICloneable.Clone forwards to the typed virtual Clone, so a subclass override
        /// runs either way.
        /// </summary>
        Object ICloneable.Clone() => Clone();

        /// <summary>
        /// Empty here; an override runs on the new copy, never on the original.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {

        }

        #endregion

        #region Properties

        /// <summary>
        /// Represents the estimated completion percentage of the command.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int Percentage
        {
            get { return percentage; }
            set { percentage = value; }
        }

        [DataMember(IsRequired = false)]
        public int? NumberOfBytes
        {
            get { return numberOfBytes; }
            set { numberOfBytes = value; }
        }

        [DataMember(IsRequired = false)]
        public DateTime? StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }


        #endregion
    }
}
