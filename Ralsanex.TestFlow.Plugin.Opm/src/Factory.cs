/*
 * Builds the plugin's dependency container and maps navigation states to the page types that show
 * them. The constructor fills one Ioc kernel with bindings for services, commands, view models and
 * views, and records each page, modal page and popup type in one of three dictionaries keyed by an
 * ApplicationStates enum. The Resolve overloads later turn an enum value back into a page by
 * looking up its type and asking the kernel for an instance, so any state passed to them must have
 * been registered in the constructor. Disposing the factory disposes the kernel.
 */
using System;
using System.Collections.Generic;
using IocFramework;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.TestFlow.Plugin.Opm.Commands;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure;
using Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.Services;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.TestFlow;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult;
using Ralsanex.TestFlow.Plugin.Opm.Views;
using Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm
{
    public sealed class Factory: IocFramework.Factory,IDisposable
    {
        /// <summary>
        /// Guards Dispose so that the kernel is disposed at most once; any later call does nothing.
        /// </summary>
        private bool disposedValue = false;

        //<summary>
        //A list of all the Views that the application has
        //</summary>
        private readonly Dictionary<ApplicationStates.Page, Type> pagesMapping;

        /// <summary>
        /// Enum-to-type map filled by RegisterModalPage and read by the ModalPage overload of
        /// Resolve and by IsSamePageType.
        /// </summary>
        private readonly Dictionary<ApplicationStates.ModalPage, Type> modalPagesMapping;

        /// <summary>
        /// Enum-to-type map filled by RegisterPopup; the PopupPage constraint there keeps every
        /// entry a Page subtype, so the Page cast in the PopupPage Resolve overload holds.
        /// </summary>
        private readonly Dictionary<ApplicationStates.PopupPage, Type> popupPagesMapping;
        
        /// <summary>
        /// Static, so it is shared by all Factory instances; each constructor run overwrites it
        /// with its own kernel, leaving the kernel of the last constructed factory here.
        /// </summary>
        internal static IIoc IocInstance;

        internal Factory() : base(new Ioc())
        {
            // Any exception in a step below is passed on to the caller.
            try
            {
                IocConfiguration.Register(this.Kernel);

                // Assigned after IocConfiguration.Register but before the remaining bindings, so
                // it already refers to this kernel while the rest of the constructor is still
                // adding to it.
                IocInstance = Kernel;
                
                // Binding this instance lets classes built by the kernel receive this same Factory
                // as a constructor dependency.
                Kernel.BindToInstanceAsSingleton(this);

                Kernel.BindToInstanceAsSingleton<IIoc>(Kernel);

                // The three maps are created here, before the first RegisterPage call; moving any
                // Register call above these lines would throw NullReferenceException.
                pagesMapping = new Dictionary<ApplicationStates.Page, Type>();
                modalPagesMapping = new Dictionary<ApplicationStates.ModalPage, Type>();
                popupPagesMapping = new Dictionary<ApplicationStates.PopupPage, Type>();
                // We are binding the Navigator, this will make our navigator injectable in our constructors.
                Kernel.BindAsSingleton<INavigator, Navigator>();


                Kernel.BindToSelfAsSingleton<ApplicationStates>();

                Kernel.BindAsSingleton<IDeviceService, DeviceService>();
                Kernel.BindAsSingleton<IOffJobResultService, OffJobResultService>();
                Kernel.BindAsSingleton<ITestFlowResultService, TestFlowResultService>();
                Kernel.BindAsSingleton<IFirmwareService, FirmwareService>();
                Kernel.BindAsSingleton<IFirmwareDownloadService, FirmwareDownloadService>();
                Kernel.BindAsSingleton<IAppSettingsService, AppSettingsService>();
                Kernel.BindAsSingleton<IDisplayPowerUnitService, DisplayPowerUnitService>();
                Kernel.BindAsSingleton<IReportService, ReportService>();
                Kernel.BindAsSingleton<IOpmJsonConverter, OpmJsonConverter>();

                Kernel.BindToSelfAsSingleton<ResultsStorage>();

                Kernel.BindToSelfAsSingleton<DisconnectPx1Command>();

                Kernel.BindToSelfAsSingleton<SettingPx1Command>();

                Kernel.BindToSelfAsSingleton<PDFReportPX1Command>();

                Kernel.BindToSelfAsSingleton<ManualEntryCommand>();

                Kernel.BindToSelfAsSingleton<MeasurementInfoPX1Command>();

                //Launch Page 
                Kernel.BindToSelfAsSingleton<OpmLaunchPage>();
                // Links the OpmLaunch state to OpmLaunchPage, which, unlike the pages registered
                // below with BindToSelf(false), is bound with BindToSelfAsSingleton.
                RegisterPage<OpmLaunchPage>(ApplicationStates.Page.OpmLaunch);

                Kernel.BindToSelf<ManualResultVerdictListModel>(true);

                Kernel.BindToSelfAsSingleton<DeviceListViewModel>();
                Kernel.BindToSelfAsSingleton<OpmLaunchPageViewModel>();

                Kernel.BindToSelfAsSingleton<MeasurementPageViewModel>();
                Kernel.BindToSelfAsSingleton<MeasurementNavigationViewModel>();
                Kernel.BindToSelfAsSingleton<SingleWavelengthViewModel>();
                Kernel.BindToSelfAsSingleton<MultiWavelengthViewModel>();

                Kernel.BindToSelfAsSingleton<OffJobResultPageViewModel>();
                Kernel.BindToSelfAsSingleton<BaseManualResultCreationViewModel>();
                Kernel.BindToSelfAsSingleton<ManualResultViewModel>();
                Kernel.BindToSelfAsSingleton<OnJobResultViewModel>();
                Kernel.BindToSelfAsSingleton<NoMeasurementViewModel>();

                Kernel.BindToSelf<DeviceSettingsViewModel>(true);
                Kernel.BindToSelf<FirmwareWarningViewModel>(true);
                Kernel.BindToSelf<InvalidCharacterWarningViewModel>(true);
                Kernel.BindToSelf<PdfReportEditViewModel>(true);
                Kernel.BindToSelf<ReportGenerationViewModel>(true);
                Kernel.BindToSelf<MeasurementInfoViewModel>(true);

                Kernel.BindToSelf<ManualResultVerdictViewModel>(true);
                Kernel.BindToSelf<ManualResultTypeViewModel>(true);
                Kernel.BindToSelf<ManualResultWavelengthViewModel>(true);


                // Off-Job Result Page
                Kernel.BindToSelf<OffJobResultPage>(false);
                RegisterPage<OffJobResultPage>(ApplicationStates.Page.OffJobResultPage);

                //Firmware Warning Popup
                Kernel.BindToSelf<FirmwareWarningPopup>(false);
                RegisterPopup<FirmwareWarningPopup>(ApplicationStates.PopupPage.FirmwareWarningPopup);

                //Invalid Character PopUp
                Kernel.BindToSelf<InvalidCharacterWarningPage>(false);
                RegisterPopup<InvalidCharacterWarningPage>(ApplicationStates.PopupPage.InvalidCharacterWarningPopup);

                // Result Download Fail Popup
                Kernel.BindToSelf<ResultDownloadFailPopupPage>(false);
                RegisterPopup<ResultDownloadFailPopupPage>(ApplicationStates.PopupPage.ResultDownloadFailPopup);

                // Measuring Settings Page
                Kernel.BindToSelf<DeviceSettingsPage>(false);
                RegisterModalPage<DeviceSettingsPage>(ApplicationStates.ModalPage.DeviceSettings);

                // Report Info
                Kernel.BindToSelf<PdfReportEditPage>(false);
                RegisterModalPage<PdfReportEditPage>(ApplicationStates.ModalPage.PdfReport);

                // Report Generation Page
                Kernel.BindToSelf<ReportGenerationPage>(false);
                RegisterModalPage<ReportGenerationPage>(ApplicationStates.ModalPage.ReportGeneration);

                // Manual Entry Page
                Kernel.BindToSelf<BaseManualResultModalPage>(false);
                RegisterModalPage<BaseManualResultModalPage>(ApplicationStates.ModalPage.ManualResult);

                // Measurement Info Page
                Kernel.BindToSelf<MeasurementInfoPage>(false);
                RegisterModalPage<MeasurementInfoPage>(ApplicationStates.ModalPage.MeasurementInformation);

                //ManualResult Views
                Kernel.BindToSelf<ManualResultView>(false);

                Kernel.BindToSelf<ManualResultTypeView>(false);

                Kernel.BindToSelf<ManualResultVerdictView>(false);

                Kernel.BindToSelf<ManualResultWavelengthView>(false);

                //OnJob
                Kernel.BindToSelf<OnJobResultView>(false);
                Kernel.BindToSelf<BaseManualResultView>(false);

                // IPermissions is bound only when Plugin.Permissions reports support on the
                // current platform; otherwise this constructor adds no IPermissions binding.
                if (CrossPermissions.IsSupported)
                {
                    Kernel.BindToInstanceAsSingleton<IPermissions>(CrossPermissions.Current);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses indexer assignment rather than Add, so registering the same state twice keeps the
        /// last type instead of throwing; the Page constraint is what the cast in Resolve relies
        /// on.
        /// </summary>
        private void RegisterPage<TView>(ApplicationStates.Page page) where TView : Page
        {
            pagesMapping[page] = typeof(TView);
        }

        private void RegisterModalPage<TView>(ApplicationStates.ModalPage page) where TView : Page
        {
            modalPagesMapping[page] = typeof(TView);
        }

        private void RegisterPopup<TView>(ApplicationStates.PopupPage popup) where TView : PopupPage
        {
            popupPagesMapping[popup] = typeof(TView);
        }

        /// <summary>
        /// Looks the state up and asks the kernel for an instance of that type; a state that was
        /// never registered makes the dictionary indexer throw KeyNotFoundException before the
        /// kernel is asked.
        /// </summary>
        internal Page Resolve(ApplicationStates.Page page)
        {
            return (Page)Kernel.Get(pagesMapping[page]);
        }

        internal Page Resolve(ApplicationStates.ModalPage page)
        {
            return (Page)Kernel.Get(modalPagesMapping[page]);
        }
        
        internal Page Resolve(ApplicationStates.PopupPage page)
        {
            return (Page)Kernel.Get(popupPagesMapping[page]);
        }

        /// <summary>
        /// Compares the registered type with the exact runtime type of xamPage, so an instance of a
        /// subclass of the registered type gives false; an unregistered state throws
        /// KeyNotFoundException.
        /// </summary>
        internal bool IsSamePageType(ApplicationStates.ModalPage page, Page xamPage)
        {
            return modalPagesMapping[page] == xamPage.GetType();
        }

        /// <summary>
        /// Public pass-through so code outside the constructor can add singleton bindings to the
        /// same kernel; the constraint requires the implementation T2 to be assignable to T1.
        /// </summary>
        public void BindAsSingleton<T1, T2>() where T2:T1
        {
            Kernel.BindAsSingleton<T1, T2>();
        }

        /// <summary>
        /// Only a call with disposing set to true releases the kernel, and disposedValue is set
        /// even when disposing is false, so no later call disposes it.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The kernel is disposed through its IDisposable view, and the null check
                    // skips disposal when Kernel is null.
                    IDisposable disposableObj = Kernel;
                    // dispose managed state (managed objects)
                    if(disposableObj != null)
                        disposableObj.Dispose();
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit interface implementation: callers must hold the factory as IDisposable to call
        /// Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
    }
}
