/*
 * Adds a factory reset to a preferences section by asking each of its fields to restore its
 * factory value. Generic fields whose CanResetValue is off keep their current value.
 */
using Ralsanex.Fip.Models.UserPreferences;

namespace FipMobile.ViewModels.ApplicationMenu.ApplicationSettings
{
    public class FactoryRestorableUserPreferencesSectionViewModel : UserPreferencesSectionViewModel, IRestorableUserPreferencesSectionViewModel
    {
        public FactoryRestorableUserPreferencesSectionViewModel(UserPreferencesModel userPreferencesModel)
            : base(userPreferencesModel)
        {
        }

        public virtual void RestoreToFactorySettings()
        {
            foreach (var userPreferencesField in Fields)
            {
                userPreferencesField.RestoreToFactoryValue();
            }
        }
    }
}
