namespace Ralsanex.TestFlowMobile.SDK
{
    using System.Collections.Generic;

    /// <summary>
    /// An interface implemented by TestFlow and exposed to test extensions.
    /// </summary>
    public interface ITestFlowTestHandle : ITestFlowViewHandle
    {
        /// <summary>
        /// Navigates to the previous test if one exists.
        /// </summary>
        /// <returns>True if the navigation has succeeded; otherwise, false.</returns>
        bool GoToPreviousTest();

        /// <summary>
        /// Navigates to the next test if one exists.
        /// </summary>
        /// <returns>True if the navigation has succeeded; otherwise, false.</returns>
        bool GoToNextTest();

        /// <summary>
        /// Begins test properties update as part of a (DB) transaction.
        /// </summary>
        /// <param name="testInfo">The test info.</param>
        /// <returns>Instance of ITestTransaction</returns>
        ITestTransaction BeginTestTransaction(ITestInfo testInfo);

        /// <summary>
        /// Sets the attention request for the specified test.
        /// </summary>
        /// <param name="testInfo">The test info.</param>
        void SetAttentionRequest(ITestInfo testInfo);

        /// <summary>
        /// Returns a collection (IList) [enumerator] over tests in this Job.
        /// </summary>
        /// <returns>Enumerator of Test Properties.</returns>
        IEnumerator<ITestInfo> GetTestsEnumerator();
    }
}
