using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    /// <summary>
    /// Holds the selected test and its handle, and publishes selection events only for what
    /// changed.
    /// </summary>
    public class CurrentTest
    {
        private readonly IMessageHub messageHub;

        public CurrentTest(IMessageHub messageHub)
        {
            this.messageHub = messageHub;
        }

        /// <summary>
        /// The first call publishes test then job selected. A new job publishes job then test. A
        /// new test in the same job publishes only test. An unchanged test publishes nothing. The
        /// handle is set together with the test.
        /// </summary>
        public void SetNewTest(ITestFlowTestHandle testHandle, ITestInfo testInfo)
        {
            if (TestInfo == null)
            {
                TestInfo = testInfo;
                TestFlowTestHandle = testHandle;
                messageHub.Publish(new OnJobTestSelected());
                messageHub.Publish(new OnJobSelected());
            }
            else if (IsJobIsDifferent(TestInfo, testInfo))
            {
                TestInfo = testInfo;
                TestFlowTestHandle = testHandle;
                messageHub.Publish(new OnJobSelected());
                messageHub.Publish(new OnJobTestSelected());
            }
            else if (IsTestInfoDifferent(TestInfo, testInfo))
            {
                TestInfo = testInfo;
                TestFlowTestHandle = testHandle;
                messageHub.Publish(new OnJobTestSelected());
            }
        }

        private bool IsTestInfoDifferent(ITestInfo testInfoA, ITestInfo testInfoB) =>
            !object.Equals(testInfoA.TestProperties.UniqueId, testInfoB.TestProperties.UniqueId);

        private bool IsJobIsDifferent(ITestInfo testInfoA, ITestInfo testInfoB) =>
            !object.Equals(testInfoA.JobProperties.JobId, testInfoB.JobProperties.JobId);

        public ITestFlowTestHandle TestFlowTestHandle { get; private set; }
        public ITestInfo TestInfo { get; private set; }
    }
}
