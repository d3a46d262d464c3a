/*
 * Maps a measurement state to a test verdict: Pass and PassWithMarginal give Pass;
 * PassWithUnverified, UncheckedFailLt and UncheckedFailGt give Fail; any other state gives
 * Unknown.
 */
using Ralsanex.Kernos;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.Olx.Core
{
    public static class TestVerdictExtensions
    {
        public static TestVerdict ToTestVerdict(this MeasureState measureState)
        {
            switch (measureState)
            {
                case MeasureState.Pass:
                case MeasureState.PassWithMarginal:
                    return TestVerdict.Pass;
                case MeasureState.PassWithUnverified:
                case MeasureState.UncheckedFailLt:
                case MeasureState.UncheckedFailGt:
                    return TestVerdict.Fail;
            }
            return TestVerdict.Unknown;
        }
    }
}
