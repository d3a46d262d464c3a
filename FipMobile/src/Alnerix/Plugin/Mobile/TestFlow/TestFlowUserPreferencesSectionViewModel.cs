/*
 * Adds an Automatic Capture preferences section holding a single picker field for auto-navigation.
 * The picker's value is written to preference storage whenever the field raises PropertyChanged,
 * and it starts from the model's AutoNavigateType.
 */
using System;
using System.Collections.Generic;
using FipMobile.ViewModels;
using FipMobile.ViewModels.ApplicationMenu.ApplicationSettings;
using Ralsanex.Fip.Models.UserPreferences;
using Ralsanex.Fip.Resources.Properties;
using FipMobile.Files.UserPrefs;


namespace Alnerix.Plugin.Mobile.TestFlow
{
    public class TestFlowUserPreferencesSectionViewModel : FactoryRestorableUserPreferencesSectionViewModel
    {
        private readonly IUserPreferencesStorage _userPreferencesStorage;

        public TestFlowUserPreferencesSectionViewModel(UserPreferencesModel userPreferencesModel, IUserPreferencesStorage userPreferencesStorage) : base(userPreferencesModel)
        {
            _userPreferencesStorage = userPreferencesStorage;

            Name = Ralsanex.Fip.Resources.Properties.Fip.Resources.AutomaticCapture;

            Fields = new List<UserPreferencesFieldViewModel>
            {
                CreateAutoNavigateField(userPreferencesModel),
            };
        }

        private UserPreferencesFieldViewModel<int> CreateAutoNavigateField(UserPreferencesModel userPreferencesModel)
        {
            // The picker value is a list index (0 never, 1 always, 2 only on pass) cast to and
            // from AutoNavigateType, so the enum's numeric values must follow this order.
            var autoNavigateField = new UserPreferencesFieldViewModel<int>(0)
            {
                Text = Ralsanex.Fip.Resources.Properties.Fip.Resources.AutoNavigate,
                TextColor = System.Drawing.Color.Black,
                Type = UserPreferencesFieldType.Picker,
                Data = new List<string>
                {
                    Ralsanex.Fip.Resources.Properties.Fip.Resources.NeverNavigate,
                    Ralsanex.Fip.Resources.Properties.Fip.Resources.AlwaysNavigate,
                    Ralsanex.Fip.Resources.Properties.Fip.Resources.OnlyOnPassNavigate
                }
            };

            // The handler runs on any property change of the field, not just Value, and it always
            // writes the current Value.
            autoNavigateField.PropertyChanged += (sender, eventArgs) => 
                _userPreferencesStorage.ChangeAutoNavigateType(autoNavigateField.Value);
            // The handler is attached before this seeding assignment, so if the assignment raises
            // PropertyChanged, the stored value is written back to storage once.
            autoNavigateField.Value = (int)userPreferencesModel.AutoNavigateType;

            return autoNavigateField;
        }
    }
}
