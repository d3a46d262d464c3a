/*
 * Backs a toolbar menu. The constructor pulls services, the application-state object, the launch
 * page view model and four navigation commands from the IoC container, and wraps
 * DisplayMenuOptions in the command for the more-options button. DisplayMenuOptions shows an
 * action sheet whose buttons depend on the top page of the navigation stack, then matches the
 * chosen button's text against the same text properties to pick an action. Navigation actions need
 * an active result session and push a modal state on ApplicationStates; when a required
 * measurement or network is missing, they show an alert instead.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Xamarin.Forms;
using static System.String;
using Ralsanex.TestFlow.Plugin.Opm.Commands;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using System.Linq;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.Opm.Extensions
{
    internal sealed class ToolbarExtensions
    {
        /// <summary>
        /// Title of every action sheet this class shows.
        /// </summary>
        private const string OPM = "Optical Power Expert";
        /// <summary>
        /// Report generation setting that lets off-job PDF creation go ahead without a network.
        /// </summary>
        private const string LOCAL = "Local";
        private readonly ApplicationStates appStates;
        private readonly IDeviceService deviceService;
        private readonly IOffJobResultService resultService;
        private readonly OpmLaunchPageViewModel opmLaunchPageViewModel;

        /// <summary>
        /// Rebuilt on every read from the view model's current device name; both the action sheet
        /// and the later text comparison read it.
        /// </summary>
        public string DisconnectCommandText => Resources.Resources.DisconnectFromPx1 + opmLaunchPageViewModel.DeviceName;

        public string DeviceSettingCommandText => Resources.Resources.PX1Setting;

        public string PdfReportText => Resources.Resources.PdfReport;

        public string MeasurementInformationText => Resources.Resources.MeasurementInformation;

        public ICommand GoToDeviceListViewTapped { get; private set; }

        public ICommand GoToPdfReportPageTapped { get; private set; }

        public ICommand GoToMeasurementInformationTapped { get; private set; }

        public ICommand GoToSettingPageTapped { get; private set; }

        public ICommand MoreOptionsMenuTapped { get; private set; }

        /// <summary>
        /// The container must be able to supply each of these types when this constructor runs.
        /// </summary>
        public ToolbarExtensions()
        {
            resultService = Factory.IocInstance.Get<IOffJobResultService>();
            deviceService = Factory.IocInstance.Get<IDeviceService>();
            appStates = Factory.IocInstance.Get<ApplicationStates>();
            opmLaunchPageViewModel = Factory.IocInstance.Get<OpmLaunchPageViewModel>();
            GoToDeviceListViewTapped = Factory.IocInstance.Get<DisconnectPx1Command>();
            GoToSettingPageTapped = Factory.IocInstance.Get<SettingPx1Command>();
            GoToMeasurementInformationTapped = Factory.IocInstance.Get<MeasurementInfoPX1Command>();
            GoToPdfReportPageTapped = Factory.IocInstance.Get<PDFReportPX1Command>();
            MoreOptionsMenuTapped = new AsyncCommand(DisplayMenuOptions);
        }

        private async Task DisplayMenuOptions()
        {
            // The last entry of the navigation stack is the top page; an empty stack gives null,
            // which leads to the longer menu.
            var activePage = appStates.GetNavigationPage().Navigation.NavigationStack.LastOrDefault();
            string actionSheet;
            // The page is matched by its class name string. On that page only the settings and
            // disconnect options are offered.
            if (activePage is not null && activePage.GetType().Name == "OpmLaunchPage")
            {
                actionSheet = await appStates.GetNavigationPage().DisplayActionSheet(OPM, Resources.Resources.Cancel, null, DeviceSettingCommandText, DisconnectCommandText);
            }
            else
            {
                actionSheet = await appStates.GetNavigationPage().DisplayActionSheet(OPM, Resources.Resources.Cancel, null, PdfReportText, MeasurementInformationText, DeviceSettingCommandText, DisconnectCommandText);
            }

            // A dismissed sheet gives null. The Cancel button returns its own text, which matches
            // no branch below, so it does nothing either.
            if (actionSheet == null)
            {
                return;
            }

            // The tapped option is identified by its displayed text, so two options with identical
            // text would always take the first matching branch.
            if (actionSheet.Equals(MeasurementInformationText))
            {
                NavigateToMeasurementInformationPage();
            }
            else if (actionSheet.Equals(DisconnectCommandText))
            {
                if (deviceService != null)
                {
                    await deviceService.DisconnectAsync();
                }
            }
            else if (actionSheet.Equals(DeviceSettingCommandText))
            {
                NavigateToDeviceSettingPage();
            }
            else if (actionSheet.Equals(PdfReportText))
            {
                NavigateToPdfReportPage();
            }
        }

        /// <summary>
        /// Does nothing without a session. With one, a missing result or measurement, or a needed
        /// network that is absent, shows an alert instead of opening the report.
        /// </summary>
        private void NavigateToPdfReportPage()
        {
            if (resultService != null && resultService.Session is not null)
            {
                if (resultService.CurrentResult is null || resultService.CurrentResult.OpmMeasurement is null)
                {
                    // The alert is posted to the main thread and not awaited, so this method
                    // returns before the alert appears.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await appStates.DisplayAlert(Resources.Resources.PdfCreationFailed, Resources.Resources.NoMeasurementMessage, Resources.Resources.Ok);
                    });
                }
                else
                {
                    if (ShowNetworkError())
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await appStates.DisplayAlert(Resources.Resources.PdfCreationFailed, Resources.Resources.InternetNotAvailable, Resources.Resources.Ok);
                        });
                    }
                    else
                    {
                        appStates.PushModalState(ApplicationStates.ModalPage.PdfReport);
                    }
                }
            }
        }

        private bool ShowNetworkError()
        {
            var testFlowMode = appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.SelectedReportGeneration);
            // On-job mode always needs Internet access. Otherwise a network is needed only when
            // the report generation setting is anything other than exactly Local, compared
            // ordinally and case-sensitively; off-job with Local never reports a network error,
            // even offline.
            if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob)
            {
                return NetConnectivityExtension.IsConnected() == false;
            }
            else
            {
                return string.CompareOrdinal(LOCAL, testFlowMode) != 0 && NetConnectivityExtension.IsConnected() == false;
            }
        }

        /// <summary>
        /// Needs a session but, unlike the other targets, no current measurement.
        /// </summary>
        private void NavigateToDeviceSettingPage()
        {
            if (resultService != null && resultService.Session is not null)
            {
                appStates.PushModalState(ApplicationStates.ModalPage.DeviceSettings);
            }
        }

        /// <summary>
        /// Same session and measurement checks as the PDF report, but no network check.
        /// </summary>
        private void NavigateToMeasurementInformationPage()
        {
            if (resultService != null && resultService    .Session is not null)
            { 
                if (resultService.CurrentResult is null || resultService.CurrentResult.OpmMeasurement is null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await appStates.DisplayAlert(Resources.Resources.MeasurementInformationFailed, Resources.Resources.MeasurementInformationFailedMessage, Resources.Resources.Ok);
                    });
                }
                else
                {
                    appStates.PushModalState(ApplicationStates.ModalPage.MeasurementInformation);
                }
            }
        }
    }
}
