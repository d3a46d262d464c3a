namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// A structure that represents test results verdict.
    /// </summary>
    public enum Verdict
    {
        /// <summary>
        /// The test has passed.
        /// </summary>
        Pass = 0,

        /// <summary>
        /// The test has failed.
        /// </summary>
        Fail = 1,

        /// <summary>
        /// Test verdict not applicable.
        /// </summary>
        NA = 2,

        /// <summary>
        /// Verdict is unknown
        /// </summary>
        Unknown = 3,

        /// <summary>
        /// Test verdict is inconclusive, the result needs attention.
        /// </summary>
        Inconclusive = 4,
    }
}
