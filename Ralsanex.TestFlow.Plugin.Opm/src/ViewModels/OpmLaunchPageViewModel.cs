/*
 * Drives the OPM launch page's connection state and its "more options" action sheet. Hub messages
 * about connection and session closing are handled on the UI thread. They set IsConnected and
 * DeviceName and fill or clear ContextMenuItems. Tapping more options lists the dictionary keys in
 * an action sheet and runs the chosen command.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    using Commands;
    using Easy.MessageHub;
    using Ralsanex.Mvvm;
    using Ralsanex.Opm.BleDeviceApi;
    using Navigation;
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using ViewModels.Base;
    using Xamarin.Forms;

    public class OpmLaunchPageViewModel : Base.BaseViewModel
    {
        private readonly ICommand disconnectCommand;
        private readonly ICommand settingCommand;
        private readonly ApplicationStates appStates;

        public bool IsConnected
        {
            get =>  Get<bool>();
            private set => Set(value);
        }

        /// <summary>
        /// Keys are the texts shown in the action sheet, and values are the commands run when a
        /// text is picked.
        /// </summary>
        public Dictionary<string, ICommand> ContextMenuItems { get; private set; }
        public ICommand MoreOptionsMenuTapped { get; private set; }

        public string DeviceName { get; private set; }
        /// <summary>
        /// This text is evaluated when used, so the menu key holds whatever DeviceName was when
        /// SetupContextMenuItems ran.
        /// </summary>
        public string DisconnectCommandText => Resources.Resources.DisconnectFromPx1 + DeviceName;
        public string SettingCommandText => Resources.Resources.PX1Setting;

        public OpmLaunchPageViewModel(
            ApplicationStates appStates,
            IMessageHub messageHub) : base(messageHub)
        {
            this.appStates = appStates;
            DeviceName = string.Empty;
            ContextMenuItems = new Dictionary<string, ICommand>();
            IsConnected = false;
            // Both commands are resolved once here and reused for every later connection.
            disconnectCommand = Opm.Factory.IocInstance.Get<DisconnectPx1Command>();
            settingCommand = Opm.Factory.IocInstance.Get<SettingPx1Command>();
            MoreOptionsMenuTapped = new Command(DisplayMenuOptions);

            Subscribe<OpmDeviceConnectionCompleted>(OnDeviceConnectionCompleted);
            Subscribe<OpmDeviceSessionClosed>(OnDeviceSessionClosed);
        }

        private void OnDeviceConnectionCompleted(OpmDeviceConnectionCompleted e)
        {
            // The update is marshalled to the UI thread because it changes bound properties and
            // the dictionary that DisplayMenuOptions reads.
            TaskRunner.Current.RunOnUiThread(() =>
                        {
                            if (e.Connected)
                            {
                                // DeviceName is set before the menu is built so the disconnect key
                                // contains the new name. A failed connection leaves the name and
                                // menu as they were.
                                DeviceName = e.OpmDevice.Name;
                                SetupContextMenuItems();
                            }

                            IsConnected = e.Connected;

                        });
        }

        private void OnDeviceSessionClosed(OpmDeviceSessionClosed e)
        {
            TaskRunner.Current.RunOnUiThread(() =>
            {
                // Clearing the menu lets the next connection add its entries again, since
                // AddContextMenuCommand skips keys that already exist.
                ContextMenuItems.Clear();
                DeviceName = string.Empty;
                IsConnected = false;
            });
        }

        private async void DisplayMenuOptions()
        {
            // The keys are copied into an array to pass as the action sheet's button list.
            var keys = new string[ContextMenuItems.Keys.Count];
            ContextMenuItems.Keys.CopyTo(keys, 0);
            var selection = await appStates.GetNavigationPage().DisplayActionSheet(Resources.Resources.OpticalPowerExpert, Resources.Resources.Cancel, null, keys);
            // A dismissed sheet, or the cancel text, matches no key, so nothing runs.
            if (selection != null && ContextMenuItems.ContainsKey(selection))
            {
                ContextMenuItems[selection].Execute(null);
            }
        }

        private void SetupContextMenuItems()
        {
            AddContextMenuCommand(SettingCommandText, settingCommand);
            AddContextMenuCommand(DisconnectCommandText, disconnectCommand);
        }

        private bool AddContextMenuCommand(string commandText, ICommand command)
        {
            // A duplicate text leaves the existing command in place and returns false.
            if (ContextMenuItems.ContainsKey(commandText)) return false;

            ContextMenuItems[commandText] = command;
            return true;
        }
    }
}
