/*
 * Builds the toolbar under the probe screens as four full-width buttons bound to the commands of a
 * toolbar view model. Three of the commands only set a modal state on the application states
 * subject: identification, result or test configurations. The fourth is the user-preferences
 * command taken from the command factory.
 */
using System.Windows.Input;
using Alnerix.Plugin.Mobile.TestFlow;
using FipApp.States;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.Models;
using Xamarin.Forms;
using Texts = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipMobile.UiNew.Pages
{
    /// <summary>
    /// The commands of the plug-in's toolbar: the identification, the result, the test
    /// configurations and the preferences, each opened as a modal page.
    /// </summary>
    class ToolbarViewModel
    {
        public ToolbarViewModel(ApplicationStatesSubject applicationStates, TestsBinder testsBinder, CommandFactory commandFactory)
        {
            // Each lambda captures the application states subject, so a tap changes the modal
            // state at the moment it happens.
            IdentificationCommand = new Command(() => applicationStates.SetModalState(ModalState.Identification));
            ResultCommand = new Command(() => applicationStates.SetModalState(ModalState.Result));
            TestConfigCommand = new Command(() => applicationStates.SetModalState(ModalState.TestConfig));
            UserPreferencesCommand = commandFactory.GetCommand<TestFlowUserPrefsCommand>();
        }

        public ICommand IdentificationCommand { get; private set; }

        public ICommand ResultCommand { get; private set; }

        public ICommand TestConfigCommand { get; private set; }

        public ICommand UserPreferencesCommand { get; private set; }
    }

    /// <summary>
    /// The buttons of the toolbar below the probe screens.
    /// </summary>
    class TestInfoView : StackLayout, IActivableView
    {
        public TestInfoView(ToolbarViewModel viewModel)
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Padding = new Thickness(5);

            // The order of these calls is the left-to-right order of the buttons, and
            // FillAndExpand in CreateButton shares the row width among them.
            Children.Add(CreateButton(Texts.TitleIdentification, viewModel.IdentificationCommand));
            Children.Add(CreateButton(Texts.Result, viewModel.ResultCommand));
            Children.Add(CreateButton(Texts.TestConfigurations, viewModel.TestConfigCommand));
            Children.Add(CreateButton(Texts.UserPreferences, viewModel.UserPreferencesCommand));
        }

        /// <summary>
        /// Activated only records the last Activate or Deactivate call; the buttons stay usable
        /// either way.
        /// </summary>
        public bool Activated { get; private set; }

        public void Activate()
        {
            Activated = true;
        }

        public void Deactivate()
        {
            Activated = false;
        }

        private static Button CreateButton(string text, ICommand command)
        {
            return new Button { Text = text, Command = command, HorizontalOptions = LayoutOptions.FillAndExpand };
        }
    }
}
