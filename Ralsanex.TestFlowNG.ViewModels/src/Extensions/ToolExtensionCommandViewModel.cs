/*
 * Wraps an open-tool command for a menu entry, exposing the tool extension's name and menu icon
 * and the command itself. Each property reads through the command on every access.
 */
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Commands;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
	public class ToolExtensionCommandViewModel : BaseViewModel
	{
		private readonly OpenToolExtensionCommand _command;

		public ToolExtensionCommandViewModel(OpenToolExtensionCommand command)
		{
			_command = command;
		}

		public string Name => _command.Extension.Name;
		public object MenuIcon => _command.ToolView.MenuIcon;
		public ICommand Command => _command;
	}
}
