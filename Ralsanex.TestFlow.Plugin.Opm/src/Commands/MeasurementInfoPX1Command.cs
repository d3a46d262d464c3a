/*
 * Opens the measurement information modal for the off-job result held by the result service. If
 * the service, its current result or that result's OPM measurement is missing, an alert is shown
 * on the main thread instead. In on-job or any other mode nothing happens. The modal is pushed
 * only when a device session exists and no modal page is already open.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Commands
{
    /// <summary>
    /// Generic Command to Display the Measurement Information
    /// </summary>
    public class MeasurementInfoPX1Command : DelegateCommand
    {
        private readonly ApplicationStates appStates;

        /// <summary>
        /// Off-job result service
        /// </summary>
        private readonly IOffJobResultService resultService;

        public MeasurementInfoPX1Command(
            ApplicationStates appStates,
            IOffJobResultService resultService)
        {
            this.appStates = appStates;
            this.resultService = resultService;
            this.ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            // Any of the three nulls leads to the same failure alert; the display is posted to the
            // main thread, so Execute returns before the alert appears.
            if (resultService == null || resultService.CurrentResult == null || resultService.CurrentResult.OpmMeasurement == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await appStates.DisplayAlert(
                                Resources.Resources.MeasurementInformationFailed,
                                Resources.Resources.MeasurementInformationFailedMessage,
                                Resources.Resources.Ok);
                });
            }
            else
            {
                if (appStates.AppMode == ApplicationStates.ApplicationMode.Offjob)
                {
                    OpenMeasurementInfoView();
                }
            }
        }

        /// <summary>
        /// Returns false without navigating when there is no session or the navigation page already
        /// has a modal page on its stack, so repeated taps cannot stack a second modal.
        /// </summary>
        private bool OpenMeasurementInfoView()
        {
            if (resultService.Session == null || appStates.GetNavigationPage().Navigation.ModalStack.Count != 0)
            {
                return false;
            }

            appStates.PushModalState(ApplicationStates.ModalPage.MeasurementInformation);

            return true;
        }
    }
}
