/*
 * Translates a probe measurement verdict into the host SDK's verdict type through one extension
 * method on the probe enum.
 */
using FipApp.TestFlow;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.TestFlowMobile.SDK;
using System;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    static class TestFlowExtensions
    {
        /// <summary>
        /// Maps probe verdicts onto host verdicts; any value not listed, including future ones,
        /// becomes NotSet.
        /// </summary>
        public static Ralsanex.TestFlowMobile.SDK.Verdict Convert(this Ralsanex.Fip.Models.Measures.Verdict verdict)
        {
            // Each listed probe value maps to the SDK value of the same name; for example, the
            // probe's Pass returns the SDK's Pass.
            switch (verdict)
            {
                case Ralsanex.Fip.Models.Measures.Verdict.Fail:
                    return Ralsanex.TestFlowMobile.SDK.Verdict.Fail;
                case Ralsanex.Fip.Models.Measures.Verdict.Pass:
                    return Ralsanex.TestFlowMobile.SDK.Verdict.Pass;
                case Ralsanex.Fip.Models.Measures.Verdict.Inconclusive:
                    return Ralsanex.TestFlowMobile.SDK.Verdict.Inconclusive;
                // Any other probe value, including one added to the enum later, returns the SDK's
                // Unknown instead of throwing.
                default:
                    return Ralsanex.TestFlowMobile.SDK.Verdict.Unknown;
            }
        }
    }
}
