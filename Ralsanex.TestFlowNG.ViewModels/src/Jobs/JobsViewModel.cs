/*
 * Keeps the visible job list in step with a JobModelList, holding template jobs in a separate
 * collection. Refresh applies the notifier's pending Added, Modified and Deleted changes under
 * _synchronizationLock, but only while logged in and synchronization is active. When logged out,
 * it clears both collections and resets the notifier. Login changes, the shared
 * JobsApplicationStateObserver and, while synchronization is on, UpdateCount notifications from
 * the notifier all trigger Refresh. Selection lives in the observer, checking a job unchecks the
 * other visible ones, and Dispose detaches the handlers attached here.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Jobs
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;
    using TestFlowNG.ViewModels.Commands;
    using TestFlowNG.ViewModels.Dialog;
    using Ralsanex.Mvvm;
    using Ralsanex.TestFlow.JobManager.Client;
    using Ralsanex.TestFlow.JobManager.Definitions;
    using Ralsanex.TestFlow.Utility.Network;
    using Ralsanex.TestFlowNG.ViewModels.Common;
    using Ralsanex.TestFlowNG.ViewModels.Tests;
    using Ralsanex.TestFlowNGMobile.BusinessLogic;
    using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
    using JobModelListNotifier = Ralsanex.TestFlowNGMobile.BusinessLogic.JobModelList.Notifier;
    using JobModelListChange = Ralsanex.TestFlowNGMobile.BusinessLogic.JobModelList.Change;
    using JobModelListChangeType = Ralsanex.TestFlowNGMobile.BusinessLogic.JobModelList.ChangeType;

    public class JobsViewModel : BaseViewModel
    {
        #region Properties Names

        /// <summary>
        /// Shared holder of the selection and the synchronization flag; its property changes drive
        /// RefreshSynchronization and Refresh.
        /// </summary>
        private readonly JobsApplicationStateObserver _jobsApplicationStateObserver;
        private readonly ViewModelFactory _viewModelFactory;
        /// <summary>
        /// Source of the pending job changes read by Refresh; created in the constructor, reset on
        /// logout, disposed in Dispose.
        /// </summary>
        private readonly JobModelListNotifier _jobModelsNotifier;

        public static readonly string PropertyJobs = "Jobs";
        public static readonly string PropertyJobsUpdated = "JobsUpdated";
        public static readonly string PropertySelectedJob = "SelectedJob";
        public static readonly string PropertySynchronizationStatus = "SynchronizationStatus";
        public static readonly string PropertyOpenJobCommand = "OpenJobCommand";
        public static readonly string PropertyEditJobProperties = "EditJobProperties";
        public static readonly string PropertyEditJobComment = "EditJobComment";
        public static readonly string PropertyAssignJob = "AssignJob";
        public static readonly string PropertyCheckedCount = "CheckedCount";
        public static readonly string PropertyIsEmpty = "IsEmpty";

        public static readonly string PropertyEditJobCommand = "EditJobCommand";
        public static readonly string PropertyLoggedIn = "LoggedIn";
        public static readonly string PropertyLoggingValidated = "LoggingValidated";
        public static readonly string PropertyDuplicateJobGuidToCheck = "DuplicateJobGuidToCheck";
        public static readonly string PropertyCreateJobCommand = "CreateJobCommand";
        public static readonly string PropertyViewAttachment = "ViewJobAttachment";
        public static readonly string PropertyEditJobPageToolbarItem = "EditJobPageToolbarItem";

        private bool _loggedIn;
        private bool _loggingValidated;
        private bool _isEmpty;
        private readonly SynchronizationService _synchronizationService;
        private readonly LoginModel _loginModel;

        private int _checkedCount;
        private bool _jobsUpdated;

        /// <summary>
        /// Id of a duplicated job awaiting addition; AddJob checks the matching job and clears this
        /// after the next non-template addition.
        /// </summary>
        private Guid _duplicateJobGuidToCheck;

        #endregion

        #region Public properties

        public SynchronizationStatusViewModel SynchronizationStatus { get; private set; }

        public ResultFileUploadProgressViewModel ResultFileUploadProgress { get; private set; }

        public JobsCountViewModel JobsCountViewModel { get; private set; }

        /// <summary>
        /// Guards _synchronizationActive and the application of changes in Refresh, which can run
        /// on a background task.
        /// </summary>
        private readonly object _synchronizationLock = new object();
        private bool _disposed = false;
        /// <summary>
        /// True while the notifier handler is attached; Refresh applies changes only when this is
        /// set.
        /// </summary>
        private bool _synchronizationActive = false;

        public JobsViewModel(JobModelList jobModels, ViewModelFactory viewModelFactory,
                             CommandFactory commandFactory, SynchronizationService synchronizationService, LoginModel loginModel)
        {
            _viewModelFactory = viewModelFactory;
            _synchronizationService = synchronizationService;
            _loginModel = loginModel;

            this.SynchronizationStatus =
                this._viewModelFactory.Get<SynchronizationStatusViewModel>();

            this.ResultFileUploadProgress =
                this._viewModelFactory.Get<ResultFileUploadProgressViewModel>();

            JobsCountViewModel = viewModelFactory.Get<JobsCountViewModel>();

            // Each command is built by the factory on first access of its property, not here.
            _createJobCommand = new Ralsanex.Mvvm.Lazy<ICommand>(() => commandFactory.Get<CreateJobCommand>());
            _openJobCommand = new Ralsanex.Mvvm.Lazy<ICommand>(() => commandFactory.Get<OpenJobsCommand>());
            _editJobPropertiesCommand = new Ralsanex.Mvvm.Lazy<ICommand>(() => commandFactory.Get<EditJobPropertiesCommandFromJobList>());
            _editJobCommentCommand = new Ralsanex.Mvvm.Lazy<ICommand>(() => commandFactory.Get<EditJobCommentFromJobListCommand>());
            _assignJobCommand = new Ralsanex.Mvvm.Lazy<ICommand>(() => commandFactory.Get<ValidateJobAssignmentFromJobListCommand>());
            _editJobCommand = new Ralsanex.Mvvm.Lazy<ICommand>(() => commandFactory.Get<OpenEditJobCommand>());
            _viewJobAttachmentCommand = new Ralsanex.Mvvm.Lazy<ICommand>(() => commandFactory.Get<ViewJobAttachmentFromJobListCommand>());
            editJobPageToolbarItemCommand =
                new Ralsanex.Mvvm.Lazy<ICommand>(() => commandFactory.Get<EditJobPageToolbarItemCommand>());
            // Created before the handlers below are attached, as those handlers lead to Refresh,
            // which uses both collections.
            _jobs = new JobsCollection();
            _templateJobs = new JobsCollection();

            _jobsApplicationStateObserver = viewModelFactory.Get<JobsApplicationStateObserver>();
            _jobsApplicationStateObserver.PropertyChanged += JobsApplicationStateObserverOnPropertyChanged;
            this._synchronizationService.PropertyChanged += this.SynchronizationServiceOnPropertyChanged;

            // The notifier handler is not attached here; RefreshSynchronization attaches it when
            // synchronization turns on.
            _jobModelsNotifier = jobModels.CreateNotifier();

            // Initial login state is read before subscribing, so LoggedIn and LoggingValidated
            // hold values from the start.
            this.RefreshLogin();
            _loginModel.PropertyChanged += this.LoginModelOnChanged;
            
            // Starts empty and not updated until a Refresh applies changes.
            IsEmpty = true;
            JobsUpdated = false;
        }

        private void LoginModelOnChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsLoggedIn changes trigger a Refresh; other login properties are ignored.
            if (e.PropertyName == LoginModel.PropertyIsLoggedIn)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Selection changes are re-raised under this view model's own name, synchronization
        /// changes toggle the notifier subscription, and login validation refreshes the list.
        /// </summary>
        private void JobsApplicationStateObserverOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == JobsApplicationStateObserver.PropertySelectedJob)
            {
                this.OnPropertyChanged(PropertySelectedJob);
            }
            else if (e.PropertyName == JobsApplicationStateObserver.PropertySynchronization)
            {
                this.RefreshSynchronization();
            }
            else if (e.PropertyName == JobsApplicationStateObserver.PropertyValidateLogin)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Applies the observer's Synchronization flag once per change. Turning on sets
        /// _synchronizationActive before the task starts, so a repeated request returns early. The
        /// task runs a full Refresh off the UI thread and only then attaches the notifier handler.
        /// Turning off detaches the handler, and later Refresh calls skip change processing.
        /// </summary>
        private void RefreshSynchronization()
        {
            lock (_synchronizationLock)
            {
                if (_jobsApplicationStateObserver.Synchronization)
                {
                    if (_synchronizationActive)
                    {
                        return;
                    }
                    _synchronizationActive = true;

                    // Refresh takes _synchronizationLock itself, so it waits if this block still
                    // holds the lock.
                    TaskRunner.Current.RunNotOnUiThread(() =>
                    {
                        this.Refresh();
                        _jobModelsNotifier.PropertyChanged += JobModelsNotifierOnPropertyChanged;
                    });
                }
                else
                {
                    if (!_synchronizationActive)
                    {
                        return;
                    }
                    _synchronizationActive = false;

                    _jobModelsNotifier.PropertyChanged -= JobModelsNotifierOnPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Makes the observer recompute its Synchronization flag, then applies the flag here
        /// directly; if the observer also raises its change event, the repeated call returns early
        /// on _synchronizationActive.
        /// </summary>
        public void ActivateFirstTimeSynchronization()
        {
            _jobsApplicationStateObserver.RefreshSynchronization();
            this.RefreshSynchronization();
        }

        private void JobModelsNotifierOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Filters on the change name JobStatusViewModel uses for its update counter; each such
            // change re-reads all pending changes.
            if (e.PropertyName == JobStatusViewModel.PropertyUpdateCount)
            {
                Refresh();
            }
        }

        public bool LoggedIn
        {
            get { return _loggedIn; }
            private set { ChangeProperty(PropertyLoggedIn, value, ref _loggedIn); }
        }

        public bool LoggingValidated
        {
            get { return _loggingValidated; }
            private set { ChangeProperty(PropertyLoggingValidated, value, ref _loggingValidated); }
        }

        public bool IsEmpty
        {
            get { return _isEmpty; }
            private set { ChangeProperty(PropertyIsEmpty, value, ref _isEmpty); }
        }

        public bool JobsUpdated
        {
            get { return _jobsUpdated; }
            private set { ChangeProperty(PropertyJobsUpdated, value, ref _jobsUpdated); }
        }

        /// <summary>
        /// The _disposed flag makes a second call do nothing. The notifier handler is detached even
        /// if synchronization never attached it, since removing an absent handler has no effect.
        /// The notifier is then disposed and the loaded jobs are unloaded.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                base.Dispose();
                this._synchronizationService.PropertyChanged -= this.SynchronizationServiceOnPropertyChanged;
                _jobsApplicationStateObserver.PropertyChanged -= JobsApplicationStateObserverOnPropertyChanged;
                _loginModel.PropertyChanged -= this.LoginModelOnChanged;
                _jobModelsNotifier.PropertyChanged -= JobModelsNotifierOnPropertyChanged;
                _jobModelsNotifier.Dispose();
                UnloadJobs();
            }
        }

        private void SynchronizationServiceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the service's online state changes, each listed job's sync status is refreshed;
            // the list itself is not re-read.
            if (e.PropertyName == SynchronizationService.PropertyOnline)
            {
                this.RefreshJobsSyncStatus();
            }
        }

        #endregion

        #region Commands

        private readonly Ralsanex.Mvvm.Lazy<ICommand> _openJobCommand;
        private readonly Ralsanex.Mvvm.Lazy<ICommand> _editJobPropertiesCommand;
        private readonly Ralsanex.Mvvm.Lazy<ICommand> _editJobCommentCommand;
        private readonly Ralsanex.Mvvm.Lazy<ICommand> _assignJobCommand;
        private readonly Ralsanex.Mvvm.Lazy<ICommand> _editJobCommand;
        private readonly Ralsanex.Mvvm.Lazy<ICommand> _viewJobAttachmentCommand;
        private readonly Ralsanex.Mvvm.Lazy<ICommand> _createJobCommand;

        public ICommand AssignJob
        {
            get { return _assignJobCommand.Value; }
        }

        public ICommand ViewJobAttachment
        {
            get { return _viewJobAttachmentCommand.Value; }
        }

        public ICommand EditJobCommand
        {
            get { return _editJobCommand.Value; }
        }

        public ICommand OpenJobCommand
        {
            get { return _openJobCommand.Value; }
        }

        public ICommand EditJobProperties
        {
            get { return _editJobPropertiesCommand.Value; }
        }

        public ICommand EditJobComment
        {
            get { return _editJobCommentCommand.Value; }
        }

        public ICommand CreateJobCommand
        {
            get { return _createJobCommand.Value; }
        }

        private readonly Ralsanex.Mvvm.Lazy<ICommand> editJobPageToolbarItemCommand;

        public ICommand EditJobPageToolbarItem
        {
            get { return editJobPageToolbarItemCommand.Value; }
        }

        #endregion

        #region Methods

        #region Selection

        /// <summary>
        /// _jobs backs the visible Jobs list; _templateJobs holds template jobs, which are searched
        /// for selection and removal but not shown or counted by IsEmpty.
        /// </summary>
        private readonly JobsCollection _jobs;
        private readonly JobsCollection _templateJobs;

        public ObservableCollection<JobViewModel> Jobs
        {
            get { return _jobs; }
        }

        public int CheckedCount
        {
            get { return _checkedCount; }
            private set { ChangeProperty(PropertyCheckedCount, value, ref _checkedCount); }
        }

        public Guid DuplicateJobGuidToCheck
        {
            get { return _duplicateJobGuidToCheck; }
            private set
            {
                ChangeProperty(PropertyDuplicateJobGuidToCheck, value, ref _duplicateJobGuidToCheck);
            }
        }

        public JobViewModel SelectedJob
        {
            // Read from the shared observer; changes to it reach this view model through the
            // observer's handler above.
            get { return _jobsApplicationStateObserver.SelectedJob; }
        }

        /// <summary>
        /// Does nothing when the id is already selected. Otherwise every visible job is unloaded
        /// first, then the id is looked up in Jobs and then in the templates; an unknown id sets
        /// the selection to null.
        /// </summary>
        public void SetSelectedJob(Guid jobId)
        {
            if (SelectedJob != null && SelectedJob.JobGuid == jobId)
            {
                return;
            }

            UnloadJobs();

            var job = Jobs.FirstOrDefault(x => x.JobGuid == jobId);

            if (job == null)
            {
                job = _templateJobs.FirstOrDefault(x => x.JobGuid == jobId);
            }

            _jobsApplicationStateObserver.SelectedJob = job;
        }

        public void LoadSelectedJob()
        {
            // No-op when nothing is selected.
            if (SelectedJob != null)
            {
                SelectedJob.Load();
            }
        }

        public void UnloadSelectedJob()
        {
            _jobsApplicationStateObserver.UnloadSelectedJob();
        }

        private void UnloadJobs()
        {
            _jobs.UnloadJobs();
        }

        private void RefreshJobsSyncStatus()
        {
            _jobs.RefreshJobsSyncStatus();
        }

        public DialogMessage CanQuitOrExecuteNewTest(TestItemViewModel currentTest)
        {
            return _jobs.CanQuitOrExecuteNewTest(currentTest);
        }

        /// <summary>
        /// Returns checked jobViewModels.
        /// </summary>
        public List<JobViewModel> GetCheckedJobs()
        {
            return _jobs.GetCheckedJobs();
        }

        /// <summary>
        /// Uncheck all jobs.
        /// </summary>
        public void UncheckedJobs()
        {
            _jobs.UncheckedJobs();
        }


        #endregion

        #region Refresh

        /// <summary>
        /// Refresh the login value.
        /// </summary>
        private bool RefreshLogin()
        {
            // IsLoggedIn is nullable: no value means login is not validated yet, which counts as
            // logged out.
            var loggedIn = _loginModel.IsLoggedIn;

            if (loggedIn.HasValue)
            {
                LoggingValidated = true;
                LoggedIn = loggedIn.Value;
            }
            else
            {
                LoggingValidated = false;
                LoggedIn = false;
            }

            // Returns the stored value so Refresh can branch on it.
            return LoggedIn;
        }

        /// <summary>
        /// Runs from UI handlers and from the background task started in RefreshSynchronization.
        /// JobsUpdated stays false while the lock is held and becomes true only after changes are
        /// applied. An exception is written to the console and rethrown.
        /// </summary>
        private void Refresh()
        {
            try
            {
                var loggedIn = this.RefreshLogin();

                lock (_synchronizationLock)
                {
                    JobsUpdated = false;

                    // Clear layout
                    if (!loggedIn)
                    {
                        // Logging out empties both collections and resets the notifier; IsEmpty
                        // then follows the empty Jobs list.
                        this.Jobs.Clear();
                        _templateJobs.Clear();

                        _jobModelsNotifier.Reset();

                        this.RefreshEmpty();
                    }
                    else
                    {
                        // Logged in but synchronization off: the method returns with JobsUpdated
                        // still false and the pending changes unread.
                        if (!_synchronizationActive)
                        {
                            return;
                        }

                        // Iterate through job changes and refresh the impacted jobs.
                        foreach (var change in _jobModelsNotifier.GetChanges())
                        {
                            JobModel jm = change.JobModel;
                            switch (change.ChangeType)
                            {
                                case JobModelListChangeType.Added:
                                    AddJob(jm);
                                    break;
                                case JobModelListChangeType.Modified:
                                    // Only visible jobs are looked up; a Modified change for a
                                    // template or an unlisted job has no effect.
                                    JobViewModel viewModel = Jobs.FirstOrDefault(x => x.JobGuid == jm.JobId);
                                    if (viewModel != null)
                                    {
                                        viewModel.Refresh(jm);
                                    }
                                    break;
                                case JobModelListChangeType.Deleted:
                                    RemoveJob(jm);
                                    break;
                            }
                        }

                        JobsUpdated = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Creates a fresh JobViewModel for each Added change. Template jobs go only into
        /// _templateJobs. Other jobs enter Jobs, clear IsEmpty and get the IsChecked handler.
        /// </summary>
        private void AddJob(JobModel jobModel)
        {
            var viewModel = _viewModelFactory.Get<JobViewModel>();
            viewModel.Refresh(jobModel);

            if (jobModel.Category == JobCategory.Template)
            {
                _templateJobs.AddJob(viewModel, this.RefreshEmpty);
            }
            else
            {
                _jobs.AddJob(viewModel, this.RefreshEmpty);

                IsEmpty = false;

                viewModel.PropertyChanged += JobViewModelOnPropertyChanged;

                // Scheduled rather than run inline; whichever non-template job is added next
                // clears DuplicateJobGuidToCheck, matching or not, so a pending id lasts for one
                // addition.
                TaskRunner.Current.Run(() =>
                {
                    if (viewModel.JobGuid == DuplicateJobGuidToCheck)
                    {
                        viewModel.IsChecked = true;
                    }

                    DuplicateJobGuidToCheck = Guid.Empty;
                });
            }

        }

        private void RemoveJob(JobModel jobModel)
        {
            this.RemoveJob(jobModel.JobId);
        }

        /// <summary>
        /// Tries visible jobs first and falls back to templates. A removed visible job is unchecked
        /// while its handler is still attached, so OnJobChecked can update CheckedCount. The
        /// handler is then detached, and the observer is told of the deletion.
        /// </summary>
        private void RemoveJob(Guid jobGuid)
        {
            var jobToRemove = _jobs.RemoveJob(jobGuid, this.RefreshEmpty);
            if (jobToRemove == null)
            {
                _templateJobs.RemoveJob(jobGuid, this.RefreshEmpty);
            }
            else
            {
                jobToRemove.IsChecked = false;
                jobToRemove.PropertyChanged -= JobViewModelOnPropertyChanged;

                RefreshEmpty();

                _jobsApplicationStateObserver.DeleteJob(jobToRemove);
            }
        }

        private void RefreshEmpty()
        {
            // Counts only visible jobs; templates never make the list non-empty.
            IsEmpty = this.Jobs.Count == 0;
        }

        private void JobViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == JobViewModel.PropertyIsChecked)
            {
                OnJobChecked(sender as JobViewModel);
            }
        }

        /// <summary>
        /// Uncheck other jobs and update checked count.
        /// </summary>
        private void OnJobChecked(JobViewModel jobViewModel)
        {
            // CheckedCount mirrors the static count kept by JobViewModel, refreshed on every check
            // or uncheck.
            CheckedCount = JobViewModel.CheckedCount;

            if (!jobViewModel.IsChecked)
            {
                return;
            }

            // Unchecking the others re-enters this handler for each one that changes; those calls
            // update CheckedCount and return early, so after a check only this job stays checked
            // among the visible ones.
            foreach (JobViewModel job in this.Jobs)
            {
                if (job != jobViewModel)
                {
                    job.IsChecked = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Delete and remove the jobViewModel from the list.
        /// </summary>
        public void DeleteJob(Guid jobGuid)
        {
            // When JobManager.DeleteJob reports failure the list is left unchanged; otherwise the
            // job is removed at once rather than on a later Deleted change.
            if (!JobManager.DeleteJob(jobGuid))
            {
                return;
            }

            RemoveJob(jobGuid);
        }

        /// <summary>
        /// Check the checkbox of the jobViewModel when received.
        /// </summary>
        public void CheckJobOnDuplicate(Guid jobGuid)
        {
            // Stored for AddJob, which checks this id if the job is added later and then clears
            // the field.
            DuplicateJobGuidToCheck = jobGuid;
            // The sync may have listed the duplicate before its id came back: it is checked on the UI thread,
            // after its addition.
            TaskRunner.Current.RunOnUiThread(() =>
            {
                var listed = Jobs.FirstOrDefault(x => x.JobGuid == jobGuid);
                if (listed != null)
                    listed.IsChecked = true;
            });
        }


        #endregion
    }
}
