/*
 * Starts PDF report display for the current off-job result, choosing the modal page by application
 * mode. It alerts when no OPM measurement is available, then alerts when ShowNetworkError finds
 * that the report path needs internet and there is none. Off-job mode opens PdfReport only with a
 * device session and an empty modal stack; on-job mode opens ReportGeneration unconditionally.
 * Both alerts are posted to the main thread.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.Opm.Extensions;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Commands
{
    /// <summary>
    /// Generic Command to Display the PDF Report Information
    /// </summary>
    class PDFReportPX1Command : DelegateCommand
    {
        /// <summary>
        /// Compared with the selected report-generation setting; any other value is treated as
        /// needing network access.
        /// </summary>
        private const string LOCAL = "Local";

        private readonly ApplicationStates appStates;

        /// <summary>
        /// Off-job result service
        /// </summary>
        private readonly IOffJobResultService offJobResultService;

        public PDFReportPX1Command(
            ApplicationStates appStates,
            IOffJobResultService offJobResultService)
        {
            this.appStates = appStates;
            this.offJobResultService = offJobResultService;
            this.ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            // Checked before the network test, so a missing measurement shows this message even
            // when offline.
            if (offJobResultService == null || offJobResultService.CurrentResult == null || offJobResultService.CurrentResult.OpmMeasurement == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                   {
                       await appStates.DisplayAlert(
                                   Resources.Resources.PdfCreationFailed,
                                   Resources.Resources.NoMeasurementMessage,
                                   Resources.Resources.Ok);
                   });
            }
            else if (ShowNetworkError())
            {
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        await appStates.DisplayAlert(
                                   Resources.Resources.PdfCreationFailed,
                                   Resources.Resources.InternetNotAvailable,
                                   Resources.Resources.Ok);
                    });
            }
            else
            {
                switch (appStates.AppMode)
                {
                    case ApplicationStates.ApplicationMode.Offjob:
                        // Leaves without any feedback when there is no session or a modal page is
                        // already showing.
                        if (offJobResultService.Session == null || appStates.GetNavigationPage().Navigation.ModalStack.Count != 0)
                        {
                            break;
                        }
                        appStates.PushModalState(ApplicationStates.ModalPage.PdfReport);
                        break;
                    case ApplicationStates.ApplicationMode.Onjob:
                        appStates.PushModalState(ApplicationStates.ModalPage.ReportGeneration);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true when offline and either the app is on-job or the selection is not exactly
        /// LOCAL. The ordinal compare makes case matter and counts a null selection as non-local.
        /// Example: off-job with "Local" never errors; off-job with any other selection errors only
        /// when not connected.
        /// </summary>
        private bool ShowNetworkError()
        {
            var urlSelection = appStates.TestFlowHandle.GetTestFlowInformation(Ralsanex.TestFlowMobile.SDK.TestFlowInformation.SelectedReportGeneration);
            if (appStates.AppMode == ApplicationStates.ApplicationMode.Onjob && !NetConnectivityExtension.IsConnected())
            {
                return true;
            }
            else if (string.CompareOrdinal(LOCAL, urlSelection) != 0 && !NetConnectivityExtension.IsConnected())
            {
                return true;
            }
            return false;
        }
    }
}
