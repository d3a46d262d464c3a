/*
 * Declares processing of a command with its value, exposing an AckCommandValue and an InError
 * event.
 */
using System;
using Ralsanex.Fip.ApplicationTools;


namespace Ralsanex.Fip.Models.WiFi
{
	public interface ICommandProcessor
	{
		AckCommandValue AckCommandValue
		{
			get;
		}

		event EventHandler InError;

		void ProcessCommand(CommandType commandType, CommandValue commandValue);
	}
}
