/*
 * Drives the app's side menu: it shows the signed-in user's name and account, a sign-in or
 * sign-out label, navigation commands, and one command per extension that offers a tool view. The
 * constructor fills the user fields first, then builds the fixed navigation commands from the
 * CommandFactory. It collects the extension commands on a background thread and publishes them on
 * the UI thread. It then subscribes to the login registry and login model so that RefreshUser
 * reruns whenever the login state changes. Because RefreshUser runs before those subscriptions
 * exist, the menu already holds current values when it is first bound.
 */
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNG.ViewModels.Login;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralsanex.TestFlowNG.ViewModels
{
    /// <summary>
    /// Exposes menu text and commands for binding; the mutable values raise change notifications
    /// through ChangeProperty using the Property* name constants.
    /// </summary>
    public class SideMenuViewModel : BaseViewModel
    {
        private readonly LoginRegistry _loginRegistry;
        private readonly LoginModel _loginModel;
        private readonly CommandFactory _commandFactory;

        public static readonly string PropertyUserAccount = "UserAccount";
        public static readonly string PropertyUserName = "UserName";
        public static readonly string PropertySignOut = "SignOut";
        public static readonly string PropertyDisplayInJobs = "DisplayInJobs";
        public static readonly string PropertyOpenOffJobCommands = "OpenOffJobCommands";
        
        private string _userAccount;
        private string _userName;
        private string _signOut;
        private ICommand _displayInJobs;
        private ObservableCollection<ToolExtensionCommandViewModel> _openOffJobCommands;

        /// <summary>
        /// Fills the user fields before any handler is attached, so the menu starts out populated
        /// even if no login event ever fires.
        /// </summary>
        public SideMenuViewModel(CommandFactory commandFactory, LoginRegistry loginRegistry, LoginModel loginModel, TestExtensionContainer extensionContainer)
        {
            _commandFactory = commandFactory;

            _loginRegistry = loginRegistry;
            _loginModel = loginModel;
            RefreshUser();
            
            DisplaySupportPage = commandFactory.GetPushPageCommand(ApplicationStates.Page.Support);
            DisplaySettingsPage = commandFactory.GetPushPageCommand(ApplicationStates.Page.Settings);
            DisplayInJobs = _commandFactory.GetPushPageCommand(ApplicationStates.Page.JobList);
            SignOutClicked = commandFactory.Get<SignoutCommand>();

            // Filled only inside the background callback and read only afterwards in the UI-thread
            // callback that it schedules; OpenOffJobCommands stays null until that callback runs.
            var offJobItems = new List<ToolExtensionCommandViewModel>();
            TaskRunner.Current.RunNotOnUiThread(() =>
                {
                    foreach (var extension in extensionContainer.GetExtensionsByFeature(SupportedFeature.ToolView))
                    {
                        offJobItems.Add(new ToolExtensionCommandViewModel(commandFactory.GetOpenOffJobExtensionCommand(extension)));
                    }

                    // Assigning the property on the UI thread keeps the change notification on the
                    // thread that bound views use. The ObservableCollection constructor copies the
                    // list it is given.
                    TaskRunner.Current.RunOnUiThread(()
                    => OpenOffJobCommands = new ObservableCollection<ToolExtensionCommandViewModel>(offJobItems));
                }
            );
            
            _loginRegistry.PropertyChanged += LoginRegistryOnPropertyChanged;
            _loginModel.PropertyChanged += LoginModelOnChanged;
        }

        /// <summary>
        /// Reacts to every property change on the login model, whatever its name.
        /// </summary>
        private void LoginModelOnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RefreshUser();
        }

        public ICommand DisplayInJobs
        {
            get { return _displayInJobs; }
            private set { ChangeProperty(PropertyDisplayInJobs, value, ref _displayInJobs); }
        }

        /// <summary>
        /// Replaced as a whole rather than edited in place, so views rebind through the property
        /// change notification instead of collection events.
        /// </summary>
        public ObservableCollection<ToolExtensionCommandViewModel> OpenOffJobCommands
        {
            get { return _openOffJobCommands; }
            private set { ChangeProperty(PropertyOpenOffJobCommands, value, ref _openOffJobCommands); }
        }

        public ICommand DisplaySupportPage { get; private set; }
        public ICommand DisplaySettingsPage { get; private set; }
        public ICommand SignOutClicked { get; private set; }
        
        /// <summary>
        /// TestFlow, Settings, Support, InJob and OffJob are fixed resource texts with no setter
        /// and no change notification.
        /// </summary>
        public string TestFlow
        {
            get { return ResourceTestFlowMobile.SIDEMENU_TESTFLOW; }
        }
        
        public string UserAccount
        {
            get { return _userAccount; }
            private set { ChangeProperty(PropertyUserAccount, value, ref _userAccount); }
        }
        
        public string UserName
        {
            get { return _userName; }
            private set { ChangeProperty(PropertyUserName, value, ref _userName); }
        }

        public string Settings
        {
            get { return ResourceTestFlowMobile.SIDEMENU_SETTINGS; }
        }

        public string Support
        {
            get { return ResourceTestFlowMobile.SIDEMENU_SUPPORT; }
        }
        public string SignOut
        {
            get { return _signOut; }
            private set { ChangeProperty(PropertySignOut, value, ref _signOut); }
        }

        public string InJob
        {
            get { return ResourceTestFlowMobile.GENERAL_JOBS; }
        }

        public string OffJob
        {
            get { return ResourceTestFlowMobile.SIDE_MENU_OFFJOB; }
        }

        /// <summary>
        /// Only the update-count property triggers a refresh; other registry changes are ignored
        /// here.
        /// </summary>
        private void LoginRegistryOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == LoginRegistry.PropertyUpateCount)
                RefreshUser();
        }

        /// <summary>
        /// Copies the name and account from the registry first. If the login model reports no
        /// logged-in user, it overwrites them with the "none" text and an empty account and offers
        /// sign-in. Otherwise the registry values stay and the label offers sign-out.
        /// </summary>
        public void RefreshUser()
        {
            UserName = _loginRegistry.UserName;
            UserAccount = _loginRegistry.UserAccount;

            if (!_loginModel.GetLoggedIn(false))
            {
                UserName = ResourceTestFlowMobile.SIDEMENU_NONE;
                UserAccount = string.Empty;
                SignOut = ResourceTestFlowMobile.SIDEMENU_SIGNIN;
            }
            else
            {
                SignOut = ResourceTestFlowMobile.SIDEMENU_SIGNOUT;
            }
        }
    }
}
