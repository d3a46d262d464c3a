/*
 * Holds one wavelength's result for display: the value as text with its unit, the verdict (also
 * available paired with advisor mode), a title, and the minimum and maximum thresholds as text.
 */
using Ralsanex.Kernos;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public class DetailPerWavelengthModel
    {
        public string Wavelength { get; set; }
        public string Value { get; set; }
        public Unit Unit { get; set; }
        public TestVerdict TestVerdict { get; set; }
        public AdvisorModeWithVerdict TestVerdictWithMode { get; set; }
        public string Title { get; set; }
        public string MinThreshold { get; set; }
        public string MaxThreshold { get; set; }
    }
}
