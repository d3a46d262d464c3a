/*
 * User-preferences view model for the test flow that keeps the base sections and appends one more,
 * resolved from the view-model factory.
 */
using Alnerix.Plugin.Mobile.TestFlow;
using FipMobile.Files.UserPrefs;
using FipMobile.FipApplicationSettings;
using FipMobile.ViewModels;
using FipMobile.ViewModels.ApplicationMenu.ApplicationSettings;
using Ralsanex.Fip.Models.Files;
using Ralsanex.Fip.Models.UserPreferences;
using Ralsanex.Fip.Resources.Properties;
using Ralsanex.Fip.ViewModels.ViewModels;
using Ralsanex.Fip.ViewModels.ViewModels.Report;
using Ralsanex.Mvvm;


namespace Alnerix.Plugin.Mobile.TestFlow
{
    public class TestFlowUserPreferencesViewModel : UserPreferencesViewModel
    {
        private readonly ViewModelFactory _viewModelFactory;
        
        public TestFlowUserPreferencesViewModel(UserPreferencesModel userPreferencesModel, ViewModelFactory viewModelFactory) : base(userPreferencesModel)
        {
            _viewModelFactory = viewModelFactory;
        }

        public override void CreateSections()
        {
            // The base sections are built first, so the test-flow section always ends up last.
            base.CreateSections();

            Sections.Add(_viewModelFactory.Get<TestFlowUserPreferencesSectionViewModel>());
        }
    }
}
