/*
 * Maps a TestFlow Mobile verdict and completion status to an OLX TestVerdict. Only completed tests
 * get a verdict: Pass gives Passed, Fail gives Failed and Inconclusive gives Marginal.
 */
using Ralsanex.Olx.Core.Models;
using TestFlowMobileVerdict= Ralsanex.TestFlowMobile.SDK.Verdict;
using TestFlowMobileCompletionStatus = Ralsanex.TestFlowMobile.SDK.CompletionStatus;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public class TestVerdictConverter
    {
        public TestVerdict ConvertTestVerdict(TestFlowMobileVerdict verdict,
            TestFlowMobileCompletionStatus completionStatus)
        {
            // NotSet is the result for any test that is not completed and for any verdict not
            // handled below.
            TestVerdict convertedVerdict = TestVerdict.NotSet;

            // For example, Pass with a status other than Completed still returns NotSet.
            if (completionStatus == TestFlowMobileCompletionStatus.Completed)
            {
                if (verdict == TestFlowMobileVerdict.Pass)
                {
                    convertedVerdict = TestVerdict.Passed;
                }
                else if (verdict == TestFlowMobileVerdict.Fail)
                {
                    convertedVerdict = TestVerdict.Failed;
                }
                else if (verdict == TestFlowMobileVerdict.Inconclusive)
                {
                    convertedVerdict = TestVerdict.Marginal;
                }
            }

            return convertedVerdict;
        }
    }
}
