/*
 * Presents the job that was selected on the jobs list at construction. It loads that job, copies
 * its name, headers, status and lines into bindable properties, and takes its toolbar commands
 * from the command factory. When the job reports a change to its lines, the three job-derived
 * properties are read again so bound views are notified. CanQuit asks the job whether leaving is
 * allowed, and unloads it only when that answer is None.
 */
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Login;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNGMobile.BusinessLogic.SDK;

namespace Ralsanex.TestFlowNG.ViewModels.Tests
{
    /// <summary>
    /// View model for a job's test list: headers, lines, status and toolbar commands for the job
    /// selected when it was constructed.
    /// </summary>
    public class TestListViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept so that CanQuit can tell the jobs list to unload its selected job as well.
        /// </summary>
        private readonly JobsViewModel _jobsViewModel;
        /// <summary>
        /// Captured once, so a later change of SelectedJob on the jobs list does not retarget this
        /// view model.
        /// </summary>
        private readonly JobViewModel _selectedJob;
        private readonly CommandFactory _commandFactory;
        private readonly JobPropertiesViewModel jobPropertiesViewModel;

		public static readonly string PropertyTitle = "Title";
        public static readonly string PropertyLines = "Lines";
        public static readonly string PropertyHeaders = "Headers";
        public static readonly string PropertyStatus = "Status";

        public static readonly string PropertyAddTestCommand = "AddTestCommand";
        public static readonly string PropertyMoreTestCommand = "MoreTestCommand";

        public static readonly string PropertyGenerateReportCommand = "GenerateReportCommand";
        public static readonly string PropertyCompleteJobCommand = "CompleteJobCommand";
        public static readonly string PropertyCommentJobCommand = "CommentJobCommand";
        public static readonly string PropertyAttachmentJobCommand = "AttachmentJobCommand";

        private TestLinesViewModel _lines;
		private TestHeadersViewModel _headers;
        private JobStatusViewModel _status;
        private string _title;

        public ICommand AddTestCommand { get; private set; }
        public ICommand GenerateReportCommand { get; private set; }
        public ICommand CompleteJobCommand { get; private set; }
        public ICommand MoreTestCommand { get; private set; }
        public ICommand CommentJobCommand { get; private set; }
        public ICommand AttachmentJobCommand { get; private set; }

		/// <summary>
		/// The selected job is loaded before its headers, status and lines are read, so those reads
		/// see loaded data.
		/// </summary>
		public TestListViewModel(JobsViewModel jobsViewModel,
			CommandFactory commandFactory, JobPropertiesViewModel jobPropertiesViewModel)
        {
            _jobsViewModel = jobsViewModel;
            _selectedJob = jobsViewModel.SelectedJob;
            _selectedJob.Load();
            // Attached after Load, so a Lines change raised while loading does not reach the
            // handler. The handler is never removed in this class, so the job keeps this instance
            // alive for as long as the job lives.
            _selectedJob.PropertyChanged += _selectedJob_PropertyChanged;

            // Title goes through its setter and raises a notification, while the next three lines
            // write the backing fields directly and raise none.
            Title = _selectedJob.JobName;
            _headers = _selectedJob.GetTestHeaders();
            _status = _selectedJob.JobStatus;
            _lines = _selectedJob.Lines;

            _commandFactory = commandFactory;
	        this.jobPropertiesViewModel = jobPropertiesViewModel;

			// Each command is fetched once by its type. These auto-properties raise no change
			// notification, so replacing a command later would not update views that are already
			// bound.
			AddTestCommand = _commandFactory.Get<AddTestCommand>();
            GenerateReportCommand = _commandFactory.Get<GenerateReportFromTestListCommand>();
            CompleteJobCommand = _commandFactory.Get<CompleteJobFromTestListCommand>();
            MoreTestCommand = _commandFactory.Get<MoreTestToolbarItemCommand>();
            CommentJobCommand = _commandFactory.Get<EditJobCommentFromTestListCommand>();
            AttachmentJobCommand = _commandFactory.Get<ViewJobAttachmentFromTestListCommand>();
        }

        /// <summary>
        /// A change to the job's lines also refreshes headers and status, which are rebuilt from
        /// the same job.
        /// </summary>
        private void _selectedJob_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == JobViewModel.PropertyLines)
                RefreshJob();
            
        }

        private void RefreshJob()
        {
            // Lines is set first, then headers, then status, and each setter raises its own
            // notification. A view that reacts to the Lines change can still see the old headers
            // and status at that moment.
            Lines = _selectedJob.Lines;
            Headers = _selectedJob.GetTestHeaders();
            Status = _selectedJob.JobStatus;
        }

        public TestHeadersViewModel Headers
        {
            get
            {
                return _headers;
            }

            private set
            {
                ChangeProperty(PropertyHeaders, value, ref _headers);
            }
        }

        public JobStatusViewModel Status
        {
            get { return _status; }
            private set { ChangeProperty(PropertyStatus, value, ref _status); }
        }

        public string Title
        {
            get { return _title; }
            private set { ChangeProperty(PropertyTitle, value, ref _title); }
        }

        public TestLinesViewModel Lines 
        {
            get { return _lines; }
            private set { ChangeProperty(PropertyLines, value, ref _lines); }
        }

        /// <summary>
        /// Forwards to the selected job. Any new lines reach this view model only if the job then
        /// raises a Lines change, which the handler above picks up.
        /// </summary>
        public void UpdateTestsVerdict()
		{
			_selectedJob.UpdateTestsVerdict();
		}

        /// <summary>
        /// The job is unloaded only when nothing blocks leaving (None). It is unloaded here and then again
        /// as the selected job on the jobs list, in that order.
        /// </summary>
        public DialogMessage CanQuit()
        {
            // A result other than None is passed back unchanged for the caller to show, and in
            // that case the job stays loaded.
            var result = _selectedJob.CanQuitOrExecuteNewTest();
            if (result == DialogMessage.None)
            {
                _selectedJob.Unload();
                _jobsViewModel.UnloadSelectedJob();
            }
            
            return result;
        }
    }
}
