/*
 * One manually entered result row: wavelength, value and reference value as text, a verdict, and
 * whether the row may be removed.
 */
using Ralsanex.Opm.Core;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class ManualResult
    {
        public string Wavelength { get; set; }

        public string Value { get; set; }

        public TestVerdict Verdict { get; set; }

        public string ReferenceValue { get; set; }

        public bool CanRemove { get; set; }
    }
}
