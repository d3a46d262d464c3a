using Ralsanex.Fip.Resources;

namespace Ralsanex.Fip.Models.UserPreferences
{
	/// <summary>
	/// Explicit int values keep stored preferences mapping to the same tip type.
	/// </summary>
	public enum MfConnectorTipType : int
	{
		MicrometricTip = 0,
		ThreeStepTriggerTip = 1,
		ThreeStepTransceiverTip = 2
	}
}
