/*
 * Provides the comment editor shared by job and test comments. It loads the predefined comments
 * whose category matches CommentType for the selected job, shows the last saved comment, and saves
 * only when the free text or the chosen predefined comment differs from what was loaded.
 * Subclasses set CommentType, call GetPredefinedComments and then UpdateSelectedComment with the
 * stored comment, in that order, because the load resets the change baseline and fills the list
 * that the stored predefined text is matched against. UpdateComment runs the change check and
 * hands the values to UpdateCommentProtected, which each subclass implements by writing through
 * Utility and refreshing its view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Comments
{
    public abstract class BaseCommentsViewModel : BaseViewModel
    {
        /// <summary>
        /// Property names passed to ChangeProperty when the matching value changes.
        /// </summary>
        public static readonly string PropertyIsAvailablePreComment = "IsAvailablePreComment";
        public static readonly string PropertyPredefinedCommentList = "PredefinedCommentList";
        public static readonly string PropertyJobPredefinedComment = "JobPredefinedComment";
        public static readonly string PropertyFreeTextComment = "FreeTextComment";
        public static readonly string PropertyResetCommand = "ResetCommand";
        public static readonly string PropertyCommentPlaceHolder = "CommentPlaceHolder";

        /// <summary>
        /// Read through the jobs view model on every access, so it follows whichever job is
        /// currently selected there.
        /// </summary>
        protected JobViewModel SelectedJob
        {
            get { return _jobsViewModel.SelectedJob; }
        }

        private IPredefinedComment _jobPredefinedComment;
        private bool _isAvailablePreComment;
        private IEnumerable<IPredefinedComment> _predefineComments;
        private string _freeTextComment;
        private readonly JobsViewModel _jobsViewModel;
        /// <summary>
        /// _previousPredefinedComment and _previousComment hold the values as loaded; UpdateComment
        /// skips saving while both edited values still equal them.
        /// </summary>
        private string _previousPredefinedComment;
        private string _previousComment;
        /// <summary>
        /// Set by the first non-null comment loaded after GetPredefinedComments, so later loads do
        /// not move the baseline used to detect changes.
        /// </summary>
        private bool _previousValuesInitialized;

        protected BaseCommentsViewModel(JobsViewModel jobsViewModel, CloseCommentCommand closeComment)
        {
            _jobsViewModel = jobsViewModel;
            // The close command is bound to this view model before it is exposed.
            closeComment.Initialize(this);
            CloseCommand = closeComment;
            // Reset empties the free text and selects the first predefined entry, the blank
            // default, without touching the change baseline.
            ResetCommand = new DelegateCommand(Clear);
            CommentPlaceHolder = ResourceTestFlowMobile.PLACEHOLDER_COMMENTS;
            PredifinedCommentsTitle = ResourceTestFlowMobile.GENERAL_PREDEFINEDCOMMENT;
        }

        public string PageTitle { get; protected set; }

        protected string CommentType { get; set; }
        public string CommentPlaceHolder { get; private set; }

        public string PredifinedCommentsTitle { get; private set; }

        public bool IsAvailablePreComment
        {
            get { return _isAvailablePreComment; }
            private set
            {
                ChangeProperty(PropertyIsAvailablePreComment, value, ref _isAvailablePreComment);
            }
        }

        public IEnumerable<IPredefinedComment> PredefinedCommentList
        {
            get { return _predefineComments; }
            private set
            {
                ChangeProperty(PropertyPredefinedCommentList, value, ref _predefineComments);
            }
        }

        public string FreeTextComment
        {
            get { return _freeTextComment; }
            set
            {
                ChangeProperty(PropertyFreeTextComment, value, ref _freeTextComment);
            }
        }

        public IPredefinedComment JobPredefinedComment
        {
            get { return _jobPredefinedComment; }
            set
            {
                // A null value is ignored and the current selection is kept, so a stored
                // predefined text that matches no list entry (FirstOrDefault returning null)
                // leaves the earlier choice selected.
                if (value != null) ChangeProperty(PropertyJobPredefinedComment, value, ref _jobPredefinedComment);
            }
        }

        public System.Windows.Input.ICommand ResetCommand { get; private set; }

        public System.Windows.Input.ICommand CloseCommand { get; private set; }

        protected void Clear()
        {
            UpdateSelectedComment(null);
        }

        /// <summary>
        /// Shows a stored comment, or blank text when comment is null, and selects its predefined
        /// entry by exact text; the first non-null comment after GetPredefinedComments also becomes
        /// the baseline for change detection.
        /// </summary>
        protected void UpdateSelectedComment(IUserComment comment)
        {
            // load previous comments
            var predefinedComment = string.Empty;
            if (comment != null)
            {
                FreeTextComment = comment.Comment;
                predefinedComment = comment.PredefinedComment;
            }
            else
            {
                FreeTextComment = string.Empty;
            }

            // With no loaded list there is nothing to select, so the selection is left as it is.
            if (PredefinedCommentList != null && PredefinedCommentList.Any())
            {
                // Example: a stored PredefinedComment "Damaged" selects the entry whose Comment is
                // "Damaged"; an empty stored value selects the first entry, which
                // GetPredefinedComments makes the blank default.
                JobPredefinedComment = !string.IsNullOrEmpty(predefinedComment)
                    ? PredefinedCommentList.FirstOrDefault(cmt => cmt.Comment == predefinedComment)
                    : PredefinedCommentList.First();
            }

            // Only the first loaded comment fixes the baseline; Clear passes null and never sets
            // it. The baseline copies FreeTextComment after assignment, so it equals what the
            // editor shows.
            if (!_previousValuesInitialized && comment != null)
            {
                _previousValuesInitialized = true;
                _previousComment = FreeTextComment;
                _previousPredefinedComment = predefinedComment;
            }
        }

        /// <summary>
        /// Rebuilds PredefinedCommentList from the selected job's comments whose Category equals
        /// CommentType, preceded by a blank entry, and resets the change baseline; CommentType must
        /// be set before calling.
        /// </summary>
        protected void GetPredefinedComments()
        {
            // Each load starts a fresh change baseline for the item being edited.
            _previousValuesInitialized = false;
            _previousComment = null;
            _previousPredefinedComment = null;

            var comments = new List<IPredefinedComment>();
            // The blank entry is placed first, which is what Clear and an empty stored value
            // select.
            var defaultValue = JobManager.Factory.CreatePredefinedComment(string.Empty, string.Empty);
            comments.Add(defaultValue);

            // get a list of all predefined comments for special job and comment type
            var job = SelectedJob.Job;
            // Category.Equals compares with CommentType exactly, so "job" and "Job" do not match.
            _predefineComments = job.PredefinedComments.Where(r => r.Category.Equals(CommentType)).ToList() ??
                                new List<IPredefinedComment>();
            var enumerable = _predefineComments as IPredefinedComment[] ?? _predefineComments.ToArray();
            // With no matching comments IsAvailablePreComment ends false, which makes
            // UpdateComment save an empty predefined comment whatever is selected.
            if (enumerable.Any())
            {
                _isAvailablePreComment = true;
                foreach (var pc in enumerable.ToList())
                {
                    // Null entries are skipped; each kept entry is re-created through the factory
                    // from its Comment and Category.
                    if (pc == null) continue;
                    var comment = JobManager.Factory.CreatePredefinedComment(pc.Comment, pc.Category);
                    comments.Add(comment);
                }
                PredefinedCommentList = comments;
            }
            else
            {
                _isAvailablePreComment = false;
            }
        }

        /// <summary>
		///     Adds next comment for job or test
		/// </summary>
		public void UpdateComment()
        {
            // Saves only real changes: the predefined text counts only when predefined comments
            // are available, placeholder text counts as empty, and any exception is logged rather
            // than passed to the caller.
            try
            {
                var predefinedCommentString = string.Empty;
                if (JobPredefinedComment != null && IsAvailablePreComment)
                {
                    predefinedCommentString = JobPredefinedComment.Comment;
                }

                // free text comment shouldn't be placeholder
                if (FreeTextComment == ResourceTestFlowMobile.PLACEHOLDER_COMMENTS)
                {
                    FreeTextComment = string.Empty;
                }

                // no changes, don't save data
                if (string.Compare(FreeTextComment, _previousComment, StringComparison.Ordinal) == 0
                    && string.Compare(predefinedCommentString, _previousPredefinedComment, StringComparison.Ordinal) == 0)
                {
                    // Example: loaded "Leak" with a blank predefined comment and nothing edited
                    // gives "Leak"/"" against "Leak"/"", so nothing is written; the ordinal
                    // compare treats "leak" as a change.
                    return;
                }

                // Subclasses receive the cleaned values.
                UpdateCommentProtected(FreeTextComment, predefinedCommentString);
            } catch (Exception e)
            {
                Log.LogException(this, e);
            }
        }

        /// <summary>
        /// Writes the comment for the concrete target; called only after the change check passes.
        /// </summary>
        protected abstract void UpdateCommentProtected(string freeTextComment, string predefinedComment);
    }

    /// <summary>
    /// Edits the job-level comment, using predefined comments of category "job".
    /// </summary>
    public class JobCommentsViewModel : BaseCommentsViewModel
    {
        public JobCommentsViewModel(JobsViewModel jobsViewModel, CloseJobCommentCommand closeCommand, TestFlowDialogService dialogService)
            : base(jobsViewModel, closeCommand)
        {
            PageTitle = ResourceTestFlowMobile.JOB_COMMENT;
            // Must be set before GetPredefinedComments, which filters by it.
            CommentType = "job";
            try
            {
                var job = SelectedJob.Job;
                // Loads the list and resets the baseline before the stored comment is shown, so
                // the shown comment becomes the baseline.
                GetPredefinedComments();
                var jobComments = job.Comments.ToList();
                if (jobComments.Any())
                {
                    // The newest stored comment is the last non-null entry; if every entry is null
                    // this passes null and behaves like Clear.
                    var lastCommment = jobComments.LastOrDefault(x => x != null);
                    UpdateSelectedComment(lastCommment);
                }
                else
                {
                    Clear();
                }
            }
            catch (Exception)
            {
                // Any failure while loading shows the job-in-use dialog and then closes the page,
                // run off the UI thread where the dialog wait blocks.
                TaskRunner.Current.RunNotOnUiThread(() =>
                {
                    dialogService.ShowDialogAndWait(Dialog.DialogMessage.DeletedJobInUse);
                    CloseCommand?.Execute(null);
                });
            }
        }

        protected override void UpdateCommentProtected(string freeTextComment, string predefinedComment)
        {
            // Writes through the job manager, then starts a sync and refreshes the job's shown
            // comment.
            Utility.AddOrUpdateJobComments(SelectedJob.JobManager, FreeTextComment, predefinedComment);
            // to start sync job comments
            SelectedJob.StartSync();
            SelectedJob.RefreshComment();
        }
    }

    /// <summary>
    /// Edits the comment of one test; SetCurrentItem must be called before saving, and the comment
    /// type comes from the test's category.
    /// </summary>
    public class TestCommentsViewModel : BaseCommentsViewModel
    {
        // instances
        private Tests.TestItemViewModel _currentTestItem;

        public TestCommentsViewModel(JobsViewModel jobsViewModel, CloseTestCommentCommand closeCommand)
            : base(jobsViewModel, closeCommand)
        {
            PageTitle = ResourceTestFlowMobile.TEST_COMMENT;
        }

        /// <summary>
        /// initialize data when test is selected from job test lines
        /// </summary>
        /// <param name="testItem">changes test detail page to selected item</param>
        public void SetCurrentItem(Tests.TestItemViewModel testItem)
        {
            _currentTestItem = testItem;
            InitializeData();
        }

        protected override void UpdateCommentProtected(string freeTextComment, string predefinedComment)
        {
            // Without a current test there is no target, so the change is dropped.
            if (_currentTestItem == null) return;

            var testGuid = _currentTestItem.TestObjectUniqueIdentifier;
            // The test is located by its unique identifier through the job manager's test
            // operations.
            Utility.AddOrUpdateTestComments(SelectedJob.JobManager.GetTestOperationsFor(testGuid), FreeTextComment, predefinedComment);
            Log.LogInfo(this, $"========Test Comment Saved ( {FreeTextComment} And {predefinedComment}) =========");
            _currentTestItem.RefreshComment();
        }

        /// <summary>
        /// Order matters: Clear blanks the editor, CommentType is derived, GetPredefinedComments
        /// loads the list and resets the baseline, and only then is the stored comment shown.
        /// </summary>
        private void InitializeData()
        {
            Clear();
            var job = SelectedJob.Job;
            var testType = "";
            ITestCategory testCategory = null;
            // getting category type comment
            testCategory = Utility.GetTestCategory(job, _currentTestItem.TestObjectUniqueIdentifier);
            // A missing category or type leaves CommentType empty; generic categories use "task",
            // others their own Type string.
            if (testCategory != null && testCategory.Type != null)
            {
                if (TestCategories.IsGeneric(testCategory))
                {
                    testType = "task";
                }
                else
                {
                    testType = testCategory.Type;
                }
            }
            CommentType = testType;
            
            GetPredefinedComments();

            // A test without comments keeps the cleared values and leaves the baseline unset.
            if (_currentTestItem.HasComments)
            {
                UpdateSelectedComment(_currentTestItem.GetTestComment());
            }
        }
    }
}
