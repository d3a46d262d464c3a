/*
 * Maps a test-flow verdict onto the OLX TestVerdict. Only a Completed test passes Pass or Fail
 * through; Inconclusive, or any status other than Completed, gives Unknown.
 */
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public class TestVerdictConverter
    {
        public TestVerdict ConvertTestVerdict(Verdict verdict, CompletionStatus completionStatus)
        {
            var convertedVerdict = TestVerdict.Unknown;

            // A Pass whose completion status is anything other than Completed stays Unknown.
            if (completionStatus == CompletionStatus.Completed)
            {
                if (verdict == Verdict.Pass)
                {
                    convertedVerdict = TestVerdict.Pass;
                }
                else if (verdict == Verdict.Fail)
                {
                    convertedVerdict = TestVerdict.Fail;
                }
                else if (verdict == Verdict.Inconclusive)
                {
                    convertedVerdict = TestVerdict.Unknown;
                }
            }

            return convertedVerdict;
        }
    }
}
