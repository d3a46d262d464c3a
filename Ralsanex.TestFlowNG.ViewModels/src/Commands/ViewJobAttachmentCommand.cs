/*
 * Opens the job attachments modal page through the factory's push-page command, passing the page
 * as parameter. It is always available except while running, and it runs off the UI thread.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class ViewJobAttachmentCommand : ExecutingDelegateCommand
    {
        private readonly CommandFactory commandFactory;

        public ViewJobAttachmentCommand(CommandFactory commandFactory): base(true)
        {
            this.commandFactory = commandFactory;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            commandFactory.GetPushPageCommand(ApplicationStates.ModalPage.JobAttachments).Execute(ApplicationStates.ModalPage.JobAttachments);
        }
    }
}
