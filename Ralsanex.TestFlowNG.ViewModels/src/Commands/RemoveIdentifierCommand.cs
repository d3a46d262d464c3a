/*
 * Removes one custom identifier from the test-creation model after the user confirms. CanExecute
 * accepts only an IdentifierTypeModel. On Ok, the list entry with the same UniqueObjectId is
 * looked up, its index is written to SelectedIndex, and the entry is removed under a progress
 * display.
 */
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.MobileResources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class RemoveIdentifierCommand : ExecutingDelegateCommand
    {
        private readonly TestCreationModel testCreationModel;
        private readonly TestFlowDialogService testFlowDialogService;

        public RemoveIdentifierCommand(TestCreationModel testCreationModel, TestFlowDialogService testFlowDialogService) : base(true)
        {
            this.testCreationModel = testCreationModel;
            this.testFlowDialogService = testFlowDialogService;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            if (!(parameter is IdentifierTypeModel))
                return false;

            return true;
        }

        protected override void ExecuteInternal(object parameter)
        {
            var identifierType = parameter as IdentifierTypeModel;
            var response = testFlowDialogService.ShowDialogAndWait(DialogMessage.ConfirmTestIdentifierDelete);

            if (response.Response == Mvvm.Dialog.DialogResponse.Ok)
            {
                // Matching is by UniqueObjectId, not by reference, so a different instance with
                // the same id is found; a null identifierType matches nothing.
                var customIdentifierTypeModel = testCreationModel.TestIdentifierList.FirstOrDefault(x => identifierType != null && x.UniqueObjectId == identifierType.UniqueObjectId);
                // SelectedIndex is set before removal, so it holds the removed entry's old
                // position, e.g. 2 for the third entry; with no match, IndexOf yields -1.
                testCreationModel.SelectedIndex = testCreationModel.TestIdentifierList.IndexOf(customIdentifierTypeModel);
                using (testFlowDialogService.DisplayProgress(ResourceTestFlowMobile.TEST_IDENTIFIER_REMOVING_INPROGRESS))
                {
                    if (customIdentifierTypeModel != null)
                        testCreationModel.TestIdentifierList.Remove(customIdentifierTypeModel);
                }
            }
        }
    }
}
