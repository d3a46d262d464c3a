using Ralsanex.Fip.Models;
using Ralsanex.Fip.Models.UserPreferences;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.Controllers;
using Ralsanex.Fip.ViewModels.Services;
using Ralsanex.Mvvm;

namespace Fip.App
{
    /// <summary>
    /// The FIP application over the API container: Initialize loads the user preferences, Start
    /// resumes the live video of a connected probe and Pause stops it.
    /// </summary>
    public class FipApplication
    {
        public FipApplication(IIoc container, BindingOverrides overrides)
        {
            Container = container;
        }

        public IIoc Container { get; private set; }

        public void Initialize()
        {
            Container.Get<IUserPreferencesStorage>().Load(Container.Get<UserPreferencesModel>());
            // A capture the probe asks for goes to the capture command as one asked by the probe.
            Container.Get<IFipDevice>().CaptureRequested += (sender, args) => TaskRunner.Current.RunOnUiThread(() => Container.Get<FipCaptureButtonCommand>().Execute(true));
        }

        public void Start()
        {
            Container.Get<IProbeController>().Resume();
        }

        public void Pause()
        {
            Container.Get<IProbeController>().Pause();
        }
    }
}
