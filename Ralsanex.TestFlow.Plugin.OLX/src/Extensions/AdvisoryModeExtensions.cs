/*
 * Decides whether a test record runs in advisory mode, via its measurement mode or its advisor
 * flag.
 */
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Model;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public class AdvisoryModeExtensions
    {
        public bool IsSupportAdvisoryMode(ITestRecord testRecord)
        {
            // Either test alone is enough; a null record throws.
            if(testRecord.Mode == MeasurementType.Advisor || testRecord.UseAdvisor == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
