/*
 * Watches application navigation state to keep the selected job's synchronization in step with
 * what the user is viewing. A change of selected page or modal page recomputes Synchronization,
 * and a modal page change also increments ValidateLogin, whose change notification listeners can
 * observe. A change of current test moves the subscription to the new test so that its attention
 * request also triggers a recompute. DeleteJob closes whichever page or popup shows the deleted
 * selected job, tells the user in the background, returns to the job list and clears the
 * selection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Login;
using Ralsanex.TestFlowNG.ViewModels.Tests;

namespace Ralsanex.TestFlowNG.ViewModels.Jobs
{
	public class JobsApplicationStateObserver : NotifierObject
	{
		public static readonly string PropertySelectedJob = "SelectedJob";
		public static readonly string PropertySynchronization = "Synchronization";
		public static readonly string PropertyValidateLogin = "ValidateLogin";
		private readonly ApplicationStates _appStates;
		private readonly TestFlowDialogService _dialogService;
		private JobViewModel _selectedJob;
		private bool _synchronization;
	    /// <summary>
	    /// A running count that goes up by one on every modal page change.
	    /// </summary>
	    private int _validateLogin = 0;

        private TestItemViewModel _currentTest;
		public JobsApplicationStateObserver(ApplicationStates appStates, TestFlowDialogService dialogService)
		{
			_appStates = appStates;
			_dialogService = dialogService;

			_appStates.PropertyChanged += AppStatesOnPropertyChanged;
		}

		private void AppStatesOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var refreshEvent = false;
			if (e.PropertyName == ApplicationStates.PropertySelectedPage)
			{
				refreshEvent = true;
			}
            else if (e.PropertyName == ApplicationStates.PropertySelectedModalPage)
            {
                refreshEvent = true;
                ValidateLogin++;
            }
			else if (e.PropertyName == ApplicationStates.PropertyCurrentTest)
			{
				if (_currentTest != null)
				{
					// Unsubscribe from the previous test first so a replaced test no longer
					// triggers refreshes.
					_currentTest.PropertyChanged -= CurrentTest_PropertyChanged;
				}
				_currentTest = _appStates.CurrentTest;
				// Switching tests does not refresh synchronization by itself; the refresh comes
				// when the new test raises an attention request.
				if (_currentTest != null)
					_currentTest.PropertyChanged += CurrentTest_PropertyChanged;
			}

			if (refreshEvent)
			{
				RefreshSynchronization();
			}
		}

        public int ValidateLogin
        {
            get { return _validateLogin; }
            private set { ChangeProperty(PropertyValidateLogin, value, ref _validateLogin); }
        }
        public JobViewModel SelectedJob
		{
			get { return _selectedJob; }
			set { ChangeProperty(PropertySelectedJob, value, ref _selectedJob); }
		}

		public bool Synchronization
		{
			get { return _synchronization; }
			private set { ChangeProperty(PropertySynchronization, value, ref _synchronization); }
		}

		public void DeleteJob(JobViewModel deletedJob)
		{
			// Only the selected job needs its pages closed; deleting any other job leaves all
			// state, including the selection, untouched.
			if (SelectedJob != deletedJob)
			{
				return;
			}

			try
			{
				var page = _appStates.SelectedPage;
				switch (page)
				{
					case ApplicationStates.Page.JobList:
						switch (_appStates.SelectedModalPage)
						{
							case ApplicationStates.ModalPage.JobProperties:
							case ApplicationStates.ModalPage.JobComments:
							case ApplicationStates.ModalPage.BaseReportGeneration:
						    case ApplicationStates.ModalPage.JobAttachments:
							    _appStates.PopModalPage();
								break;
							default:
                                // On the job list with no job-related modal open, only a duplicate
                                // or self-assign popup is closed; any other popup returns without
                                // a dialog, though finally still clears SelectedJob.
                                switch (_appStates.CurrentPopupPage)
                                {
                                    case ApplicationStates.PopupPage.DuplicateJob:
                                    case ApplicationStates.PopupPage.SelfAssignJob:
                                        _appStates.PopupPopPage();
                                        break;
                                    default:
                                        return;
                                }
								break;
						}
						break;
					case ApplicationStates.Page.IdentifierSummary:
					case ApplicationStates.Page.InJobExtension:
						_appStates.PopModalPage();
						break;
					// On any other page nothing is closed and no dialog appears, but finally still
					// clears the selection.
					default:
						return;
				}

				// Navigation back to the job list happens in the background and only after the
				// dialog has been awaited.
				TaskRunner.Current.RunNotOnUiThread(() =>
				{
					_dialogService.ShowDialogAndWait(DialogMessage.DeletedJobInUse);
					_appStates.SetRootPage(ApplicationStates.Page.JobList);
				});
			}
			finally
			{
				// Cleared through the property so listeners are notified, unlike
				// UnloadSelectedJob.
				SelectedJob = null;
			}

		}

		public void RefreshSynchronization()
		{
			// This step only ever turns SynchroActive off; nothing here turns it back on.
			if (SelectedJob != null && SelectedJob.JobManager != null)
			{
				// && binds tighter than ||, so sync is suspended on the in-job extension page, or
				// on any page while the current test requests attention.
				if (ShouldJobSyncBeSuspended(_appStates.SelectedPage) || _appStates.CurrentTest != null && _appStates.CurrentTest.AttentionRequest)
				{
					SelectedJob.JobManager.SynchroActive = false;
				}
			}

			var page = _appStates.SelectedPage;

			// These three pages report Synchronization true even when the job's sync was just
			// suspended above; elsewhere it is true only while the job edition modal is open.
			if (page == ApplicationStates.Page.JobList || page == ApplicationStates.Page.IdentifierSummary ||
				page == ApplicationStates.Page.InJobExtension)
			{
				Synchronization = true;
				return;
			}

			Synchronization = _appStates.SelectedModalPage == ApplicationStates.ModalPage.JobEdition;
		}

		public void UnloadSelectedJob()
		{
			// Sets the field directly, so no PropertySelectedJob notification is raised.
			_selectedJob = null;
		}

		private bool ShouldJobSyncBeSuspended(ApplicationStates.Page currentPage)
		{
			if (currentPage == ApplicationStates.Page.InJobExtension)
			{
				return true;
			}

			return false;
		}

		private void CurrentTest_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == TestItemViewModel.PropertyAttentionRequest)
			{
				RefreshSynchronization();
			}
		}
	}
}
