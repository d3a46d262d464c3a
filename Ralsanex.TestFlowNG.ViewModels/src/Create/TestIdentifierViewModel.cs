/*
 * Lets the user pick the type name for the identifier being edited, either from the predefined
 * list or as a custom name. On construction it reads the current name from
 * TestCreationModel.CurrentCustomIdentifierTypeModel. It then selects the matching predefined
 * item, or the custom item when none matches. Confirmation happens in Cancel, which writes the
 * chosen name back to that shared model and returns to the EditIdentifier step; Next does nothing.
 */
using System.Collections.Generic;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public class TestIdentifierViewModel : BaseCreationViewModel
    {
        public static readonly string PropertyPredefinedTestIdentifierList = "PredefinedTestIdentifierList";
        public static readonly string PropertyCustomTestIdentifier = "CustomTestIdentifier";

        private readonly TestCreationModel testCreationModel;
        private readonly TestFlowDialogService dialogService;
        private readonly BaseJobTestCreationViewModel baseJobTestCreationViewModel;

        private IdentifierTypeViewModel customTestIdentifier;
        private List<IdentifierTypeViewModel> predefinedTestIdentifierList;
        private string testIdentifierType;

        public TestIdentifierViewModel(TestFlowDialogService dialogService,
            BaseJobTestCreationViewModel baseJobTestCreationViewModel, TestCreationModel testCreationModel)
        {
            this.dialogService = dialogService;
            this.baseJobTestCreationViewModel = baseJobTestCreationViewModel;
            this.testCreationModel = testCreationModel;
            SetIdentifierType();
        }

        public string TestIdentifierType
        {
            get
            {
                return this.testIdentifierType;
            }

            set
            {
                testIdentifierType = value;
            }
        }

        public IdentifierTypeViewModel CustomTestIdentifier
        {
            get
            {
                return this.customTestIdentifier;
            }
        }

        public bool IsIdentifierTypePredefined { get; set; }

        public List<IdentifierTypeViewModel> PredefinedTestIdentifierList
        {
            get
            {
                return this.predefinedTestIdentifierList;
            }
        }

        public void ResetPredefinedIdentifiers()
        {
            // Only selected items are changed; setting items to false does not make the list clear
            // the others.
            this.predefinedTestIdentifierList.ForEach(item =>
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
            });
        }

        public void ResetCustomIdentifier()
        {
            this.customTestIdentifier.IsSelected = false;
        }

        protected override void Cancel()
        {
            // With the custom item selected, its name must not be empty and becomes the type name.
            // Because IdentifierName trims, a name made only of spaces also fails with the
            // TestIdentifierTypeRequired dialog, and the page stays open.
            if (this.CustomTestIdentifier.IsSelected)
            {
                if (this.customTestIdentifier.IdentifierName.Equals(string.Empty))
                {
                    this.dialogService.ShowDialog(DialogMessage.TestIdentifierTypeRequired);
                    return;
                }
                this.testIdentifierType = this.customTestIdentifier.IdentifierName;
                AssignIdentifierType();
            }
            else
            {
                // Otherwise the current testIdentifierType is written as it is.
                AssignIdentifierType();
            }
        }

        protected override void Next()
        {
            // Nothing to do
        }

        private void SetIdentifierType()
        {
            this.testIdentifierType = this.testCreationModel.CurrentCustomIdentifierTypeModel.Name;
            this.predefinedTestIdentifierList = new PredefinedTestIdentifierList();
            // The custom item starts with the CUSTOM_TEST_IDENTIFIER label as its name and is
            // selected only if no predefined name matches.
            this.customTestIdentifier = new IdentifierTypeViewModel();
            this.customTestIdentifier.IsSelected = false;
            this.customTestIdentifier.IdentifierName = ResourceTestFlowMobile.CUSTOM_TEST_IDENTIFIER;
            foreach (var identifier in this.PredefinedTestIdentifierList)
            {
                // The match is case-sensitive, so a stored "abc" does not select a predefined
                // "ABC" and is shown as a custom name instead. Selecting a match also makes
                // PredefinedTestIdentifierList clear the other items.
                if (string.Equals(identifier.IdentifierName, this.testIdentifierType))
                {
                    identifier.IsSelected = true;
                    IsIdentifierTypePredefined = true;
                }
            }
            if (!IsIdentifierTypePredefined)
            {
                // An empty current name shows the CUSTOM_TEST_IDENTIFIER label; any other
                // unmatched name is shown on the custom item.
                this.customTestIdentifier.IdentifierName = string.IsNullOrEmpty(this.testIdentifierType) ? ResourceTestFlowMobile.CUSTOM_TEST_IDENTIFIER : this.testIdentifierType;
                this.customTestIdentifier.IsSelected = true;
            }
        }

        private void AssignIdentifierType()
        {
            // EditIdentifierViewModel reads this name from the same shared model in
            // InitializeIdentifierModel.
            this.testCreationModel.CurrentCustomIdentifierTypeModel.Name = this.testIdentifierType;
            this.baseJobTestCreationViewModel.CurrentJobTestCreationView =
                JobTestCreationSteps.EditIdentifier;
        }
    }
}
