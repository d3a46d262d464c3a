/*
 * Opens a report page for the current measurement, choosing the modal page by application mode.
 * Before navigating it checks, in order, that a measurement is loaded and that the network
 * requirement is met; on either failure it shows an alert on the main thread and stops. In off-job
 * mode it also needs an open session and an empty modal stack.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlowMobile.SDK;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class NavigateToPDFReportCommand : DelegateCommand
    {
        /// <summary>
        /// Licensee value for which off-job mode does not require a network connection.
        /// </summary>
        private const string LOCAL_REPORT_VALUE = "Local";

        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService offJobResultService;

        public NavigateToPDFReportCommand(ApplicationStates appStates, IOffJobResultService offJobResultService)
        {
            this.appStates = appStates;
            this.offJobResultService = offJobResultService;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            // Also covers a missing service, so offJobResultService is known to be non-null in
            // every later step.
            if (offJobResultService == null || offJobResultService.CurrentResult == null ||
                offJobResultService.CurrentResult.OlmMeasurement == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await appStates.DisplayAlert(
                        Resources.Resources.PdfCreationFailed,
                        Resources.Resources.NoMeasurementMessage,
                        Resources.Resources.Ok);
                });

                return;
            }

            if (ShowNetworkError())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await appStates.DisplayAlert(
                        Resources.Resources.PdfCreationFailed,
                        Resources.Resources.NoInternetMessage,
                        Resources.Resources.Ok);
                });

                return;
            }

            // Modes other than these two fall through without navigating.
            switch (appStates.AppMode)
            {
                case ApplicationStates.ApplicationMode.Offjob:
                    // Returns silently, with no alert, when there is no session or when any modal
                    // page is already open.
                    if (offJobResultService.Session == null ||
                        appStates.GetNavigationPage().Navigation.ModalStack.Count != 0)
                    {
                        return;
                    }

                    appStates.PushModalState(ApplicationStates.ModalPage.PdfReport);
                    break;
                case ApplicationStates.ApplicationMode.Onjob:
                    appStates.PushModalState(ApplicationStates.ModalPage.ReportGeneration);
                    break;
            }
        }

        /// <summary>
        /// Returns true when a connection is needed but missing: always in on-job mode, and in any
        /// mode when the licensee differs from the local value. Example: off-job mode with licensee
        /// Local while offline gives false; off-job mode with another licensee while offline gives
        /// true.
        /// </summary>
        private bool ShowNetworkError()
        {
            var deviceName = appStates.TestFlowHandle.GetTestFlowInformation(TestFlowInformation.Licensee);

            if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob && !NetConnectivityExtension.IsConnected())
            {
                return true;
            }

            if (string.CompareOrdinal(LOCAL_REPORT_VALUE, deviceName) != 0 &&
                    !NetConnectivityExtension.IsConnected())
            {
                return true;
            }

            return false;
        }
    }
}
