/*
 * Opens the PDF report flow after a chain of guards: CanExecute, then a current OLM measurement,
 * then internet access, then the application mode. A missing measurement or network produces an
 * alert queued on the main thread, and Execute returns without waiting for it to be dismissed.
 * Off-job mode opens the PDF report modal, and on-job mode opens the report generation modal.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class NavigateToPDFReportCommand : DelegateCommand
    {
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService offJobResultService;

        public NavigateToPDFReportCommand(ApplicationStates appStates, IOffJobResultService offJobResultService) : base()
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

            // The null checks short-circuit left to right, so CurrentResult is read only when the
            // service exists. The later Session read in the off-job branch relies on this check as
            // well.
            if (offJobResultService == null || offJobResultService.CurrentResult == null || offJobResultService.CurrentResult.OlmMeasurement == null)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await appStates.DisplayAlert(Resources.Resources.PdfCreationFailed, Resources.Resources.NoMeasurementMessage, Resources.Resources.Ok);
                });

                return;
            }

            if (!NetConnectivityExtension.IsConnected())
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await appStates.DisplayAlert(Resources.Resources.PdfCreationFailed, Resources.Resources.NoInternetMessage, Resources.Resources.Ok);
                });

                return;
            }

            // Any mode other than these two does nothing.
            switch (appStates.AppMode)
            {
                case ApplicationStates.ApplicationMode.Offjob:
                    {
                        // Off-job mode needs an open session and an empty modal stack, so the
                        // report is never pushed over another modal. Otherwise the tap is ignored
                        // silently.
                        if (offJobResultService.Session == null || appStates.GetNavigationPage().Navigation.ModalStack.Count != 0)
                        {
                            return;
                        }

                        appStates.PushModalState(ApplicationStates.ModalPage.PdfReport);
                    }
                    break;
                case ApplicationStates.ApplicationMode.Onjob:
                    {
                        appStates.PushModalState(ApplicationStates.ModalPage.ReportGeneration);
                    }
                    break;
            }
        }
    }
}
