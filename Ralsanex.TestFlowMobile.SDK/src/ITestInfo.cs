namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// An interface implemented by TestFlow and exposed to extensions.
    /// </summary>
    public interface ITestInfo
    {
        /// <summary>
        /// Gets the Job Properties with all relevant Job-related data
        /// </summary>
        JobProperties JobProperties { get; }

        /// <summary>
        /// Gets the test with all relevant test-related data.
        /// </summary>
        TestProperties TestProperties { get; }

        /// <summary>
        /// Gets the Workspace path that was allocated by TestFlow for this testInfo.
        /// </summary>
        string WorkspacePath { get; }
    }
}
