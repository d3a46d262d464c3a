namespace Ralsanex.Opm.Core
{
	/// <summary>
	/// Success is 0x00 here, whereas the result command response state uses 0x01 for success.
	/// </summary>
	public enum DataErrorCode
	{
		Success                 = 0x00,
		NullOrEmptyCommand      = 0x01, // The command data is empty
		UnsupportedCommand      = 0x02, // Command not supported with requested Control Point
		InvalidCommandArgs      = 0x03, // One or more arguments to the command are out of range
		InvalidFormat           = 0x04,
		InvalidId               = 0x05,
		UnexpectedError         = 0x06,
	}
}
