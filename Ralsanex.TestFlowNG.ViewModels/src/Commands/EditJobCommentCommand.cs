/*
 * Opens the job comments modal page by executing the factory's push-page command with that page as
 * parameter. It is always available and runs off the UI thread.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class EditJobCommentCommand : ExecutingDelegateCommand
    {
        private readonly CommandFactory commandFactory;

        public EditJobCommentCommand(CommandFactory commandFactory) : base(true)
        {
            this.commandFactory = commandFactory;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            commandFactory.GetPushPageCommand(ApplicationStates.ModalPage.JobComments).Execute(ApplicationStates.ModalPage.JobComments);
        }
    }
}
