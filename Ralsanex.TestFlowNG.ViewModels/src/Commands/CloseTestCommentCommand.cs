using Ralsanex.TestFlowNG.ViewModels.Dialog;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Command to cancel the current test page and close the test page
    /// </summary>
    public class CloseTestCommentCommand : CloseCommentCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloseTestCommentCommand"/> class.
        /// </summary>
        public CloseTestCommentCommand(ApplicationStates appStates)
            : base(appStates, ApplicationStates.ModalPage.TestComments)
        {
        }
    }
}
