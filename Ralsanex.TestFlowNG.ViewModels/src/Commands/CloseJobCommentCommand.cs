using Ralsanex.TestFlowNG.ViewModels.Dialog;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Command to cancel the current job comment and close the Job Comments page
    /// </summary>
    public class CloseJobCommentCommand : CloseCommentCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloseJobCommentCommand"/> class.
        /// </summary>
        public CloseJobCommentCommand(ApplicationStates appStates)
            : base(appStates, ApplicationStates.ModalPage.JobComments)
        {
        }
    }
}
