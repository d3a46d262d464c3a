/*
 * Opens an external map at the location recorded for one test of the selected job. ExecuteInternal
 * passes the item to a private Execute overload, which C# picks over Execute(object) because
 * TestItemViewModel is the more specific type, and it logs any exception rather than showing it.
 * Guards run in order, each ending with a dialog: user attention pending, acquisition running, no
 * connectivity, and an NA verdict. Then the geolocation is fetched under a progress display, a
 * null result or an empty coordinate is rejected, and both values are parsed as doubles.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.App.Services;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class OpenMapCommand : ExecutingDelegateCommand
    {
        readonly TestFlowDialogService dialogService;
        readonly JobsViewModel jobsViewModel;
        readonly IOpenMapService openMapService;
        readonly TFSApiService tfsApiService;

        public OpenMapCommand(TestFlowDialogService dialogService, JobsViewModel jobsViewModel, TFSApiService tfsApiService,IOpenMapService openMapService)
        {
            this.dialogService = dialogService;
            this.jobsViewModel = jobsViewModel;
            this.openMapService = openMapService;
            this.tfsApiService = tfsApiService;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            if (!(parameter is TestItemViewModel))
            {
                return false;
            }
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            TestItemViewModel testItemViewModel = parameter as TestItemViewModel;

            try
            {
                Execute(testItemViewModel);
            }

            catch (Exception ex)
            {
                Log.LogError(this, ex);
            }
        }

        private void Execute(TestItemViewModel testItem)
        {
            JobViewModel jobViewModel = jobsViewModel.SelectedJob;
            if (jobViewModel.IsAnyTestAttentionRequestInProgress())
            {
                dialogService.ShowDialogAndWait(DialogMessage.UserAttentionRequest);
                return;
            }
            if (jobViewModel.IsAnyTestAcquisitionInProgress())
            {
                Mvvm.Dialog.IDialogInfo acquisitionInProgressDialog = dialogService.GetDialogInfo(DialogMessage.AcquisitionInProgress);
                // Only this guard customises its message, inserting the test's name.
                acquisitionInProgressDialog.Message = String.Format(ResourceTestFlowMobile.ERROR_MESSAGE_TEST_INPROGRESS, testItem.TestName);
                dialogService.ShowDialogAndWait(acquisitionInProgressDialog);
                return;
            }

            // Connectivity comes from the synchronization service's Online flag; the lookup below
            // calls the API service.
            if (!SynchronizationService.Instance.Online)
            {
                dialogService.ShowDialogAndWait(DialogMessage.LocationErrorInternetConnectivity);
                return;
            }
            if (testItem.Verdict == TestVerdict.NA)
            {
                dialogService.ShowDialogAndWait(DialogMessage.LocationErrorNoDataAvailable);
                return;
            }

            Geolocation _geoLocation;
            using (dialogService.DisplayProgress(ResourceTestFlowMobile.OPENING_MAP_WAIT_MESSAGE))
            {
                // The progress display ends as soon as the lookup returns, before any result
                // dialog is shown.
                _geoLocation = tfsApiService.RetrieveGeoLocation(jobViewModel.Job.ObjectUniqueIdentifier.ToString(), testItem.TestObjectUniqueIdentifier.ToString());
            }

            if (_geoLocation == null)
            {
                // On a null result, the service's own ErrorDialogMessage is shown rather than a
                // fixed message.
                dialogService.ShowDialogAndWait(tfsApiService.ErrorDialogMessage);
                return;
            }

            if (String.IsNullOrEmpty(_geoLocation.Lat) || String.IsNullOrEmpty(_geoLocation.Long))
            {
                dialogService.ShowDialogAndWait(DialogMessage.LocationErrorNoDataAvailable);
                return;
            }

            // InvariantCulture makes '.' the decimal separator whatever the device culture, so Lat
            // "48.137" and Long "11.575" give 48.137 and 11.575; a non-numeric string throws
            // FormatException, which ExecuteInternal logs.
            var latval = double.Parse(_geoLocation.Lat, System.Globalization.CultureInfo.InvariantCulture);
            var longval = double.Parse(_geoLocation.Long, System.Globalization.CultureInfo.InvariantCulture);
            openMapService.OpenMapUrl(latval, longval);
        }
    }
}
