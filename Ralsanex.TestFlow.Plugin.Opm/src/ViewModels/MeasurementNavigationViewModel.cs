/*
 * Drives the previous and next arrows and the current record name in a measurement view. It reads
 * the current result and record list from the result service when constructed and again on every
 * OnCurrentMeasureUpdated event. The arrow commands do not change the selection themselves. They
 * publish OnSelectNextMeasurement or OnSelectPreviousMeasurement for another subscriber, which is
 * expected to raise OnCurrentMeasureUpdated in turn. When no OPM session is active, a tap pops the
 * application state instead.
 */
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    class MeasurementNavigationViewModel : BaseViewModel
    {
        private readonly IOffJobResultService resultService;
        private readonly IOpmSessionManager opmSessionManager;
        private readonly ApplicationStates appStates;

        public bool IsMeasureListAvailable
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public string TestRecordName
        {
            get => Get<string>();
            private set => Set(value);
        }

        public ICommand GetNextTestRecordTappedCommand { get;  private set; }

        public ICommand GetPreviousTestRecordTappedCommand { get; private set; }

        public bool IsNextMeasureCommandAvailable
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool IsPreviousMeasureCommandAvailable
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool IsNextMeasureButtonEnabled
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool IsPreviousMeasureButtonEnabled
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public MeasurementNavigationViewModel(ApplicationStates appStates, IOpmSessionManager opmSessionManager, IOffJobResultService resultService, IMessageHub messageHub)
            : base(messageHub)
        {
            this.resultService = resultService;
            this.opmSessionManager = opmSessionManager;
            this.appStates = appStates;

            GetNextTestRecordTappedCommand = new Command(SelectNextTestRecord);
            GetPreviousTestRecordTappedCommand = new Command(SelectPreviousTestRecord);
                        
            // Subscribing before the first explicit update means later changes are picked up once
            // this initial read has run.
            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
            UpdateCurrentMeasure();
        }

        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            UpdateCurrentMeasure();
        }

        private void UpdateCurrentMeasure()
        {
            // Both the current result and the list are needed. Otherwise the panel is hidden, and
            // the arrow flags and record name keep their previous values.
            if (resultService.CurrentResult != null && resultService.TestRecordList != null)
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
            // With no active session there is nothing to navigate, so the tap leaves the current
            // application state.
            if (opmSessionManager.CurrentSession == null)
            {
                appStates.PopApplicationState();
                return;
            }

            // Only announces the request; the arrows update when the resulting
            // OnCurrentMeasureUpdated arrives.
            Publish(new OnSelectNextMeasurement());
        }

        private void SelectPreviousTestRecord()
        {
            // Same session guard as SelectNextTestRecord.
            if (opmSessionManager.CurrentSession == null)
            {
                appStates.PopApplicationState();
                return;
            }

            Publish(new OnSelectPreviousMeasurement());
        }

        private void UpdateNavigationArrow()
        {
            // Example: with 3 records and the current one at index 1, both arrows are on; at index
            // 0 only next is on, and at index 2 only previous. If the current record is not in the
            // list, FindIndex returns -1, so previous is off and next is on for any non-empty
            // list.
            int totalMeasure = resultService.TestRecordList.Count;
            int currentMeasureIndex =
                resultService.TestRecordList.FindIndex(a => a.Id == resultService.CurrentResult.TestRecord.Id);

            // The chained assignment keeps each button's enabled state equal to its command
            // availability.
            IsPreviousMeasureButtonEnabled = 
                IsPreviousMeasureCommandAvailable = currentMeasureIndex > 0;

            IsNextMeasureButtonEnabled = 
                IsNextMeasureCommandAvailable = (totalMeasure - 1) > currentMeasureIndex;
        }
    }
}
