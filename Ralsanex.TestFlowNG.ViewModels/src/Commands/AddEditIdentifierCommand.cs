/*
 * Opens the identifier editing step for an identifier chosen during test creation, or refuses a
 * new identifier once the list is full. The chosen identifier is found in TestIdentifierList by
 * its UniqueObjectId to set SelectedIndex. A fresh CustomIdentifierTypeModel is then filled from
 * it before the creation step changes.
 */
using System;
using System.Linq;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class AddEditIdentifierCommand : ExecutingDelegateCommand
    {
        private const int MAX_IDENTIFIER_COUNT = 5;
        private readonly TestCreationModel testCreationModel;
        private readonly TestFlowDialogService testFlowDialogService;
        private readonly BaseJobTestCreationViewModel baseJobTestCreationViewModel;

        public AddEditIdentifierCommand(TestCreationModel testCreationModel, TestFlowDialogService testFlowDialogService,
                                        BaseJobTestCreationViewModel baseJobTestCreationViewModel)
        {
            this.testCreationModel = testCreationModel;
            this.testFlowDialogService = testFlowDialogService;
            this.baseJobTestCreationViewModel = baseJobTestCreationViewModel;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        /// <summary>
        /// An empty UniqueObjectId marks an identifier not yet in the list. With five identifiers
        /// present, adding one shows the limit dialog, while editing one of those five still opens
        /// the editor.
        /// </summary>
        protected override void ExecuteInternal(object parameter)
        {
            // Any parameter that is not an IdentifierTypeModel, including null, leaves all state
            // unchanged.
            var updatedTestIdentifierType = parameter as IdentifierTypeModel;
            if (updatedTestIdentifierType == null)
            {
                return;
            }

            var tempTestIdentifierSource = testCreationModel.TestIdentifierList.FirstOrDefault(x => x.UniqueObjectId == updatedTestIdentifierType.UniqueObjectId);
            testCreationModel.SelectedIndex = testCreationModel.TestIdentifierList.IndexOf(tempTestIdentifierSource);

            // The editable copy is replaced and filled even when the limit dialog follows, so
            // CurrentCustomIdentifierTypeModel reflects the last identifier passed in.
            testCreationModel.CurrentCustomIdentifierTypeModel = new CustomIdentifierTypeModel();
            testCreationModel.CurrentCustomIdentifierTypeModel.FillIdentifierDetails(updatedTestIdentifierType);
            if (updatedTestIdentifierType.UniqueObjectId == Guid.Empty && testCreationModel.TestIdentifierList.Count == MAX_IDENTIFIER_COUNT)
            {
                testFlowDialogService.ShowDialog(DialogMessage.MaxTestIdentifierCount);
            }
            else
            {
                baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.EditIdentifier;
            }
        }
    }
}
