/*
 * Lets a preferences section reset its values to factory settings.
 */
namespace FipMobile.ViewModels.ApplicationMenu.ApplicationSettings
{
    public interface IRestorableUserPreferencesSectionViewModel
    {
        void RestoreToFactorySettings();
    }
}
