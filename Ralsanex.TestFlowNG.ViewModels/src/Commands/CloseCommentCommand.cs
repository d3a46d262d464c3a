using Ralsanex.TestFlowNG.ViewModels.Comments;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Command to cancel the current job/test comment and close the Job Properties/Test Comment page
    /// </summary>
    public abstract class CloseCommentCommand : CloseModalPageCommand
    {
        /// <summary>
        /// This must be set through Initialize before execution, or ExecuteInternal dereferences
        /// null.
        /// </summary>
        private BaseCommentsViewModel _commentsViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseCommentCommand"/> class for a specific <see cref="ApplicationStates.ModalPage"/>.
        /// Only makes the command execute if the modal page is the one we expect
        /// </summary>
        protected CloseCommentCommand(ApplicationStates appStates, ApplicationStates.ModalPage modalPage)
            : base(appStates, modalPage)
        {
        }

        /// <summary>
        /// Initializes the command with current <see cref="BaseCommentsViewModel"/> instance.
        /// </summary>
        public void Initialize(BaseCommentsViewModel commentsViewModel)
        {
            _commentsViewModel = commentsViewModel;
        }

        /// <summary>
        /// Saves the comment to the <see cref="BaseCommentsViewModel"/> instance and then closes the modal page
        /// </summary>
        protected override void ExecuteInternal(object parameter)
        {
            // The comment is written back before the page is popped, so the view model still holds
            // the edited text when it is saved.
            _commentsViewModel.UpdateComment();
            base.ExecuteInternal(parameter);
        }
    }
}
