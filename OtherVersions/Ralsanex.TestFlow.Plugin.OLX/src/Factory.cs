/*
 * Builds the plugin's dependency container and maps the page, modal-page and popup states to view
 * types so that each can be resolved from its state. The constructor wires everything once, in
 * this order: the factory and container themselves, shared configuration, Bluetooth objects,
 * services, commands, view models, views and finally the page mappings. The Resolve overloads turn
 * a state value into a type through the matching dictionary and let the container produce the
 * instance, so a state must be registered before it is resolved. The static container reference
 * lets code without a factory reach the same container, and disposing the factory disposes the
 * container.
 */
using Ralsanex.Olx.Core;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using Plugin.BLE;
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using IIoc = Ralsanex.Olx.Core.IIoc;
using ApplicationStates = Ralsanex.TestFlow.Plugin.OLX.Interaction.ApplicationStates;
using Ralsanex.TestFlow.Plugin.OLX.Commands;

namespace Ralsanex.TestFlow.Plugin.OLX
{
    public class Factory : Ralsanex.Olx.Core.Factory, IDisposable
    {
        #region fields

        private bool disposedValue = false;
        /// <summary>
        /// There is one dictionary for each kind of navigation state. They are filled only by the
        /// Register methods during construction and are read by Resolve and IsSamePageType.
        /// </summary>
        readonly Dictionary<ApplicationStates.Page, Type> pagesMapping;
        readonly Dictionary<ApplicationStates.ModalPage, Type> modalPagesMapping;
        readonly Dictionary<ApplicationStates.PopupPage, Type> popupPagesMapping;

        /// <summary>
        /// This is assigned on each constructor run, so it refers to the container of the most
        /// recently created factory. Other classes read it to resolve objects without holding the
        /// factory.
        /// </summary>
        public static IIoc IocInstance;

        #endregion

        #region ctor

        /// <summary>
        /// The base factory receives a new container, exposed here as Kernel, and every binding
        /// below is added to it.
        /// </summary>
        public Factory() : base(new Ralsanex.Olx.Core.Ioc())
        {
            try
            {
                IocInstance = Kernel;
                // Registering the factory and the container as instances lets injected classes ask
                // for either of them instead of using the static field.
                Kernel.BindToInstanceAsSingleton(this);
                Kernel.BindToInstanceAsSingleton<IIoc>(Kernel);

                // Shared bindings from the core library are registered before the plugin's own
                // bindings.
                IocConfiguration.Register(Kernel);

                // The Bluetooth LE entry point and its adapter are bound as existing instances so
                // that services can receive them by injection.
                Kernel.BindToInstanceAsSingleton(CrossBluetoothLE.Current);
                Kernel.BindToInstanceAsSingleton(CrossBluetoothLE.Current.Adapter);

                // The mapping dictionaries have to exist before the Register calls further down,
                // which write into them. Moving those calls above this point would throw a
                // NullReferenceException.
                pagesMapping = new Dictionary<ApplicationStates.Page, Type>();
                modalPagesMapping = new Dictionary<ApplicationStates.ModalPage, Type>();
                popupPagesMapping = new Dictionary<ApplicationStates.PopupPage, Type>();

                Kernel.BindAsSingleton<INavigator, Navigator>();
                Kernel.BindAsSingleton<IAppSettingsRepository, AppSettingsRepository>();

                Kernel.BindAsSingleton<IDistanceUnitService, DistanceUnitService>();
                Kernel.BindAsSingleton<IDeviceService, DeviceService>();
                Kernel.BindAsSingleton<IReportService, ReportService>();
                Kernel.BindAsSingleton<IOffJobResultService, OffJobResultService>();
                Kernel.BindAsSingleton<ITestFlowResultService, TestFlowResultService>();

                Kernel.BindAsSingleton<IWifiService, WifiService>();

                // Commands, these view models and the state holder use the singleton bindings,
                // unlike the per-screen view models further down.
                Kernel.BindToSelfAsSingleton<ApplicationStates>();

                Kernel.BindToSelfAsSingleton<TestVerdictConverter>();
                Kernel.BindToSelfAsSingleton<OlxTestConfigReader>();
                Kernel.BindToSelfAsSingleton<OlxJobCreator>();
                Kernel.BindAsSingleton<IOlxJsonConverter, OlxJsonConverter>();
                Kernel.BindToSelfAsSingleton<ResultsStorage>();

                Kernel.BindToSelfAsSingleton<NavigateToSettingsPageCommand>();
                Kernel.BindToSelfAsSingleton<ConnectToOX1Command>();
                Kernel.BindToSelfAsSingleton<DisconnectOX1Command>();
                Kernel.BindToSelfAsSingleton<NavigateToPDFReportCommand>();
                Kernel.BindToSelfAsSingleton<SendJobCommand>();
                Kernel.BindToSelfAsSingleton<DetectorViewModel>();
                Kernel.BindToSelfAsSingleton<HomePageViewModel>();
                Kernel.BindToSelfAsSingleton<OnJobAverageModePageViewModel>();
                Kernel.BindToSelfAsSingleton<DeviceSettingsViewModel>();
                Kernel.BindToSelfAsSingleton<SyncOnJobViewModel>();
                Kernel.BindToSelfAsSingleton<SyncConfirmationViewModel>();
                Kernel.BindToSelfAsSingleton<SyncStartedViewModel>();

                // These view models and the views below go through BindToSelf, the view models
                // with the flag set to true and the views with false. What the flag selects is
                // decided by the container.
                Kernel.BindToSelf<ElementDetailsViewModel>(true);
                Kernel.BindToSelf<ElementNavigationViewModel>(true);
                Kernel.BindToSelf<ForgetWifiViewModel>(true);
                Kernel.BindToSelf<GroupElementsViewModel>(true);
                Kernel.BindToSelf<LinkDetailsMeasurementTypeViewModel>(true);
                Kernel.BindToSelf<LinkDetailsViewModel>(true);
                Kernel.BindToSelf<LinkDetailsPageViewModel>(true);
                Kernel.BindToSelf<LinkElementViewModel>(true);
                Kernel.BindToSelf<LinkInfoViewModel>(true);
                Kernel.BindToSelf<LinkOverviewViewModel>(true);
                Kernel.BindToSelf<MeasurementNavigationViewModel>(true);
                Kernel.BindToSelf<MeasurementPageViewModel>(true);
                Kernel.BindToSelf<PdfReportEditViewModel>(true);
                Kernel.BindToSelf<ReportGenerationViewModel>(true);
                Kernel.BindToSelf<TestCablesDisplayViewModel>(true);
                Kernel.BindToSelf<ThresholdViewModel>(true);
                Kernel.BindToSelf<WifiSettingsViewModel>(true);
                Kernel.BindToSelf<WifiPasswordViewModel>(true);

                Kernel.BindToSelf<AverageModeView>(false);
                Kernel.BindToSelf<ElementDetailsView>(false);
                Kernel.BindToSelf<ElementDetailsContentView>(false);
                Kernel.BindToSelf<ElementNavigationView>(false);
                Kernel.BindToSelf<GroupElementsView>(false);
                Kernel.BindToSelf<LinkDetailsMeasurementTypeView>(false);
                Kernel.BindToSelf<LinkDetailsView>(false);
                Kernel.BindToSelf<LinkDetailView>(false);
                Kernel.BindToSelf<LinkElementView>(false);
                Kernel.BindToSelf<LinkInfoView>(false);
                Kernel.BindToSelf<LinkOverviewView>(false);
                Kernel.BindToSelf<MeasurementNavigationView>(false);
                Kernel.BindToSelf<MeasurementPageView>(false);
                Kernel.BindToSelf<NoMeasurementAvailableView>(false);
                Kernel.BindToSelf<NotConnectedView>(false);
                Kernel.BindToSelf<OnJobAverageModeView>(false);
                Kernel.BindToSelf<SyncView>(false);
                Kernel.BindToSelf<TestCablesDisplayView>(false);
                Kernel.BindToSelf<ThresholdView>(false);

                // Each page type is bound in the container and then mapped to its state, because
                // Resolve looks up the type here and then asks the container for an instance of
                // that type.
                Kernel.BindToSelf<DetectorViewPage>(false);
                RegisterModalPage<DetectorViewPage>(ApplicationStates.ModalPage.DetectorView);
                Kernel.BindToSelf<DeviceSettingsPage>(false);
                RegisterModalPage<DeviceSettingsPage>(ApplicationStates.ModalPage.DeviceSettings);
                Kernel.BindToSelf<PdfReportEditPage>(false);
                RegisterModalPage<PdfReportEditPage>(ApplicationStates.ModalPage.PdfReport);
                Kernel.BindToSelf<ReportGenerationPage>(false);
                RegisterModalPage<ReportGenerationPage>(ApplicationStates.ModalPage.ReportGeneration);
                Kernel.BindToSelf<WifiPasswordPage>(false);
                RegisterModalPage<WifiPasswordPage>(ApplicationStates.ModalPage.WifiPassword);
                Kernel.BindToSelf<WifiSettingsPage>(false);
                RegisterModalPage<WifiSettingsPage>(ApplicationStates.ModalPage.WifiSettings);
                Kernel.BindToSelf<LinkDetailsModalPage>(false);
                RegisterModalPage<LinkDetailsModalPage>(ApplicationStates.ModalPage.LinkDetails);
                Kernel.BindToSelf<ElementDetailsModalPage>(false);
                RegisterModalPage<ElementDetailsModalPage>(ApplicationStates.ModalPage.ElementDetails);

                Kernel.BindToSelf<AverageModePage>(false);
                RegisterPage<AverageModePage>(ApplicationStates.Page.AverageMode);
                Kernel.BindToSelf<ElementDetailsPage>(false);
                RegisterPage<ElementDetailsPage>(ApplicationStates.Page.ElementDetails);
                // HomePage is the only page bound with the singleton variant; every other page
                // uses BindToSelf with false.
                Kernel.BindToSelfAsSingleton<HomePage>();
                RegisterPage<HomePage>(ApplicationStates.Page.Home);
                Kernel.BindToSelf<LinkDetailsPage>(false);
                RegisterPage<LinkDetailsPage>(ApplicationStates.Page.LinkDetails);

                // Popup pages come from Rg.Plugins.Popup and have a dictionary of their own, since
                // RegisterPopup accepts only PopupPage types.
                Kernel.BindToSelf<ForgetWifiPopupPage>(false);
                RegisterPopup<ForgetWifiPopupPage>(ApplicationStates.PopupPage.ForgetWifiPopup);
                Kernel.BindToSelf<WifiPasswordPopupPage>(false);
                RegisterPopup<WifiPasswordPopupPage>(ApplicationStates.PopupPage.WifiPasswordPopup);
                Kernel.BindToSelf<InvalidCharacterWarningPage>(false);
                RegisterPopup<InvalidCharacterWarningPage>(ApplicationStates.PopupPage.InvalidCharacterWarningPopup);
            }
            catch (Exception)
            {
                // a partly built factory must not be used, so the error is passed on
                throw;
            }
        }

        #endregion

        #region registration

        /// <summary>
        /// Indexer assignment means that registering the same state twice keeps the later type
        /// instead of throwing. The constraint limits mappings to Xamarin.Forms pages.
        /// </summary>
        void RegisterPage<TView>(ApplicationStates.Page page) where TView : Xamarin.Forms.Page
        {
            pagesMapping[page] = typeof(TView);
        }

        /// <summary>
        /// Follows the same rule as RegisterPage, for states that are shown modally.
        /// </summary>
        void RegisterModalPage<TView>(ApplicationStates.ModalPage page) where TView : Xamarin.Forms.Page
        {
            modalPagesMapping[page] = typeof(TView);
        }

        void RegisterPopup<TView>(ApplicationStates.PopupPage popup) where TView : PopupPage
        {
            popupPagesMapping[popup] = typeof(TView);
        }

        #endregion

        #region Resolve

        /// <summary>
        /// Looks up the type mapped to the state and lets the container produce the instance. An
        /// unregistered state throws KeyNotFoundException, and the cast fails if the container
        /// returns something that is not a Page.
        /// </summary>
        public Xamarin.Forms.Page Resolve(ApplicationStates.Page page)
        {
            return (Xamarin.Forms.Page)Kernel.Get(pagesMapping[page]);
        }

        public Xamarin.Forms.Page Resolve(ApplicationStates.ModalPage page)
        {
            return (Xamarin.Forms.Page)Kernel.Get(modalPagesMapping[page]);
        }

        public Xamarin.Forms.Page Resolve(ApplicationStates.PopupPage page)
        {
            return (Xamarin.Forms.Page)Kernel.Get(popupPagesMapping[page]);
        }

        /// <summary>
        /// Compares exact runtime types, so an instance of a subclass of the mapped page does not
        /// count as the same type. An unregistered state throws KeyNotFoundException, and a null
        /// page throws on GetType.
        /// </summary>
        public bool IsSamePageType(ApplicationStates.ModalPage page, Xamarin.Forms.Page xamPage)
        {
            return modalPagesMapping[page] == xamPage.GetType();
        }

        /// <summary>
        /// Lets code that holds the factory add an interface-to-implementation binding to the same
        /// container after construction.
        /// </summary>
        public void BindAsSingleton<T1, T2>() where T2 : T1
        {
            Kernel.BindAsSingleton<T1, T2>();
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// disposedValue makes repeated calls do nothing. The container is disposed only when
        /// disposing is true and the container implements IDisposable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    (Kernel as IDisposable)?.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// This is implemented explicitly, so callers must go through an IDisposable reference to
        /// dispose the factory.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
