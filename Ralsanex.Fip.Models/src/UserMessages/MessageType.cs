/*
 * Bit flags for message buttons and answers, which combine into common button sets.
 */
using System;
using Ralsanex.Fip.Resources;


namespace Ralsanex.Fip.Models.UserMessages
{
	[Flags]
	public enum MessageType
	{
		// Flag
		None = 0x00,

		Ok = 0x01,
		Cancel = 0x02,

		Yes = 0x04,	
		No = 0x08,

		DontShowAgain = 0x10,

		Abort = 0x20,
		Retry = 0x40,
		Ignore = 0x80,

		/// <summary>
		/// OkCancel is Ok 0x01 OR Cancel 0x02, which gives 0x03.
		/// </summary>
		OkCancel = Ok | Cancel,
		YesNo = Yes | No,
		YesNoCancel = Yes | No | Cancel,
		AbortRetryIgnore = Abort | Retry | Ignore
	}
}
