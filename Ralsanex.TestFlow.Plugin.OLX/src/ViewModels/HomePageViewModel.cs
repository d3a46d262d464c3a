/*
 * Supplies the home page's overflow menu. A dictionary maps menu texts to commands and is filled
 * at construction with a settings command and a disconnect command taken from the IoC container.
 * Tapping the menu button shows an action sheet of the dictionary keys, and the chosen text is
 * looked up to run its command with a null parameter. Since the visible text is the key, texts
 * must be unique: AddContextMenuCommand keeps the first command for a repeated text and returns
 * false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.OLX.Commands;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
	public class HomePageViewModel : BaseViewModel
	{
		public Dictionary<string, ICommand> ContextMenuItems { get; private set; }
		public ICommand MoreOptionsMenuTapped { get; private set; }

		private readonly ICommand navigateToSettingCommand;
		private readonly ICommand disconnectCommand;

		private readonly ApplicationStates appStates;
		private readonly IDeviceService deviceService;

		public string DisconnectCommandText
		{
			get
			{
				return Resources.Resources.DisconnectFromOX1;
			}
		}

		public string DeviceSettingCommandText
		{
			get
			{
				return Resources.Resources.OX1Setting;
			}
		}

		public HomePageViewModel(ApplicationStates appStates, IDeviceService deviceService, IMessageHub messageHub) : base(messageHub)
		{
			this.appStates = appStates;
			this.deviceService = deviceService;

			ContextMenuItems = new Dictionary<string, ICommand>();

			navigateToSettingCommand = Factory.IocInstance.Get<NavigateToSettingsPageCommand>();
			disconnectCommand = Factory.IocInstance.Get<DisconnectOX1Command>();

			MoreOptionsMenuTapped = new Xamarin.Forms.Command(DisplayMenuOptions);

			SetupContextMenuItems();
		}

		/// <summary>
		/// async void because it is the target of a Xamarin.Forms Command; the caller gets no task,
		/// so exceptions from the sheet or the command are not returned to it.
		/// </summary>
		private async void DisplayMenuOptions()
		{
			string userChoice = string.Empty;

			// The keys are copied into an array because DisplayActionSheet takes its button labels
			// as a string array.
			var listOfCommands = new string[ContextMenuItems.Keys.Count];

			ContextMenuItems.Keys.CopyTo(listOfCommands, 0);

			userChoice = await appStates.GetNavigationPage().DisplayActionSheet(Resources.Resources.OLX, Resources.Resources.Cancel, null, listOfCommands);

			// Cancel returns a label that is not a key and dismissing the sheet returns null, so
			// nothing runs in those cases.
			if (userChoice != null && ContextMenuItems.ContainsKey(userChoice))
				ContextMenuItems[userChoice].Execute(null);
		}

		/// <summary>
		/// Both texts come from resources; if they were equal, only the settings entry would be
		/// kept.
		/// </summary>
		void SetupContextMenuItems()
		{
			AddContextMenuCommand(DeviceSettingCommandText, navigateToSettingCommand);
			AddContextMenuCommand(DisconnectCommandText, disconnectCommand);
		}

		private bool AddContextMenuCommand(string commandText, ICommand command)
		{
			if (ContextMenuItems.ContainsKey(commandText)) return false;

			ContextMenuItems[commandText] = command;
			return true;
		}
	}
}
