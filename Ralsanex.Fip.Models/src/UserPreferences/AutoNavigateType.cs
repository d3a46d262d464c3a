/*
 * Choices for automatic navigation: never, always, or only on a passing result.
 */
using Ralsanex.Fip.Resources;


namespace Ralsanex.Fip.Models.UserPreferences
{
	public enum AutoNavigateType : int
	{
		Never = 0,
		Always = 1,
		OnlyOnPass = 2
	}
}
