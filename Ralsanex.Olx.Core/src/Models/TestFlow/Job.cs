/*
 * Holds one job as a serializable data contract made of a Guid, a name, identifiers, tests and
 * input files. Clone copies the object memberwise and then gives the copy its own clones of the
 * three collections. Consolidate moves the job id identifier into Name and removes job id and due
 * date entries, both at job level and in each test's identification. Getters repair null fields on
 * read, and the collection setters reject null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ralsanex.Olx.Core.Extentions;
using Ralsanex.Olx.Core.Properties;

namespace Ralsanex.Olx.Core.Models.TestFlow
{
    /// <summary>
    /// A series of tests and associated input files. A job when featured in a profile will represent a task to perform.
    /// Other identifier information featured at a "Job" level in Ralsanex
    /// should go in the "Identifiers" collection.
    /// </summary>
    /// <remarks>
    /// Well known "Identifiers" name/value pairs that should be present in Olx include:
    /// 	-	Name                                                   Code
    ///     -	Job Id                                                 JobId
    ///     -	Company                                                Company
    ///     -	Customer                                               Customer
    ///     -	Operator A                                             OperatorA
    ///     -	Operator B                                             OperatorB
    ///     -	Location A                                             LocationA
    ///     -	Location B                                             LocationB
    ///     -	Comments                                               Comments
    /// </remarks>
    [Serializable]
    [DataContract(Name = "OlxJob")]
    public class Job : ICloneable
    {
        /// <summary>
        /// Consolidate matches these names ordinally and ignoring case, and it reads only JobId and
        /// DueDate.
        /// </summary>
        public static class WellKnownIdentifiers
        {
            public static readonly string JobId = "JobId";
            public static readonly string DueDate = "Due Date";
            public static readonly string Company = "Company";
            public static readonly string Customer = "Customer";
            public static readonly string OperatorA = "Operator A";
            public static readonly string OperatorB = "Operator B";
            public static readonly string LocationA = "Location A";
            public static readonly string LocationB = "Location B";
            public static readonly string Comments = "Comments";
        }

        private Guid jobId;
        private OptionalIdCollection identifiers;
        private TestCollection tests;
        private InputFileCollection inputFiles;
        private string name = string.Empty; // use Name property

        public Job()
            : base()
        {
            this.identifiers = new OptionalIdCollection();
            this.tests = new TestCollection();
            this.inputFiles = new InputFileCollection();
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            // MemberwiseClone copies field references, so the copy shares this job's collections
            // until CloneReferenceMembers runs on it.
            Job result = (Job)this.MemberwiseClone();
            result.CloneReferenceMembers();
            return result;
        }

        /// <summary>
        /// Runs on the new copy, so this refers to the clone. Each non-null collection field is
        /// replaced by a clone of itself, and null fields stay null.
        /// </summary>
        protected virtual void CloneReferenceMembers()
        {
            if (this.identifiers != null)
                this.identifiers = (OptionalIdCollection)this.identifiers.Clone();

            if (this.tests != null)
                this.tests = (TestCollection)this.tests.Clone();

            if (this.inputFiles != null)
                this.inputFiles = (InputFileCollection)this.inputFiles.Clone();
        }

        #endregion

        /// <summary>
        /// Moves the job id identifier into the job name and drops the due date identifier,
        /// both at job level and in the identification of every test.
        /// </summary>
        public void Consolidate()
        {
            // The field is passed instead of the Identifiers property; a null list is skipped
            // inside ConsolidateIdentifiers.
            ConsolidateIdentifiers(this.identifiers);

            // Reading Tests creates an empty collection if the field is null, and tests without
            // identification are skipped.
            foreach (Test test in this.Tests)
            {
                if (test.Identification != null)
                    ConsolidateIdentifiers(test.Identification.Identifiers);
            }
        }

        private void ConsolidateIdentifiers(IList<OptionalId> idList)
        {
            if (idList == null)
                return;

            // Example: [JobId=A12, Due Date=x, Customer=C] sets Name to A12 and leaves
            // [Customer=C]. If several entries match JobId, the last one sets Name.
            int index = 0;
            while (index < idList.Count)
            {
                OptionalId optionId = idList[index];
                bool isJobId = string.Equals(WellKnownIdentifiers.JobId, optionId.Name, StringComparison.OrdinalIgnoreCase);
                bool isDueDate = !isJobId && string.Equals(WellKnownIdentifiers.DueDate, optionId.Name, StringComparison.OrdinalIgnoreCase);

                // A null or empty value leaves Name as the empty string through its setter.
                if (isJobId)
                    this.Name = optionId.Value;

                // The index only advances when nothing is removed, because RemoveAt shifts the
                // next entry into the current slot.
                if (isJobId || isDueDate)
                    idList.RemoveAt(index);
                else
                    index++;
            }
        }

        #region Properties

       
        [DataMember(IsRequired = false)]
        public Guid JobId
        {
            get { return this.jobId; }
            set { this.jobId = value; }
        }

        [DataMember(IsRequired = false)]
        public string Name
        {
            get
            {
                // The field can be null after data contract deserialization, which runs neither
                // constructors nor field initializers, so it is repaired here.
                if (name == null)
                    name = string.Empty;

                return name;
            }
            set { name = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        [DataMember(IsRequired = false)]
        public OptionalIdCollection Identifiers
        {
            // Unlike Tests and InputFiles, this getter does not create a missing collection, so it
            // can return null after deserialization.
            get { return identifiers; }
            // Null throws ArgumentNullException, as in the Tests and InputFiles setters.
            set { identifiers = value ?? throw new ArgumentNullException(); }
        }

        [DataMember(IsRequired = false)]
        public TestCollection Tests
        {
            get
            {
                if (tests == null)
                    tests = new TestCollection();

                return tests;
            }
            set { tests = value ?? throw new ArgumentNullException(); }
        }

        [DataMember(IsRequired = false)]
        public InputFileCollection InputFiles
        {
            get
            {
                if (inputFiles == null)
                    inputFiles = new InputFileCollection();

                return inputFiles;
            }
            set { inputFiles = value ?? throw new ArgumentNullException(); }
        }

        #endregion
    }
}
