using System;
using System.Runtime.Serialization;
using Ralsanex.Olx.Core.Extentions;
using Ralsanex.Olx.Core.Properties;

namespace Ralsanex.Olx.Core.Models.TestFlow
{
    /// <summary>
    /// A test instance with inputs and expected results.  If a Test has an id
    /// associated with it, identified by the name Id, then that test ID could link to
    /// an OlmDataItem.  The test ID can then be queried.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OlxTest")]
    public class Test : ICloneable
    {
        private Guid testId;
        private TestVerdict verdict;
        private Identification identification;
        private Guid resultId;
        private DateTime? resultDateTime;
        private int? advisorRating;
        private string name = string.Empty; // use Name property

        public Test()
            : base()
        {
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            // The Guid, DateTime? and int? fields are copied by value and the name string is
            // shared. Only Identification needs a separate copy.
            Test result = (Test)this.MemberwiseClone();
            result.CloneReferenceMembers();
            return result;
        }

        protected virtual void CloneReferenceMembers()
        {
            // Runs on the clone, so this replaces the clone's Identification with a copy and
            // leaves the original's untouched.
            if (this.identification != null)
                this.identification = (Identification)this.identification.Clone();
        }

        #endregion

        #region Properties

        [DataMember(IsRequired = false)]
        public Guid TestId
        {
            get { return this.testId; }
            set { this.testId = value; }
        }

        [DataMember(IsRequired = false)]
        public string Name
        {
            get
            {
                // Deserialization skips the field initializer, so the field can be null. The
                // getter repairs it so Name is never null.
                if (name == null)
                    name = string.Empty;

                return name;
            }
            set { name = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        [DataMember(IsRequired = false)]
        public TestVerdict Verdict
        {
            get { return this.verdict; }
            set { this.verdict = value; }
        }

        [DataMember(IsRequired = false)]
        public Identification Identification
        {
            get { return this.identification; }
            set { this.identification = value; }
        }

        /// <summary>
        /// Results Id can be used to find borrowed results.
        /// Note: Test.TestId is a borrow id when results are returned.
        /// </summary>
        [DataMember(IsRequired = false)]
        public Guid ResultId
        {
            get { return this.resultId; }
            set { this.resultId = value; }
        }

        /// <summary>
        /// Date of the latest result permanently stored on box by job, if available.
        /// Times in UTC.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime? ResultDateTime
        {
            get { return this.resultDateTime; }
            set 
            {
                // Null is stored as is, meaning no result date.
                if (value != null)
                {
                    // Local times are rejected rather than converted.
                    if (value.Value.Kind == DateTimeKind.Local)
                        throw new ArgumentException("DateTime must be in UTC.");

                    // Unspecified times are relabelled as UTC without shifting, e.g. 10:00
                    // Unspecified is stored as 10:00 UTC.
                    if (value.Value.Kind == DateTimeKind.Unspecified)
                        value = DateTime.SpecifyKind(value.Value, DateTimeKind.Utc);
                }

                this.resultDateTime = value;
            }
        }

        /// <summary>
        /// From 0 to 100, with
        ///     0 non ideal
        ///     100 is perfect
        /// </summary>
        [DataMember(IsRequired = false)]
        public int? AdvisorRating
        {
            // Null means no rating. Values are stored as given.
            get { return this.advisorRating; }
            set { this.advisorRating = value; }
        }

        #endregion
    }
}
