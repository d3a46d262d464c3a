/*
 * Settings-style table built once in the constructor: it has the view model create its sections,
 * then adds one table section per section view model, in order.
 */
using Alnerix.Plugin.Mobile.TestFlow;
using FipMobile.Ui.Views;
using Ralsanex.Fip.ViewModels.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    class TestFlowUserPreferencesPage : TableView
    {
        public TestFlowUserPreferencesPage(TestFlowUserPreferencesViewModel userPreferencesViewModel, ViewModelFactory viewModelFactory)
        {
            HasUnevenRows = true;
            Intent = TableIntent.Settings;
            Root = new TableRoot();
            // Sections must be created before they are enumerated; the test-flow override appends
            // its own section during this call.
            userPreferencesViewModel.CreateSections();

            foreach (var userPreferencesSectionViewModel in userPreferencesViewModel.Sections)
            {
                var userPreferenceSection = new UserPreferencesSection(userPreferencesSectionViewModel, userPreferencesViewModel.IsSmallScreenWidth);
                Root.Add(userPreferenceSection.GetTableSection());
            }
        }
    }
}
