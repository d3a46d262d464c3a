/*
 * Modal page titled with the user-preferences resource string, whose body is a new
 * TestFlowUserPreferencesPage and which closes through the factory's CloseModalPageCommand.
 */
using FipApp.Commands;
using FipMobile.Ui.Pages;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.ViewModels;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    class TestFlowModalUserPreferencesPage : ModalPage
    {
        public TestFlowModalUserPreferencesPage(TestFlowUserPreferencesViewModel testFlowUserPreferencesViewModel, CommandFactory commandFactory, ViewModelFactory viewModelFactory) : 
            base(commandFactory.GetCommand<CloseModalPageCommand>(), Ralsanex.Fip.Resources.Properties.Fip.Resources.UserPreferences, new TestFlowUserPreferencesPage(testFlowUserPreferencesViewModel, viewModelFactory))
        {

        }
    }
}
