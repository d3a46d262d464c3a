/*
 * Backs a toolbar. The constructor resolves the result service, device service, application states
 * and three commands from the IoC factory and exposes them for binding, plus an options menu
 * command. The menu shows an action sheet whose labels are localized resource strings, then
 * matches the chosen label against the same strings to disconnect, open device settings or open
 * the PDF report. On the home page the PDF option is left out.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Ralsanex.TestFlow.Plugin.OLX.Commands;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public class ToolbarExtensions
    {
        private const string OLX = "OLX";

        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;
        private readonly IDeviceService deviceService;

        public string DisconnectCommandText { get => Resources.Resources.DisconnectFromOX1; }
        public string DeviceSettingCommandText { get => Resources.Resources.OX1Setting; }
        public string PdfReportText { get => Resources.Resources.PdfReport; }

        public ICommand GoToPdfReportPageTapped { get; private set; }
        public ICommand GoToDetectionPageTapped { get; private set; }
        public ICommand MoreOptionsMenuTapped { get; private set; }
        public ICommand GoToDeviceSettingPageTapped { get; private set; }

        public ToolbarExtensions()
        {
            // Everything is resolved once here, so the factory must be set up before this class is
            // created. The private helpers still check the services for null before using them.
            resultService = Factory.IocInstance.Get<IOffJobResultService>();
            deviceService = Factory.IocInstance.Get<IDeviceService>();
            appStates = Factory.IocInstance.Get<ApplicationStates>();

            // GoToDetectionPageTapped is bound to the disconnect command resolved from the
            // container.
            GoToDetectionPageTapped = Factory.IocInstance.Get<DisconnectOX1Command>();
            GoToDeviceSettingPageTapped = Factory.IocInstance.Get<NavigateToSettingsPageCommand>();
            GoToPdfReportPageTapped = Factory.IocInstance.Get<NavigateToPDFReportCommand>();
            MoreOptionsMenuTapped = new AsyncCommand(DisplayMenuOptions);
        }

        /// <summary>
        /// Requires a session but, unlike NavigateToSettingsPageCommand, does not check the modal
        /// stack.
        /// </summary>
        private void NavigateToDeviceSettingPage()
        {
            if (resultService == null || resultService.Session == null)
            {
                return;
            }

            appStates.PushModalState(ApplicationStates.ModalPage.DeviceSettings);
        }

        /// <summary>
        /// Uses the same measurement and network guards as NavigateToPDFReportCommand. Here, a
        /// missing session returns silently first, and the PDF report modal is pushed whatever the
        /// application mode is.
        /// </summary>
        private void NavigateToPdfReportPage()
        {
            if (resultService == null || resultService.Session == null)
            {
                return;
            }

            if (resultService.CurrentResult == null || resultService.CurrentResult.OlmMeasurement == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await appStates.DisplayAlert(Resources.Resources.PdfCreationFailed, Resources.Resources.NoMeasurementMessage, Resources.Resources.Ok);
                });

                return;
            }

            if (!NetConnectivityExtension.IsConnected())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await appStates.DisplayAlert(Resources.Resources.PdfCreationFailed, Resources.Resources.NoInternetMessage, Resources.Resources.Ok);
                });
                
                return;
            }

            appStates.PushModalState(ApplicationStates.ModalPage.PdfReport);
        }

        private async Task DisplayMenuOptions()
        {
            Page actualPage = appStates.GetNavigationPage().Navigation.NavigationStack.LastOrDefault();
            var action = string.Empty;

            // The top page is identified by its class name as a string. An empty stack makes
            // actualPage null, which selects the full menu.
            if (actualPage?.GetType().Name == "HomePage")
            {
                action = await appStates.GetNavigationPage().DisplayActionSheet(
                                                                OLX,
                                                                Resources.Resources.Cancel,
                                                                null,
                                                                DeviceSettingCommandText,
                                                                DisconnectCommandText);
            }
            else
            {
                action = await appStates.GetNavigationPage().DisplayActionSheet(
                                                                OLX,
                                                                Resources.Resources.Cancel,
                                                                null,
                                                                PdfReportText,
                                                                DeviceSettingCommandText,
                                                                DisconnectCommandText); 
            }

            // A dismissed sheet can yield null. The cancel label matches none of the options
            // below, so it also does nothing.
            if (action == null)
            {
                return;
            }

            // Matching is by label text, so if two resources localize to the same text, the
            // earlier branch wins. The disconnect here is awaited, unlike in DisconnectOX1Command.
            if (action.Equals(DisconnectCommandText))
            {
                if (deviceService != null)
                {
                    await deviceService.DisconnectAsync();
                }
            }
            else if (action.Equals(DeviceSettingCommandText))
            {
                NavigateToDeviceSettingPage();
            }
            else if (action.Equals(PdfReportText))
            {
                NavigateToPdfReportPage();
            }
        }

    }
}
