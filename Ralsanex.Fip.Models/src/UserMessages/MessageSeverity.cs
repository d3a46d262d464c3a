/*
 * Lists how serious a user message is, from information up to warning.
 */
using Ralsanex.Fip.Resources;


namespace Ralsanex.Fip.Models.UserMessages
{
	public enum MessageSeverity
	{
		Information, Error, Question, Warning
	}
}
