namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// A structure that represents test results completion status.
    /// </summary>
    public enum CompletionStatus
    {
        /// <summary>
        /// The test is completed.
        /// </summary>
        Completed = 0,

        /// <summary>
        /// The test is aborted.
        /// </summary>
        Aborted = 1,

        /// <summary>
        /// The test not done.
        /// </summary>
        NotDone = 2,

        /// <summary>
        /// Test in progress
        /// </summary>
        InProgress = 3,

        /// <summary>
        /// Test queued
        /// </summary>
        Queued = 4,

        /// <summary>
        /// Test skipped
        /// </summary>
        Skipped = 5,

        /// <summary>
        /// Test in error
        /// </summary>
        Error = 6,
    }
}
