namespace Ralsanex.TestFlowMobile.SDK
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// JOB take over: Structure that represents a Job link between TestFlow and 3rd Party (ownership taken over to 3rd Party).
	/// </summary>
	public sealed class JobProperties
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="JobProperties" /> class.
        /// </summary>
        /// <param name="jobId">Unique identifier of the Job. NOTE: This identifier will be used to identify the Job in 3rd Party systems.</param>
        /// <param name="identifiers">Pairs of (string) Key, (string) Value in which allows for the 3rd Party to insert additional identifiers that will be included (read and updated)
        /// for the Job in TestFlow and TMaaS-FMS. NOTE: The additional Identifier pairs are not supposted to be used to identify (differentiate) the Job by the 3rd Party.
        /// It's responsibility of the 3rd party to (i) store generated Jobs, (ii) use the identifiers supplied by TestFlow (iii) use Job identifier to lookup the matching Job that was previously stored.
        /// </param>
        /// <param name="dueDate">Due Date for the Job.</param>
        public JobProperties(
            Guid jobId,
            List<KeyValuePair<string, string>> identifiers,
            DateTime dueDate)
        {
            // Job unique ID
            this.JobId = jobId;

            // Pairs of (string) Key, (string value) of Identifier describing the Job by 3rd Partty that will be stored in TestFlow DB
            this.Identifiers = identifiers;

            // Due Date for the Job
            this.DueDate = dueDate;
        }

        /// <summary>
        /// Gets Unique identifier of the Job. NOTE: Must not change.
        /// </summary>
        public Guid JobId
		{
			// The setter is private, so the id given to the constructor is fixed for the life of
			// the object; the JobId is the key a third party uses to look up its stored job.
			get;
			private set;
		}

        /// <summary>
        /// Pairs of (string) Key, (string value) of 3rd Partty Identifiers that will be updated in TestFlow DB along with their values.
        /// </summary>
        public List<KeyValuePair<string, string>> Identifiers
		{
			// Only the reference is private to set: the constructor stores the caller's list as
			// given, so adding or removing pairs through either reference changes the same list,
			// and null is accepted.
			get;
			private set;
		}

        /// <summary>
        /// Gets DUE DATE of the Job.
        /// </summary>
        public DateTime DueDate
        {
            // Unlike JobId and Identifiers, the due date stays publicly settable after
            // construction.
            get;
            set;
        }
    }
}
