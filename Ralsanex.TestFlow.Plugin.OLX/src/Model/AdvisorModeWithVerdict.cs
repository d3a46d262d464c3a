/*
 * Pairs a test verdict with a flag for advisor mode.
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
