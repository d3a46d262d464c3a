/*
 * Choices for automatic connection: never, the first detected USB device, or the last one used.
 */
using Ralsanex.Fip.Resources;

namespace Ralsanex.Fip.Models.UserPreferences
{
	public enum AutoConnectType : int
	{
		Never = 0,
		FirstDetectedUsb = 1,
		LastUsed = 2
	}
}
