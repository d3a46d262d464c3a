/*
 * Drives the previous and next arrows and the test record name used to step through the off-job
 * result list. It recomputes its state from resultService at construction and on each
 * OnCurrentMeasureUpdated message. Arrow taps only publish OnSelectNextMeasurement or
 * OnSelectPreviousMeasurement, so the actual selection is left to whatever handles those messages.
 * Without a current session, a tap pops the application state instead of publishing.
 */
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using System.Windows.Input;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Easy.MessageHub;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class MeasurementNavigationViewModel : Base.BaseViewModel
    {
        #region FIELDS

        private readonly Services.IOffJobResultService resultService;

        private IOlxSessionManager olxSessionManager;

        private readonly ApplicationStates appStates;

        #endregion

        #region PROPERTIES
        
        public bool IsMeasureListAvailable { get => Get<bool>(); private set => Set(value); }

        public string TestRecordName { get => Get<string>(); private set => Set(value); }

        public ICommand GetNextTestRecordTappedCommand { get; private set; }
        
        public ICommand GetPreviousTestRecordTappedCommand { get; private set; }
        
        public bool IsNextMeasureCommandAvailable { get => Get<bool>(); private set => Set(value); }
        
        public bool IsPreviousMeasureCommandAvailable { get => Get<bool>(); private set => Set(value); }
        
        public bool IsNextMeasureButtonEnabled { get => Get<bool>(); private set => Set(value); }
        
        public bool IsPreviousMeasureButtonEnabled { get => Get<bool>(); private set => Set(value); }
        #endregion

        public MeasurementNavigationViewModel(ApplicationStates appStates, IOlxSessionManager olxSessionManager, Services.IOffJobResultService resultService, IMessageHub messageHub)
            : base(messageHub)
        {
            this.resultService = resultService; 
            this.olxSessionManager = olxSessionManager;
            this.appStates = appStates;

            GetNextTestRecordTappedCommand = new Command(SelectNextTestRecord);
            GetPreviousTestRecordTappedCommand = new Command(SelectPreviousTestRecord);

            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
            UpdateCurrentMeasure();
        }

        void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            UpdateCurrentMeasure();
        }

        private void UpdateCurrentMeasure()
        {
            // Both the current result and the list are needed. If either is missing, only
            // IsMeasureListAvailable turns false, and the name and arrow flags keep their last
            // values.
            if (resultService.CurrentResult != null
                && resultService.TestRecordList != null)
            {
                UpdateNavigationArrow();
                TestRecordName = resultService.CurrentResult.TestRecord.Name;
                IsMeasureListAvailable = true;
            }
            else
            {
                IsMeasureListAvailable = false;
            }
        }

        private void SelectNextTestRecord()
        {
            // With no current session, the tap pops the application state and publishes nothing.
            if (olxSessionManager.CurrentSession == null)
            {
                appStates.PopApplicationState();
                return;
            }

            Publish(new OnSelectNextMeasurement());
        }

        private void SelectPreviousTestRecord()
        {
            if (olxSessionManager.CurrentSession == null)
            {
                appStates.PopApplicationState();
                return;
            }

            Publish(new OnSelectPreviousMeasurement());
        }

        private void UpdateNavigationArrow()
        {
    
            // Position of the current record, matched by ResultId, within the list.
            var size = resultService.TestRecordList.Count;

            var index = resultService.TestRecordList.FindIndex(
                the => the.ResultId == resultService.CurrentResult.TestRecord.ResultId);

            // Example with 3 records: index 0 disables Previous and enables Next (2 > 0), and
            // index 2 enables Previous and disables Next (2 > 2 is false). A record that is not in
            // the list gives -1. That disables Previous but enables Next whenever the list is
            // non-empty.
            IsPreviousMeasureButtonEnabled = IsPreviousMeasureCommandAvailable = index > 0;
            IsNextMeasureButtonEnabled = IsNextMeasureCommandAvailable = size - 1 > index;
        }
    }
}
