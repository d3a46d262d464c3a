/*
 * Shows the name of the current measurement and whether it has a previous or next neighbour, based
 * on where the result service's current result sits in its test record list. The state is
 * recomputed when the view model is built and on each OnCurrentMeasureUpdated message. The next
 * and previous commands do not move through the list themselves. When a device session is open
 * they publish OnSelectNextMeasurement or OnSelectPreviousMeasurement for other code to act on.
 * When no session is open they pop the application state instead.
 */
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Events;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class MeasurementNavigationViewModel : BaseViewModel
    {
        #region Private
        private readonly IOffJobResultService resultService;
        private readonly ApplicationStates appStates;
        private IOlxSessionManager olxSessionManager;
        #endregion

        #region Public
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
        public ICommand GetNextTestRecordTappedCommand { get; private set; }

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
        #endregion

        #region Constructor
        public MeasurementNavigationViewModel(ApplicationStates appStates,
                                              IOlxSessionManager olxSessionManager,
                                              IOffJobResultService resultService,
                                              IMessageHub messageHub)
                                              : base(messageHub)
        {
            this.resultService = resultService;
            this.olxSessionManager = olxSessionManager;
            this.appStates = appStates;
            GetNextTestRecordTappedCommand = new Command(SelectNextTestRecord);
            GetPreviousTestRecordTappedCommand = new Command(SelectPreviousTestRecord);

            // The subscription catches later changes, and the direct call that follows sets the
            // flags and name from whatever result is already current when the view model is built.
            Subscribe<OnCurrentMeasureUpdated>(UpdateCurrentMeasure);
            UpdateCurrentMeasure();
        }
        #endregion

        #region Functional

        private void UpdateCurrentMeasure(OnCurrentMeasureUpdated obj)
        {
            UpdateCurrentMeasure();
        }

        private void UpdateCurrentMeasure()
        {
            // Both values must be non-null because UpdateNavigationArrow dereferences the list and
            // the current record. In the else branch only IsMeasureListAvailable changes, so
            // TestRecordName and the arrow flags keep their last values.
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

        /// <summary>
        /// With no open device session, tapping next pops the application state rather than
        /// publishing a navigation event.
        /// </summary>
        void SelectNextTestRecord()
        {
            if(olxSessionManager.CurrentSession == null)
            {
                appStates.PopApplicationState();
            }
            else
            {
                Publish(new OnSelectNextMeasurement());
            }
        }

        /// <summary>
        /// Mirrors SelectNextTestRecord: it pops the application state when no session is open, and
        /// otherwise publishes the previous-measurement event.
        /// </summary>
        void SelectPreviousTestRecord()
        {
            if (olxSessionManager.CurrentSession == null)
            {
                appStates.PopApplicationState();
            }
            else
            {
                Publish(new OnSelectPreviousMeasurement());
            }
        }

        /// <summary>
        /// The current record is located by ResultId, and each command flag is set to the same
        /// value as its button flag. Example with 3 records: index 0 enables only next (2 &gt; 0),
        /// index 2 enables only previous, and index 1 enables both. If no ResultId matches,
        /// FindIndex gives -1, so previous is off and next is on for any non-empty list.
        /// </summary>
        private void UpdateNavigationArrow()
        {
            var count = resultService.TestRecordList.Count;
            var index = resultService.TestRecordList.FindIndex(a => a.ResultId == resultService.CurrentResult.TestRecord.ResultId);
            IsPreviousMeasureButtonEnabled = IsPreviousMeasureCommandAvailable = index > 0;
            IsNextMeasureButtonEnabled = IsNextMeasureCommandAvailable = (count - 1) > index;
        }

        #endregion
    }
}
