/*
 * Carries a test verdict together with an advisor-mode on/off flag.
 */
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public class AdvisorModeWithVerdict
    {
        public TestVerdict Verdict { get; set; }
        public bool IsAdvisorMode { get; set; }
    }
}
