/*
 * Provides the home page's overflow menu. Two commands resolved from the IoC container are
 * registered under their localized labels, and tapping the menu shows an action sheet listing
 * those labels. The command whose label was picked is executed; cancelling or dismissing runs
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.OLX.Commands;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class HomePageViewModel : BaseViewModel
    {
        public Dictionary<string, ICommand> ContextMenuItems { get; private set; }
        public ICommand MoreOptionsMenuTapped { get; private set; }
        private readonly ICommand navigateToSettingCommand;
        private readonly ICommand disconnectCommand;

        public string DisconnectCommandText => Resources.Resources.DisconnectFromOX1;
        public string DeviceSettingCommandText => Resources.Resources.OX1Setting;

        private readonly ApplicationStates appStates;
        private readonly IDeviceService deviceService;

        public HomePageViewModel(ApplicationStates appStates, IDeviceService deviceService, IMessageHub messageHub) : base(messageHub)
        {
            this.appStates = appStates;
            this.deviceService = deviceService;
            ContextMenuItems = new Dictionary<string, ICommand>();

            navigateToSettingCommand = Factory.IocInstance.Get<NavigateToSettingsPageCommand>();
            disconnectCommand = Factory.IocInstance.Get<DisconnectOX1Command>();
            MoreOptionsMenuTapped = new Command(DisplayMenuOptions);
            SetupContextMenuItems();
        }

        async void DisplayMenuOptions()
        {
            string text = string.Empty;

            // The keys are copied into an array because DisplayActionSheet takes the button labels
            // as a string array; their order follows the dictionary's enumeration.
            var itemDict = new string[ContextMenuItems.Keys.Count];
            ContextMenuItems.Keys.CopyTo(itemDict, 0);

            // Cancel is the cancel button label and no destructive button is shown.
            text = await appStates.GetNavigationPage().DisplayActionSheet(
                   Resources.Resources.OLX,
                   Resources.Resources.Cancel,
                   null, itemDict);

            // Text is null or the cancel label when nothing was picked; the ContainsKey check
            // skips both before any command runs.
            if (text != null && ContextMenuItems.ContainsKey(text))
            {
                ContextMenuItems[text].Execute(null);
            }
        }

        void SetupContextMenuItems()
        {
            AddContextMenuCommand(DeviceSettingCommandText, navigateToSettingCommand);
            AddContextMenuCommand(DisconnectCommandText, disconnectCommand);
        }

        /// <summary>
        /// The first registration wins: a label already present is not replaced and false is
        /// returned, so two commands with the same localized text would leave only the first.
        /// </summary>
        bool AddContextMenuCommand(string commandText, ICommand command)
        {
            if (ContextMenuItems.ContainsKey(commandText))
            {
                return false;
            }

            ContextMenuItems[commandText] = command;
            return true;
        }
    }
}
