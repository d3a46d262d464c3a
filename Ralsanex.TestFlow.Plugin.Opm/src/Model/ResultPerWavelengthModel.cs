/*
 * Display row for one wavelength: its labelled wavelength, a result value with its unit, and
 * separate verdicts for the result and for the value.
 */
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class ResultPerWavelengthModel
    {
        public string WavelengthWithUnit { get; set; }

        public string ResultValue { get; set; }

        public string ResultUnit { get; set; }

        public TestVerdict ResultVerdict { get; set; }

        public TestVerdict ResultValueVerdict { get; set; }
    }
}
