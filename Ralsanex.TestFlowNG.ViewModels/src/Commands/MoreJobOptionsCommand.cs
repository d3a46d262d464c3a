/*
 * Shows a job operations dialog for the job passed as the parameter and forwards the chosen
 * operation to another command. The dialog is shown and awaited off the UI thread. Accept deletes
 * the job, and a Button response whose OtherResponse names comment, duplicate or edit runs the
 * matching WithParameter command, which takes the job from its parameter rather than from the
 * selection. Any other response does nothing.
 */
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Handles the more options command.
    /// </summary>
    public class MoreJobOptionsCommand : DelegateCommand
    {
        private readonly TestFlowDialogService _dialogService;
        private readonly CommandFactory _commandFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoreJobOptionsCommand" /> class.
        /// </summary>
        /// <param name="dialogService">The testflow dialog service.</param>
        /// <param name="commandFactory">The testflow command factory service.</param>
        public MoreJobOptionsCommand(TestFlowDialogService dialogService, CommandFactory commandFactory)
        {
            _dialogService = dialogService;
            _commandFactory = commandFactory;
            // The command is enabled at construction, and this class never disables it.
            ChangeCanExecute(true);
        }

        /// <inheritdoc />
        public override void Execute(object parameter)
        {
            JobViewModel viewModel = parameter as JobViewModel;
            // A null or non-job parameter returns without showing a dialog.
            if (viewModel == null)
            {
                return;
            }

            // ShowDialogAndWait blocks until the user answers, so the whole exchange runs through
            // RunNotOnUiThread.
            TaskRunner.Current.RunNotOnUiThread(() =>
            {
                IDialogInfo dialog = _dialogService.GetDialogInfo(DialogMessage.DisplayJobOperations);

                IDialogInfo dialogInfo = _dialogService.ShowDialogAndWait(dialog);
                if (dialogInfo.Response == DialogResponse.Accept)
                {
                    // Commands are fetched from the factory at the moment of choice, and each
                    // receives the same job.
                    _commandFactory.Get<DeleteJobCommand>().Execute(viewModel);
                }
                else if (dialogInfo.Response == DialogResponse.Button)
                {
                    if (dialogInfo.OtherResponse == TestFlowDialogService.JobOperationComment)
                    {
                        _commandFactory.Get<EditJobCommentCommandWithParameter>().Execute(viewModel);
                    }
                    else if (dialogInfo.OtherResponse == TestFlowDialogService.JobOperationDuplicate)
                    {
                        _commandFactory.Get<DuplicateJobCommandWithParameter>().Execute(viewModel);
                    }
                    else if (dialogInfo.OtherResponse == TestFlowDialogService.JobOperationEdit)
                    {
                        _commandFactory.Get<EditJobPropertiesCommandWithParameter>().Execute(viewModel);
                    }
                }
            });
        }
    }
}
