/*
 * Drives the form that adds or edits one custom test identifier: a type name, a From and To value
 * and a separator. The constructor copies the shared
 * TestCreationModel.CurrentCustomIdentifierTypeModel into local fields. The user edits those
 * fields, and Next validates them before writing them into TestCreationModel.TestIdentifierList,
 * either as a new entry or over the entry with the same UniqueObjectId. Navigation works by
 * setting CurrentJobTestCreationView on the shared BaseJobTestCreationViewModel: Next and Cancel
 * return to the AddIdentifier step, and the tap command saves From and To to the shared model
 * before opening the TestIdentifier step.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public class EditIdentifierViewModel : BaseCreationViewModel
    {
        public static readonly string PropertyTappedIdentifierCommand = "TappedIdentifierCommand";
        public static readonly string PropertyTestIdentifierType = "TestIdentifierType";
        public static readonly string PropertyTestIdentifierFrom = "TestIdentifierFrom";
        public static readonly string PropertyTestIdentifierTo = "TestIdentifierTo";

    	private readonly TestCreationModel testCreationModel;
        private readonly TestFlowDialogService testFlowDialogService;

        private readonly BaseJobTestCreationViewModel baseJobTestCreationViewModel;

        private string testIdentifierType;
        private string testIdentifierFrom;
        private string testIdentifierTo;
        /// <summary>
        /// Copied unchanged from the current model into the saved identifier; nothing in this class
        /// edits it.
        /// </summary>
        private string testIdentifierSeperator;

        /// <summary>
        /// Guid.Empty marks an identifier not yet in TestIdentifierList; Next then adds it with a
        /// new Guid instead of updating an entry.
        /// </summary>
        private Guid testIdentifierUniqueObjectId;
        private long previewListCount;

        public EditIdentifierViewModel(TestCreationModel testCreationModel, TestFlowDialogService testFlowDialogService,
            BaseJobTestCreationViewModel baseJobTestCreationViewModel)
        {
            this.testCreationModel = testCreationModel;
            this.testFlowDialogService = testFlowDialogService;
            this.baseJobTestCreationViewModel = baseJobTestCreationViewModel;
            // InitializeIdentifierModel needs testCreationModel assigned first and
            // CurrentCustomIdentifierTypeModel set, since it reads every field from it.
            InitializeIdentifierModel();
            TappedIdentifierCommand = new DelegateCommand(OpenTestIdentifierPage);
        }

        public ICommand TappedIdentifierCommand { get; protected set; }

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

        public string TestIdentifierFrom
        {
            get
            {
                return this.testIdentifierFrom;
            }
            set
            {
                // Input is trimmed before it is stored, so " A01 " becomes "A01" and the later
                // length comparison works on the trimmed text.
                ChangeProperty(PropertyTestIdentifierFrom, value.Trim(), ref this.testIdentifierFrom);
            }
        }

        public string TestIdentifierTo
        {
            get
            {
                return this.testIdentifierTo;
            }
            set
            {
                ChangeProperty(PropertyTestIdentifierTo, value.Trim(), ref this.testIdentifierTo);
            }
        }

        public void CopyFromTo()
        {
            // Fills To from From only when To is empty, e.g. From "A01" and To "" gives To "A01";
            // a To already typed is kept.
            if (string.IsNullOrEmpty(testIdentifierTo))
            {
                this.TestIdentifierTo = this.TestIdentifierFrom;
            }
        }

        public void CopyToFrom()
        {
            // Mirror of CopyFromTo: From is filled from To only when From is empty.
            if (string.IsNullOrEmpty(testIdentifierFrom))
            {
                this.TestIdentifierFrom = this.TestIdentifierTo;
            }
        }

        protected override void Next()
        {
            // When validation fails nothing is written and the view stays; VerifyTestIdentifiers
            // has already shown the matching dialog, or none for an input length error.
            if (VerifyTestIdentifiers())
            {
                using (this.testFlowDialogService.DisplayProgress(ResourceTestFlowMobile.TEST_IDENTIFIER_ADDITION_INPROGRESS))
                {
                    if (this.testIdentifierUniqueObjectId == Guid.Empty)
                    {
                        var identifier = new CustomIdentifierTypeModel(testIdentifierType, testIdentifierFrom, testIdentifierTo, testIdentifierSeperator, Guid.NewGuid());
                        this.testCreationModel.TestIdentifierList.Add(identifier);
                    }
                    else
                    {
                        // Updates the entry with the same UniqueObjectId in place; if no entry has
                        // it, nothing changes, but the view still returns to AddIdentifier.
                        var currentTestIdentifier = this.testCreationModel.TestIdentifierList.FirstOrDefault(x => x.UniqueObjectId == this.testIdentifierUniqueObjectId);
                        
                        if (currentTestIdentifier != null)
                        {
                            currentTestIdentifier.Name = this.testIdentifierType;
                            currentTestIdentifier.From = this.testIdentifierFrom;
                            currentTestIdentifier.To = this.testIdentifierTo;
                            currentTestIdentifier.Separator = this.testIdentifierSeperator;
                            currentTestIdentifier.UniqueObjectId = this.testIdentifierUniqueObjectId;
                        }
                    }
                    
                    this.baseJobTestCreationViewModel.CurrentJobTestCreationView =
                        JobTestCreationSteps.AddIdentifier;
                }
            }
        }

        protected override void Cancel()
        {
			// Leaves TestIdentifierList untouched, so edits made on this form are dropped.
			this.baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.AddIdentifier;
        }

        private void InitializeIdentifierModel()
        {
        	// An empty type name is stored as three spaces; VerifyTestIdentifiers trims before
        	// checking, so this still counts as blank.
        	this.testIdentifierType = testCreationModel.CurrentCustomIdentifierTypeModel.Name == string.Empty ? "   " : testCreationModel.CurrentCustomIdentifierTypeModel.Name;
        	this.testIdentifierFrom = testCreationModel.CurrentCustomIdentifierTypeModel.From;
        	this.testIdentifierTo = testCreationModel.CurrentCustomIdentifierTypeModel.To;
            this.testIdentifierSeperator = testCreationModel.CurrentCustomIdentifierTypeModel.Separator;
            this.testIdentifierUniqueObjectId = testCreationModel.CurrentCustomIdentifierTypeModel.UniqueObjectId;
        }

        private bool VerifyTestIdentifiers()
        {
            // Checks run in order and stop at the first failure: blank fields, unequal From and To
            // lengths, duplicate type name, then generator errors. The blank check comes first so
            // IsFromAndToSameLength never reads Length of a null or empty value.
            if (string.IsNullOrEmpty(this.testIdentifierType.Trim()) || string.IsNullOrEmpty(this.testIdentifierFrom) || string.IsNullOrEmpty(this.testIdentifierTo))
            {
                this.testFlowDialogService.ShowDialog(DialogMessage.TestAllFieldsBlank);
                return false;
            }
            if (!IsFromAndToSameLength())
            {
                return false;
            }
            if (CheckIdentifierExists())
            {
                testFlowDialogService.ShowDialog(DialogMessage.TestIdentifierAlreadyPresent);
                return false;
            }
            // Generator input is every other identifier plus the edited one; the stored copy of
            // the entry being edited is left out so its old values are not checked next to the new
            // ones.
            var identifierGeneratorInputs = new System.Collections.Generic.List<IIdentifierGeneratorInput>();
            foreach (var customIdentifierTypeModel in this.testCreationModel.TestIdentifierList)
            {
                if (customIdentifierTypeModel.UniqueObjectId != this.testIdentifierUniqueObjectId)
                {
                    identifierGeneratorInputs.Add(customIdentifierTypeModel);
                }
            }
            identifierGeneratorInputs.Add(new CustomIdentifierTypeModel(this.testIdentifierType, this.testIdentifierFrom, this.testIdentifierTo, this.testIdentifierSeperator, this.testIdentifierUniqueObjectId));

            try
            {
                // Runs the identifier generator in preview form with 1001 as its second argument;
                // format and number length errors become dialogs, while an input length error
                // rejects without one.
                this.previewListCount = global::Ralsanex.TestFlow.JobManager.Client.JobManager.IdentifierGenerator.ForPreview(identifierGeneratorInputs, 1001).Count();
            }
            catch (InvalidInputFormatException)
            {
                this.testFlowDialogService.ShowDialog(DialogMessage.TestFromAndToFormat);
                return false;
            }
            catch (InvalidInputNumberLengthException)
            {
                this.testFlowDialogService.ShowDialog(DialogMessage.TestNumberLengthError);
                return false;
            }
            catch (InvalidInputLengthException)
            {
                return false;
            }
            return true;
        }

        private void OpenTestIdentifierPage()
        {
			// Saves From and To on the shared model before switching to the type page, because
			// that model is where InitializeIdentifierModel reads them from.
			this.testCreationModel.CurrentCustomIdentifierTypeModel.From = testIdentifierFrom;
			this.testCreationModel.CurrentCustomIdentifierTypeModel.To = testIdentifierTo;
			this.baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.TestIdentifier;
        }

        private bool IsFromAndToSameLength()
        {
        	// Compares lengths only: "A01" and "A12" pass, while "A1" and "A12" fail with the
        	// TestFromAndToLength dialog.
        	bool result = testIdentifierFrom.Length == testIdentifierTo.Length;
			if (!result)
            {
				testFlowDialogService.ShowDialog(DialogMessage.TestFromAndToLength);
            }
            return result;
        }

        private bool CheckIdentifierExists()
        {
            return this.testCreationModel.TestIdentifierList.Any(IdentifierEquals);
        }

        private bool IdentifierEquals(CustomIdentifierTypeModel identifierTypeModel)
        {
            // A duplicate is another entry, with a UniqueObjectId different from the one being
            // edited, whose name matches ignoring case. So "abc" clashes with an existing "ABC",
            // but re-saving the edited entry under its own name does not.
            return identifierTypeModel.UniqueObjectId != this.testCreationModel.CurrentCustomIdentifierTypeModel.UniqueObjectId && 
                   string.Equals(this.testIdentifierType, identifierTypeModel.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
