/*
 * Builds the plugin's dependency-injection container. The constructor binds services, views, view
 * models and commands into Kernel, and fills three lookup tables that map the navigation enum
 * values Page, ModalPage and PopupPage to view types. The Resolve overloads look up a type in the
 * matching table and ask Kernel for an instance of it, so whether a caller gets a shared or new
 * page depends on how that type was bound below. The static IocInstance exposes the same container
 * to code that has no Factory, and Dispose passes disposal on to the container.
 */
using System;
using System.Collections.Generic;
using Ralsanex.Olx.Core;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.Commands;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.Olx.DeviceApi;
using Page = Ralsanex.TestFlow.Plugin.OLX.Interaction.ApplicationStates.Page;
using ModalPage = Ralsanex.TestFlow.Plugin.OLX.Interaction.ApplicationStates.ModalPage;
using PopupPage = Ralsanex.TestFlow.Plugin.OLX.Interaction.ApplicationStates.PopupPage;

namespace Ralsanex.TestFlow.Plugin.OLX
{
    public class Factory : Ralsanex.Olx.Core.Factory, IDisposable
    {
        /// <summary>
        /// Guards Dispose(bool) so the container is disposed at most once, however many times
        /// Dispose is called.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Filled only by the Register* helpers during construction and read afterwards by Resolve
        /// and IsSamePageType; looking up an enum value with no entry throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Page, Type> pagesMapping;
        private readonly Dictionary<ModalPage, Type> modalPagesMapping;
        private readonly Dictionary<PopupPage, Type> popupPagesMapping;

        //Static singleton instance to resolve objects without passing instance of Factory
        public static IIoc IocInstance;

        /// <summary>
        /// Any exception during registration is passed on to the caller.
        /// </summary>
        public Factory() : base(new Ioc())
        {
            try
            {
                // Assigned before any binding, so the static field is already set even if a later
                // registration throws. Each new Factory overwrites it, which means static callers
                // see the container of the most recently constructed Factory.
                IocInstance = Kernel;
                //Set container for dependency injection
                Kernel.BindToInstanceAsSingleton(this);
                // Binding the container to itself as IIoc lets any bound type take the container
                // as a constructor dependency.
                Kernel.BindToInstanceAsSingleton<IIoc>(Kernel);

                // The dictionaries must exist before the Register* calls below, because those
                // calls write into them.
                pagesMapping = new Dictionary<Page, Type>();
                modalPagesMapping = new Dictionary<ModalPage, Type>();
                popupPagesMapping = new Dictionary<PopupPage, Type>();

                //Interface related to application navigation
                Kernel.BindAsSingleton<INavigator, Navigator>();
                // As a singleton, the IsDeviceSimulatorEnabled flag set through
                // IAppSettingsRepository is shared by every consumer of the interface.
                Kernel.BindAsSingleton<IAppSettingsRepository, AppSettingsRepository>();
                Kernel.BindAsSingleton<IDistanceUnitService, DistanceUnitService>();
                Kernel.BindAsSingleton<IDeviceService, DeviceService>();
                Kernel.BindAsSingleton<IReportService, ReportService>();
                Kernel.BindAsSingleton<IOffJobResultService, OffJobResultService>();
                Kernel.BindAsSingleton<ITestFlowResultService, TestFlowResultService>();
                Kernel.BindAsSingleton<IWifiService, WifiService>();
                Kernel.BindAsSingleton<ILocationService, LocationService>();

                // ApplicationStates is shared: both the test view and the tool view write
                // TestFlowHandle and AppMode into this one instance.
                Kernel.BindToSelfAsSingleton<ApplicationStates>();
                Kernel.BindToSelfAsSingleton<TestVerdictConverter>();
                Kernel.BindToSelfAsSingleton<OlxTestConfigReader>();
                Kernel.BindToSelfAsSingleton<OlxJobCreator>();
                Kernel.BindAsSingleton<IOlxJsonConverter, OlxJsonConverter>();
                Kernel.BindToSelfAsSingleton<ResultsStorage>();

                #region Register modal pages

                // Each page needs two steps. The Kernel binding makes the type resolvable, and the
                // Register call records enum-to-type, which Resolve uses to find the type it
                // passes to Kernel.Get.
                Kernel.BindToSelf<DetectorViewPage>();
                RegisterModalPage<DetectorViewPage>(ModalPage.DetectorView);

                Kernel.BindToSelf<DeviceSettingsPage>();
                RegisterModalPage<DeviceSettingsPage>(ModalPage.DeviceSettings);

                Kernel.BindToSelf<PdfReportEditPage>();
                RegisterModalPage<PdfReportEditPage>(ModalPage.PdfReport);

                Kernel.BindToSelf<ReportGenerationPage>();
                RegisterModalPage<ReportGenerationPage>(ModalPage.ReportGeneration);

                Kernel.BindToSelf<WifiPasswordPage>();
                RegisterModalPage<WifiPasswordPage>(ModalPage.WifiPassword);

                Kernel.BindToSelf<WifiSettingsPage>();
                RegisterModalPage<WifiSettingsPage>(ModalPage.WifiSettings);

                Kernel.BindToSelf<LinkDetailsModalPage>();
                RegisterModalPage<LinkDetailsModalPage>(ModalPage.LinkDetails);

                Kernel.BindToSelf<ElementDetailsModalPage>();
                RegisterModalPage<ElementDetailsModalPage>(ModalPage.ElementDetails);

                // Although these sit in the modal region, they go through RegisterPage, so they
                // live in pagesMapping and are resolved with Resolve(Page).
                Kernel.BindToSelf<AverageModePage>();
                RegisterPage<AverageModePage>(Page.AverageMode);

                Kernel.BindToSelf<ElementDetailsPage>();
                RegisterPage<ElementDetailsPage>(Page.ElementDetails);

                // HomePage is the only page bound with BindToSelfAsSingleton; the other pages use
                // BindToSelf.
                Kernel.BindToSelfAsSingleton<HomePage>();
                RegisterPage<HomePage>(Page.Home);

                Kernel.BindToSelf<LinkDetailsPage>();
                RegisterPage<LinkDetailsPage>(Page.LinkDetails);

                // Popups are recorded in their own table, and the RegisterPopup constraint limits
                // them to Rg popup page types.
                Kernel.BindToSelf<ForgetWifiPopupPage>();
                RegisterPopup<ForgetWifiPopupPage>(PopupPage.ForgetWifiPopup);

                Kernel.BindToSelf<WifiPasswordPopupPage>();
                RegisterPopup<WifiPasswordPopupPage>(PopupPage.WifiPasswordPopup);
                #endregion

                #region Register sub views

                // Sub views get no enum entry and are fetched directly with Get; for example,
                // OlxTestFlowTestView gets OnJobAverageModeView this way.
                Kernel.BindToSelf<ElementDetailsContentView>();
                Kernel.BindToSelf<ElementDetailsView>();
                Kernel.BindToSelf<MeasurementPageView>();
                Kernel.BindToSelf<OnJobAverageModeView>();

                #endregion

                #region Register view models

                // These view models are bound as singletons, so callers such as
                // OlxTestFlowTestView.Enter that fetch them through the container operate on a
                // single shared instance.
                Kernel.BindToSelfAsSingleton<DetectorViewModel>();
                Kernel.BindToSelfAsSingleton<HomePageViewModel>();
                Kernel.BindToSelfAsSingleton<OnJobAverageModePageViewModel>();
                Kernel.BindToSelfAsSingleton<DeviceSettingsViewModel>();
                Kernel.BindToSelfAsSingleton<SyncOnJobViewModel>();
                Kernel.BindToSelfAsSingleton<SyncConfirmationViewModel>();
                Kernel.BindToSelfAsSingleton<SyncStartedViewModel>();

                // Unlike the group above, these use BindToSelf, not the singleton binding.
                Kernel.BindToSelf<ElementDetailsViewModel>();
                Kernel.BindToSelf<ElementNavigationViewModel>();
                Kernel.BindToSelf<ForgetWifiViewModel>();
                Kernel.BindToSelf<GroupElementsViewModel>();
                Kernel.BindToSelf<LinkDetailsMeasurementTypeViewModel>();
                Kernel.BindToSelf<LinkDetailsPageViewModel>();
                Kernel.BindToSelf<LinkElementViewModel>();
                Kernel.BindToSelf<LinkInfoViewModel>();
                Kernel.BindToSelf<LinkOverviewViewModel>();
                Kernel.BindToSelf<MeasurementNavigationViewModel>();
                Kernel.BindToSelf<MeasurementPageViewModel>();
                Kernel.BindToSelf<PdfReportEditViewModel>();
                Kernel.BindToSelf<ReportGenerationViewModel>();
                Kernel.BindToSelf<TestCablesDisplayViewModel>();
                Kernel.BindToSelf<ThresholdViewModel>();
                Kernel.BindToSelf<WifiSettingsViewModel>();
                Kernel.BindToSelf<WifiPasswordViewModel>();

                #endregion

                #region Register commands

                // Commands are bound as singletons, so every view model that takes one of these
                // commands gets one shared command object.
                Kernel.BindToSelfAsSingleton<NavigateToSettingsPageCommand>();
                Kernel.BindToSelfAsSingleton<ConnectToOX1Command>();
                Kernel.BindToSelfAsSingleton<DisconnectOX1Command>();
                Kernel.BindToSelfAsSingleton<NavigateToPDFReportCommand>();
                Kernel.BindToSelfAsSingleton<SendJobCommand>();

                #endregion

                #region Register services

                // Registers the Plugin.BLE entry point and its adapter as ready-made instances, so
                // types can take the Bluetooth LE service or adapter as dependencies.
                Kernel.BindToInstanceAsSingleton(CrossBluetoothLE.Current);
                Kernel.BindToInstanceAsSingleton(CrossBluetoothLE.Current.Adapter);
                // Runs after every binding above.
                IocConfiguration.Register(Kernel);

                #endregion
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace. IocInstance has already been
                // assigned by the time this runs.
                throw;
            }
        }

        /// <summary>
        /// Uses the indexer, not Add, so registering the same enum value twice replaces the earlier
        /// type instead of throwing.
        /// </summary>
        private void RegisterPage<TView>(Page page) where TView : Xamarin.Forms.Page
        {
            pagesMapping[page] = typeof(TView);
        }

        /// <summary>
        /// Same replace-on-duplicate behaviour as RegisterPage, but writes to the modal table.
        /// </summary>
        private void RegisterModalPage<TView>(ModalPage page) where TView : Xamarin.Forms.Page
        {
            modalPagesMapping[page] = typeof(TView);
        }

        /// <summary>
        /// Same replace-on-duplicate behaviour, restricted to Rg popup page types.
        /// </summary>
        private void RegisterPopup<TView>(PopupPage popup) where TView : Rg.Plugins.Popup.Pages.PopupPage
        {
            popupPagesMapping[popup] = typeof(TView);
        }

        /// <summary>
        /// Resolve new ContentPage. For correct dependency injection binding, pages should be resolved via Factory instance (instead of Kernel).
        /// </summary>
        /// <param name="page">Page to resolve.</param>
        /// <returns>Resolved service or view</returns>
        public Xamarin.Forms.Page Resolve(Page page)
        {
            // Looks up the type for the enum value, resolves it through Kernel, and casts the
            // result to a Xamarin page.
            return (Xamarin.Forms.Page)Kernel.Get(pagesMapping[page]);
        }
        
        /// <summary>
        /// Resolve new Page that will appear above the application content.
        /// For correct dependency injection binding, pages should be resolved via Factory instance (instead of Kernel).
        /// </summary>
        /// <param name="page">Modal page to resolve.</param>
        /// <returns>Resolved service or view</returns>
        public Xamarin.Forms.Page Resolve(ModalPage page)
        {
            // Same lookup-and-resolve path as Resolve(Page), but against the modal table.
            return (Xamarin.Forms.Page)Kernel.Get(modalPagesMapping[page]);
        }

        /// <summary>
        /// Resolve new popup.
        /// For correct dependency injection binding, pages should be resolved via Factory instance (instead of Kernel).
        /// </summary>
        /// <param name="page">Popup to resolve.</param>
        /// <returns>Resolved service or view</returns>
        public Xamarin.Forms.Page Resolve(PopupPage page)
        {
            // The cast succeeds because RegisterPopup only admits Rg PopupPage types, and Rg
            // PopupPage derives from Xamarin.Forms ContentPage.
            return (Xamarin.Forms.Page)Kernel.Get(popupPagesMapping[page]);
        }

        /// <summary>
        /// Compares the exact runtime type with the registered type, so a subclass of the
        /// registered page does not match. Only the modal table is consulted.
        /// </summary>
        public bool IsSamePageType(ModalPage page, Xamarin.Forms.Page xamPage)
        {
            return modalPagesMapping[page] == xamPage.GetType();
        }

        /// <summary>
        /// Bind T2 type (which derives from T1) to Singleton so that just one same T2's instance will always be provided when asked for T1
        /// </summary>
        /// <typeparam name="T1">Base (typically interface) type</typeparam>
        /// <typeparam name="T2">Derived type</typeparam>
        public void BindAsSingleton<T1, T2>() where T2 : T1
        {
            // The platform half binds services the shared code already bound; the later binding wins.
            Kernel.AllowOverridingRegistrations = true;
            // Once this flag is set to true it stays true on Kernel for every later registration,
            // not just this one.
            Kernel.BindAsSingleton<T1, T2>();
        }

        /// <summary>
        /// Kernel is disposed only when disposing is true and its type implements IDisposable;
        /// otherwise the as-cast makes this a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    (Kernel as IDisposable)?.Dispose();
                }

                // Set even when disposing is false, so a later call does nothing.
                disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit implementation: Dispose is reachable only through an IDisposable reference,
        /// such as a using statement or a cast.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
    }
}
