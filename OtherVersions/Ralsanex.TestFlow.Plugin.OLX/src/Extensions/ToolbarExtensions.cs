/*
 * Backs a toolbar with commands and an overflow menu for the OLX device. Commands and services are
 * resolved from Factory.IocInstance in the constructor. The menu command shows an action sheet
 * whose choices depend on whether the top page is HomePage, then disconnects the device, opens
 * device settings or opens the PDF report. Both navigations need an active result-service session.
 * The report also needs a current measurement and, in some modes, internet access, and shows an
 * alert on the main thread when a condition fails.
 */
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlow.Plugin.OLX.Commands;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using static Ralsanex.TestFlow.Plugin.OLX.Interaction.ApplicationStates;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public class ToolbarExtensions
    {
        private const string OLX = "OLX";
        private const string LOCAL_REPORT_VALUE = "Local";
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;
        private readonly IDeviceService deviceService;

        public string DisconnectCommandText => Resources.Resources.DisconnectFromOX1;
        public string DeviceSettingCommandText => Resources.Resources.OX1Setting;
        public string PdfReportText => Resources.Resources.PdfReport;

        public ICommand GoToPdfReportPageTapped { get; private set; }
        public ICommand GoToDetectionPageTapped { get; private set; }
        public ICommand MoreOptionsMenuTapped { get; private set; }
        public ICommand GoToDeviceSettingPageTapped { get; private set; }

        public ToolbarExtensions()
        {
            // Resolved once here, so each type must be registered in the container before this
            // toolbar is created.
            resultService = Factory.IocInstance.Get<IOffJobResultService>();
            deviceService = Factory.IocInstance.Get<IDeviceService>();
            appStates = Factory.IocInstance.Get<ApplicationStates>();
            GoToDetectionPageTapped = Factory.IocInstance.Get<DisconnectOX1Command>();
            GoToDeviceSettingPageTapped = Factory.IocInstance.Get<NavigateToSettingsPageCommand>();
            GoToPdfReportPageTapped = Factory.IocInstance.Get<NavigateToPDFReportCommand>();
            MoreOptionsMenuTapped = new AsyncCommand(DisplayMenuOptions);
        }

        /// <summary>
        /// Pushes the settings modal only when a session exists; otherwise the menu choice does
        /// nothing.
        /// </summary>
        private void NavigateToDeviceSettingPage()
        {
            if (resultService?.Session != null)
            {
                appStates.PushModalState(ModalPage.DeviceSettings);
            }
        }

        private void NavigateToPdfReportPage()
        {
            if (resultService?.Session == null)
            {
                return;
            }
            // Without a measurement there is nothing to report, so the user is told instead of
            // being sent to the report page.
            if (resultService.CurrentResult?.OlmMeasurement == null)
            {
                // The alert is marshalled to the main thread because this can run from an async
                // menu continuation.
                Device.BeginInvokeOnMainThread(async () => 
                    await appStates.DisplayAlert(Resources.Resources.PdfCreationFailed, Resources.Resources.NoMeasurementMessage, Resources.Resources.Ok));
                return;
            }
            if (ShowNetworkError())
            {
                Device.BeginInvokeOnMainThread(async () => 
                    await appStates.DisplayAlert(Resources.Resources.PdfCreationFailed, Resources.Resources.NoInternetMessage, Resources.Resources.Ok));
                return;
            }
            appStates.PushModalState(ModalPage.PdfReport);
        }

        private bool ShowNetworkError()
        {
            // The configured report type decides below whether internet is needed.
            var rangerResultType = appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.ResultReportType);
            // On-job mode always needs internet; in any mode, a report type other than exactly
            // "Local" (compared ordinally, so "local" counts as different) also needs it, which
            // leaves off-job Local as the only offline case.
            if (appStates.AppMode == ApplicationMode.Onjob && !NetConnectivityExtension.IsConnected())
            {
                return true;
            }
            if (string.CompareOrdinal(LOCAL_REPORT_VALUE, rangerResultType) != 0 && !NetConnectivityExtension.IsConnected())
            {
                return true;
            }

            return false;
        }

        private async System.Threading.Tasks.Task DisplayMenuOptions()
        {
            // The last page in the navigation stack is the one currently shown.
            var currentPage = appStates.GetNavigationPage().Navigation.NavigationStack.LastOrDefault();
            var action = string.Empty;
            // Matched by type name string, so the HomePage menu omits the PDF report entry.
            if (currentPage.GetType().Name == "HomePage")
            {
                // Passing null for the destruction button leaves only Cancel and the listed
                // choices.
                action = await appStates.GetNavigationPage().DisplayActionSheet(OLX, Resources.Resources.Cancel
                    , null, DeviceSettingCommandText, DisconnectCommandText);
            }
            else
            {
                action = await appStates.GetNavigationPage().DisplayActionSheet(OLX, Resources.Resources.Cancel
                    , null, PdfReportText, DeviceSettingCommandText, DisconnectCommandText);
            }

            // Choices are matched by their displayed text; Cancel or a dismissed sheet matches no
            // branch and does nothing.
            if (string.Equals(action, DisconnectCommandText))
            {
                if (deviceService != null)
                {
                    await deviceService.DisconnectAsync();
                }
            }
            else if (string.Equals(action, DeviceSettingCommandText))
            {
                NavigateToDeviceSettingPage();
            }
            else if (string.Equals(action, PdfReportText))
            {
                NavigateToPdfReportPage();
            }
        }
    }
}
