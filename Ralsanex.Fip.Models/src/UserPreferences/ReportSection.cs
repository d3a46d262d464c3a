using System;

namespace Ralsanex.Fip.Models.UserPreferences
{
	/// <summary>
	/// Sections combine as bits; for example Results | Graphic = 8 + 32 = 40.
	/// </summary>
	[Flags]
	public enum ReportSection
	{
		GeneralInformation = 1, // 0b00000000000001
		Locations = 2, // 0b00000000000010
		Identifiers = 4, // 0b00000000000100
		Results = 8, // 0b00000000001000
		OpmResults = 16, // 0b00000000010000
		Graphic = 32, // 0b00000000100000
		TestParameters = 64, // 0b00000001000000
		/// <summary>
		/// All is the sum of every section, 1 + 2 + 4 + 8 + 16 + 32 + 64 = 127; a new section must
		/// be added to it.
		/// </summary>
		All = 127 // 0b00000001111111
	}
}
