/*
 * Plain data holder pairing a wavelength label and a value, both strings, with plain and
 * advisor-mode verdicts.
 */
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
	public class DetailPerWavelengthModel
	{
		public string Wavelength { get; set; }
		public string Value { get; set; }
		public TestVerdict TestVerdict { get; set; }
		public AdvisorModeWithVerdict TestVerdictWithMode { get; set; }
	}
}
