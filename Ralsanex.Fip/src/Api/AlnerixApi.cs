/*
 * Builds the application's container. The host's binding overrides are registered as an instance,
 * the user message handler and preferences repository come from types the overrides name, and the
 * probe and image analysis are bound to the simulated classes. Models, services, commands and view
 * models follow, all as singletons except the identification view model. Initialize disposes the
 * previous Current's container, if any, before building and publishing a new one, so objects
 * resolved from the old container should not be used afterward.
 */
using Ralsanex.Catalog.Fip.ViewModels.Identification;
using Ralsanex.Fip.Models;
using Ralsanex.Fip.Models.Identifications;
using Ralsanex.Fip.Models.UserMessages;
using Ralsanex.Fip.Models.UserPreferences;
using Ralsanex.Fip.Simulation;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.Controllers;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Fip.ViewModels.Services;
using Ralsanex.Fip.ViewModels.ViewModels;
using Ralsanex.Fip.ViewModels.ViewModels.Connection;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;
using Ralsanex.Fip.ViewModels.ViewModels.Tests;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.Api
{
    /// <summary>
    /// The FIP API: one container holding the probe, the models, the view models and the commands,
    /// with the implementations the host put in its binding overrides. Each Initialize starts a new
    /// container.
    /// </summary>
    public class AlnerixApi
    {
        private AlnerixApi(BindingOverrides overrides)
        {
            var container = new Ioc();
            Container = container;

            // Registered as an instance, so constructors that take BindingOverrides, such as
            // IdentificationViewModel's, receive this same object.
            container.BindToInstanceAsSingleton(overrides);
            // Bound to a Type held in the overrides, which the container builds itself when it is
            // first asked for.
            container.BindTypeAsSingleton<IUserMessageHandler>(overrides.UserMessageHandler);
            container.BindTypeAsSingleton<IPreferencesRepository>(overrides.PreferencesRepository);

            container.BindAsSingleton<IFipDevice, SimulatedProbe>();
            container.BindAsSingleton<IImageAnalysis, SimulatedAnalysis>();

            container.BindToSelfAsSingleton<UserPreferencesModel>();
            container.BindAsSingleton<IUserPreferencesStorage, UserPreferencesStorage>();
            container.BindAsSingleton<IIdentificationRepository, IdentificationRepository>();

            container.BindToSelfAsSingleton<ConnectionInfo>();
            container.BindToSelfAsSingleton<SampleSubject>();
            container.BindToSelfAsSingleton<TestsSubject>();
            container.BindToSelfAsSingleton<TestsBinder>();
            container.BindAsSingleton<Ralsanex.Fip.Models.Measures.IMeasureInfo, MeasureInfo>();
            container.BindAsSingleton<IConnectionService, ConnectionService>();
            container.BindAsSingleton<IProbeController, ProbeController>();

            // Requests for ViewModelFactory get one FipViewModelFactory, built with this container
            // as its kernel because Ioc returns itself for IIoc.
            container.BindAsSingleton<ViewModelFactory, FipViewModelFactory>();
            container.BindToSelfAsSingleton<CommandFactory>();
            container.BindToSelfAsSingleton<FipCaptureButtonCommand>();
            container.BindToSelfAsSingleton<GoToLastMeasurementCommand>();
            container.BindToSelfAsSingleton<GoToLiveVideoCommand>();

            container.BindToSelfAsSingleton<DisconnectedViewModel>();
            container.BindToSelfAsSingleton<ConnectionViewModel>();
            container.BindToSelfAsSingleton<ProbeViewModel>();
            container.BindToSelfAsSingleton<LiveVideoViewModel>();
            container.BindToSelfAsSingleton<TestDisplayViewModel>();
            container.BindToSelfAsSingleton<ResultViewModel>();
            container.BindToSelfAsSingleton<Ralsanex.Fip.ViewModels.ViewModels.TestConfigurations.TestConfigurationsViewModel>();
            // Not a singleton: each request builds a new IdentificationViewModel, and each one
            // reassigns the geolocation field's command to its own.
            container.BindToSelf<IdentificationViewModel>();
        }

        public static AlnerixApi Current { get; private set; }

        public IIoc Container { get; private set; }

        public static void Initialize(BindingOverrides overrides)
        {
            // Disposing the old container disposes its disposable singletons; with no earlier
            // Current the null-conditional skips this.
            Current?.Container.Dispose();
            Current = new AlnerixApi(overrides);
        }

        private class FipViewModelFactory : ViewModelFactory
        {
            /// <summary>
            /// Public, because Ioc.Create looks only at public constructors and the base
            /// constructor is protected.
            /// </summary>
            public FipViewModelFactory(IIoc kernel) : base(kernel)
            {
            }
        }
    }
}
