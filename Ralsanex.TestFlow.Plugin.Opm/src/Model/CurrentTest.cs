/*
 * Holds the test handle and test info of the test in progress, and replaces both together through
 * SetNewTest.
 */
using Easy.MessageHub;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class CurrentTest
    {
        private readonly IMessageHub messageHub;

        public CurrentTest(IMessageHub messageHub)
        {
            this.messageHub = messageHub;
        }

        public ITestFlowTestHandle TestFlowTestHandle { get; private set; }

        public ITestInfo TestInfo { get; private set; }

        /// <summary>
        /// Compares the two tests by TestProperties.UniqueId through static Equals, so two null ids
        /// count as the same test.
        /// </summary>
        private static bool IsTestInfoDifferent(ITestInfo testInfoA, ITestInfo testInfoB)
        {
            return !Equals(testInfoA.TestProperties.UniqueId, testInfoB.TestProperties.UniqueId);
        }

        /// <summary>
        /// Makes the same comparison on JobProperties.JobId, so two tests under one job id give
        /// false.
        /// </summary>
        private static bool IsJobIsDifferent(ITestInfo testInfoA, ITestInfo testInfoB)
        {
            return !Equals(testInfoA.JobProperties.JobId, testInfoB.JobProperties.JobId);
        }

        public void SetNewTest(ITestFlowTestHandle testHandle, ITestInfo testInfo)
        {
            // A null argument of either kind leaves both properties unchanged, so the handle and
            // the info stay a matched pair.
            if (testInfo != null && testHandle != null)
            {
                // The handle and TestInfo are both updated on every call.
                TestFlowTestHandle = testHandle;

                TestInfo = testInfo;
            }
        }
    }
}
