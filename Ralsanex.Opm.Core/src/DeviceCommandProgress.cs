using System;
using System.Runtime.Serialization;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// Contains information about the device command progress
    /// </summary>
    [DataContract(Name = "OpmDeviceCommandProgress")]
    public class DeviceCommandProgress : ICloneable
    {
        /// <summary>
        /// The percentage is not range-checked; any int is stored.
        /// </summary>
        private int percentage;
        /// <summary>
        /// Null means no byte count has been set.
        /// </summary>
        private int? numberOfBytes;
        
        /// <summary>
        /// Null until a start time is assigned.
        /// </summary>
        private DateTime? startTime;

        /// <summary>
        /// Empty constructor for serialization purposes
        /// </summary>
        public DeviceCommandProgress() { }

        /// <summary>
        /// Constructor setting a percentage
        /// </summary>
        /// <param name="percentage">The percentage of the device command progress</param>
        public DeviceCommandProgress(int percentage)
        {
            // Only the percentage is set; NumberOfBytes and StartTime stay null.
            this.percentage = percentage;
        }

        #region ICloneable

        /// <summary>
        /// Creates a deep clone of this <see cref="DeviceCommandProgress"/>
        /// </summary>
        /// <returns>A deep clone of this DeviceCommandProgress</returns>
        public virtual object Clone()
        {
            // All fields are value types, so the memberwise copy is already independent.
            // CloneReferenceMembers exists for subclasses with reference fields.
            var clone = (DeviceCommandProgress)MemberwiseClone();
            clone.CloneReferenceMembers(); // create deep clone for the reference members
            return clone;
        }

        /// <summary>
        /// Protected method to clone the reference members of a <see cref="DeviceCommandProgress"/> instance.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
        }

        #endregion ICloneable

        #region Properties

        /// <summary>
        /// The percentage of the device command progress
        /// </summary>
        [DataMember(IsRequired = false)]
        public int Percentage
        {
            get => percentage;
            set => percentage = value;
        }

        /// <summary>
        /// The number of bytes of the device command progress
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? NumberOfBytes
        {
            get => numberOfBytes;
            set => numberOfBytes = value;
        }

        /// <summary>
        /// Time of start
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime? StartTime
        {
            get => startTime;
            set => startTime = value;
        }

        #endregion //Properties
    }
}
