/*
 * Opens the test attachments modal page for a test row. Execution is allowed only when the
 * parameter is a TestItemViewModel; that item is handed to the shared attachments view model
 * before the modal page is pushed.
 */
using Ralsanex.TestFlowNG.ViewModels.Attachments;
using Ralsanex.TestFlowNG.ViewModels.Tests;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Opens the attachments page of the test given as parameter.
    /// </summary>
    public class ViewTestAttachmentCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates _appStates;
        private readonly TestAttachmentsViewModel _testAttachmentsViewModel;

        public ViewTestAttachmentCommand(ApplicationStates appStates, TestAttachmentsViewModel testAttachmentsViewModel)
        {
            _appStates = appStates;
            _testAttachmentsViewModel = testAttachmentsViewModel;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return parameter is TestItemViewModel;
        }

        protected override void ExecuteInternal(object parameter)
        {
            // The item is set before the push, so the attachments view model already holds this
            // test when its page appears. The cast throws InvalidCastException for any other
            // parameter type.
            _testAttachmentsViewModel.SetCurrentItem((TestItemViewModel)parameter);
            _appStates.PushModalPage(ApplicationStates.ModalPage.TestAttachments);
        }
    }
}
