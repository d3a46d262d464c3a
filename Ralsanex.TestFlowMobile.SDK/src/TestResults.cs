namespace Ralsanex.TestFlowMobile.SDK
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A structure that represents test results.
    /// </summary>
    public class TestResults
    {
        /// <summary>
        /// Gets or sets the execution status of the test - valid values NO_DONE, COMPLETED and ABORTED.
        /// </summary>
        public CompletionStatus CompletionStatus
        {
            // Defaults to Completed, the zero value, when never set, so a fresh TestResults reads
            // as completed.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the test files.
        /// </summary>
        public List<TestFile> Files
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the result verdict.
        /// </summary>
        public Verdict Verdict
        {
            // Defaults to Pass, the zero value, when never set; assign Unknown explicitly if no
            // verdict exists yet.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the time the test was acquired in UTC. This value could also be set in TestFlow UI.
        /// </summary>
        public DateTime? AcquisitionUtcTime
        {
            // Nullable, so null marks an acquisition time that has not been set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the unique TFS result identifier associated with this test.
        /// </summary>
        public Guid TfsResultId
        {
            // Stays Guid.Empty until assigned.
            get;
            set;
        }
    }
}
