/*
 * Holds the test and job currently selected in TestFlow and announces changes on the message hub.
 * SetNewTest compares the new test info with the stored one and publishes OnJobSelected and
 * OnJobTestSelected only for what changed.
 */
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
	public class CurrentTest
	{
		public ITestFlowTestHandle TestFlowTestHandle { get; private set; }
		public ITestInfo TestInfo { get; private set; }
		private readonly IMessageHub messageHub;

		public CurrentTest(IMessageHub messageHub)
		{
			this.messageHub = messageHub;
		}

		/// <summary>
		/// The first call always publishes both events, test event first. On later calls, a
		/// matching job ID and test UniqueId publish nothing and keep the old handle. From then on
		/// testInfo must be non-null, because its properties are read.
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
			else
			{
				// The job check comes first, so a job change raises both events, job first; the
				// handle is set together with the test info.
				if (IsJobIsDifferent(TestInfo, testInfo))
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
		}

		private bool IsTestInfoDifferent(ITestInfo testInfoA, ITestInfo testInfoB)
		{
			return !object.Equals(testInfoA.TestProperties.UniqueId, testInfoB.TestProperties.UniqueId);
		}

		private bool IsJobIsDifferent(ITestInfo testInfoA, ITestInfo testInfoB)
		{
			return !object.Equals(testInfoA.JobProperties.JobId, testInfoB.JobProperties.JobId);
		}
	}
}
