/*
 * Opens a menu of test operations for one test item and runs the chosen comment, attachment or map
 * command with that item. CanExecute only accepts a TestItemViewModel. The item's
 * IsTestLongPressed flag acts as a guard: execution is skipped while it is set, and it is set
 * inside the background delegate before the menu appears. It is cleared after a chosen command
 * runs, or when the dialog returns anything other than Other.
 */
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Tests;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class MoreTestOptionsCommand : ExecutingDelegateCommand
    {
        private readonly TestFlowDialogService dialogService;
        private readonly CommandFactory commandFactory;

        public MoreTestOptionsCommand(TestFlowDialogService dialogService, CommandFactory commandFactory)
        {
            this.dialogService = dialogService;
            this.commandFactory = commandFactory;
        }


        protected override bool CanExecuteInternal(object parameter)
        {
            if (!(parameter is TestItemViewModel))
            {
                return false;
            }
            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            TestItemViewModel testItemViewModel = parameter as TestItemViewModel;

            // A second invocation for the same item while the flag is still true is ignored.
            if(testItemViewModel != null && !testItemViewModel.IsTestLongPressed)
            {
                // The menu is waited on synchronously, so the work runs off the UI thread.
                Mvvm.TaskRunner.Current.RunNotOnUiThread(delegate {
                    testItemViewModel.IsTestLongPressed = true;
                    var testOperationsMenuDialog = dialogService.GetDialogInfo(DialogMessage.DisplayTestOperations);
                    var response = dialogService.ShowDialogAndWait(testOperationsMenuDialog);

                    if (response.Response == Mvvm.Dialog.DialogResponse.Other)
                    {
                        if (response.OtherResponse == TestFlowDialogService.TestOperationComment)
                        {   
                            commandFactory.Get<EditTestCommentCommand>().Execute(testItemViewModel);
                            // The flag is cleared only after the chosen command's Execute returns.
                            testItemViewModel.IsTestLongPressed = false;
                            return;
                        }
                        else if (response.OtherResponse == TestFlowDialogService.TestOperationAttachment)
                        {
                            commandFactory.Get<ViewTestAttachmentCommand>().Execute(testItemViewModel);
                            testItemViewModel.IsTestLongPressed = false;
                            return;
                        }
                        else if (response.OtherResponse == TestFlowDialogService.TestOperationOpenMap)
                        {
                            commandFactory.Get<OpenMapCommand>().Execute(testItemViewModel);
                            testItemViewModel.IsTestLongPressed = false;
                            return;
                        }
                    }
                    else
                    {
                        testItemViewModel.IsTestLongPressed = false;
                        return;
                    }
                });
            }
        }               
    }
}
