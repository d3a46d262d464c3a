/*
 * Lets the user choose the test type to add to a job and records the choice in the shared test
 * creation model. The constructor builds a fixed list of six test types and preselects entries
 * from one of three sources: the selected job's test categories (entries then locked), earlier
 * selections, or the FIP default. It also sets the page title and note text. Next records each
 * selected type and advances to the AddIdentifier step. Cancel either closes the page for a
 * non-template job or goes back to the CreateJob step. Selection on the list is kept single among
 * editable entries by TestTypeDataList's own handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowMobile.SDK.Attributes;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    /// <summary>
    /// Test link view model.
    /// </summary>
    public class TestLinkViewModel : BaseCreationViewModel
    {
        /// <summary>
        /// Row height used for Height; with the fixed six-entry list the view is 6 * 44 = 264.
        /// </summary>
        private const double ITEM_HEIGHT = 44;

        /// <summary>
        /// Test type list property.
        /// </summary>
        public const string PROPERTY_TEST_TYPE = "TestTypeList";

        /// <summary>
        /// Height property.
        /// </summary>
        public const string PROPERTY_HEIGHT = "Height";

        /// <summary>
        /// Display test note property.
        /// </summary>
        public const string PROPERTY_DISPLAY_TEST_NOTE = "DisplayTestNote";

        /// <summary>
        /// Note text property.
        /// </summary>
        public const string PROPERTY_NOTE_TEXT = "NoteText";

        private readonly ApplicationStates appStates;

        private readonly BaseJobTestCreationViewModel baseJobTestCreationViewModel;

        private readonly TestCreationModel testCreationModel;

        private readonly TestFlowDialogService dialogService;

        /// <summary>
        /// Height of the view.
        /// </summary>
        [JsonController(JsonPropertyValueType.Number)]
        public double Height { get; }
        
        /// <summary>
        /// Test type list.
        /// </summary>
        public List<TestTypeViewModel> TestTypeList { get; set; }

        /// <summary>
        /// Display test note.
        /// </summary>
        public bool DisplayTestNote { get; private set; }

        /// <summary>
        /// Title displayed in the creation page.
        /// </summary>
        public string DisplayTitle { get; private set; }

        /// <summary>
        /// Note that is displayed if the DisplayTestNote property is set to true.
        /// </summary>
        public string NoteText { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestLinkViewModel"/> class.
        /// </summary>
        /// <param name="appStates">The <see cref="ApplicationStates"/> instance.</param>
        /// <param name="baseJobTestCreationViewModel">The <see cref="BaseJobTestCreationViewModel"/> instance.</param>
        /// <param name="testCreationModel">Test creation model.</param>
        /// <param name="testFlowDialogService">Test flow dialog service.</param>
        public TestLinkViewModel(
            ApplicationStates appStates,
            BaseJobTestCreationViewModel baseJobTestCreationViewModel,
            TestCreationModel testCreationModel,
            TestFlowDialogService testFlowDialogService) 
        {
            this.appStates = appStates;
            this.baseJobTestCreationViewModel = baseJobTestCreationViewModel;
            this.testCreationModel = testCreationModel;
            dialogService = testFlowDialogService;
            DisplayTestNote = false;
            
            // Each entry gets its selection handler inside TestTypeDataList, so the selections
            // made by InitializeTestTypes are already subject to the single-selection rule.
            TestTypeList = new TestTypeDataList();
            InitializeTestTypes();

            // Height is computed once here, and the property has no setter.
            Height = TestTypeList.Count * ITEM_HEIGHT;
        }

        /// <summary>
        /// Resets all the selected test types to their default value.
        /// </summary>
        public void ResetTestTypes()
        {
            TestTypeList.ForEach(item =>
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
            });
        }

        /// <inheritdoc />
        protected override void Next()
        {
            // The progress indicator wraps refreshing the identifiers, recording the types and
            // changing the step, and DisposeAndWait runs before the using block disposes the
            // handler.
            using (var progressHandler = dialogService.DisplayProgress(string.Empty))
            {
                testCreationModel.RefreshTestIdentifierList();

                // Several entries can be selected here only when InitializeTestTypes locked them
                // as the job's existing categories.
                foreach (var testType in TestTypeList.Where(testType => testType.IsSelected))
                {
                    // Each selected type is recorded with its TestName as key and its DisplayName
                    // as value.
                    testCreationModel.SelectedTestTypes.Add(
                        testType.TestName,
                        testType.DisplayName);
                }

                // The step changes only after the selected types are recorded, so the
                // AddIdentifier step sees them.
                baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.AddIdentifier;
                progressHandler.DisposeAndWait();
            }
        }
        
        /// <inheritdoc />
        protected override void Cancel()
        {
            using (var progressHandler = dialogService.DisplayProgress(string.Empty))
            {
                testCreationModel.RefreshTestIdentifierList();

                // The { } pattern matches any non-null job, so both a null job and a template job
                // fall through to default.
                switch (testCreationModel.SelectedJob)
                {
                    case { } job when job.Job.JobCategory != JobCategory.Template:
                        // An existing non-template job has no earlier creation step in this flow,
                        // so the modal page is closed.
                        appStates.PopModalPage();
                        break;
                    default:
                        // For a new job or a template, Cancel returns to the CreateJob step
                        // instead of closing.
                        baseJobTestCreationViewModel.CurrentJobTestCreationView = JobTestCreationSteps.CreateJob;
                        break;
                }
                progressHandler.DisposeAndWait();
            }
        }

        private void InitializeTestTypes()
        {
            switch (testCreationModel.SelectedJob)
            {
                case null:
                    // Types recorded earlier in the model are restored; otherwise FIP is
                    // preselected.
                    if (testCreationModel.SelectedTestTypes.Count > 0)
                    {
                        SetSelectedTestType();
                    }
                    else
                    {
                        SetDefaultTestType();
                    }
                    
                    // The step title depends on whether templates exist, because the template step
                    // adds one step to the flow.
                    DisplayTitle = baseJobTestCreationViewModel.IsTemplateAvailable
                        ? ResourceTestFlowMobile.CREATE_NEW_JOB_THIRD_STEP
                        : ResourceTestFlowMobile.CREATE_NEW_JOB_NO_TEMPLATE_SECOND_STEP;
                    break;
                default:
                {
                    var testCategories = testCreationModel.SelectedJob.Job.TestCategories.ToList();
                    // Categories are listed once so the count and the selection loop below use the
                    // same snapshot.
                    switch (testCategories.Count())
                    {
                        // A job without categories behaves like the null-job case for selection,
                        // but still gets the title and note set below.
                        case 0 when testCreationModel.SelectedTestTypes.Count > 0:
                            SetSelectedTestType();
                            break;
                        case 0:
                            SetDefaultTestType();
                            break;
                        default:
                            // The note explains the locked entries, and its text is chosen below
                            // according to the job category.
                            DisplayTestNote = true;
                            // Locking every entry first means the single-selection handler clears
                            // nothing. For example, a job with OTDR and OPM categories ends with
                            // both entries selected.
                            TestTypeList.ForEach(testType => { testType.IsEditable = false; });
                
                            // Categories whose Type matches no TestName in the fixed list are
                            // skipped instead of failing.
                            foreach (var testTypeViewModel in testCategories.Select(testCategory =>
                                TestTypeList.FirstOrDefault(testType => testType.TestName == testCategory.Type)).Where(testTypeViewModel => testTypeViewModel != null))
                            {
                                testTypeViewModel.IsSelected = true;
                            }
                            break;
                    }

                    // Title and note text are set only when a job exists; in the null case
                    // NoteText stays unset.
                    if (testCreationModel.SelectedJob.Job.JobCategory == JobCategory.Template)
                    {
                        DisplayTitle = ResourceTestFlowMobile.CREATE_NEW_JOB_THIRD_STEP;
                        NoteText = ResourceTestFlowMobile.SELECT_EXISTING_TESTS_NOTE_FOR_TEMPLATE;
                    }
                    else
                    {
                        DisplayTitle = ResourceTestFlowMobile.ADD_TEST_IDENTIFIER_PAGE_TITLE;
                        NoteText = ResourceTestFlowMobile.SELECT_EXISTING_TESTS_NOTE;
                    }

                    break;
                }
            }
        }

        private void SetSelectedTestType()
        {
            foreach (var testTypeViewModel in TestTypeList)
            {
                // Entries are still editable on this path, so each selection clears the previous
                // one. If several recorded keys match, only the last matching entry in list order
                // stays selected.
                foreach (var keyValuePair in testCreationModel.SelectedTestTypes.Where(keyValuePair => testTypeViewModel.TestName == keyValuePair.Key))
                {
                    testTypeViewModel.IsSelected = true;
                }
            }
        }

        private void SetDefaultTestType()
        {
            // First cannot fail here, because TestTypeDataList always creates an entry whose
            // TestTypeDisplayName is TEST_FIP_TITLE.
            TestTypeList.First(testType => testType.TestTypeDisplayName == ResourceTestFlowMobile.TEST_FIP_TITLE).IsSelected = true;
        }
    }

    /// <summary>
    /// Test type data list.
    /// </summary>
    public sealed class TestTypeDataList : List<TestTypeViewModel>
    {
        private const string IolmTestType = "iOLM";

        private const string FipTestType = "ALNERIX2";

        private const string OpmTestType = "OPM";

        private const string OlxTestType = "OLX";

        private const string OtdrTestType = "OTDR";

        private const string OltsTestType = "OLTS";

        /// <summary>
        /// Maps each TestName to a single-entry dictionary of title (shown as TestTypeDisplayName)
        /// to display name.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> testsType;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestTypeDataList"/> class.
        /// </summary>
        public TestTypeDataList()
        {
            testsType = new Dictionary<string, Dictionary<string, string>>
            {
                { FipTestType, new Dictionary<string, string> { { ResourceTestFlowMobile.TEST_FIP_TITLE, ResourceTestFlowMobile.TestTypeFIP } } },
                { IolmTestType, new Dictionary<string, string> { { ResourceTestFlowMobile.TEST_IOLM_TITLE, ResourceTestFlowMobile.TestTypeiOLM } } },
                { OltsTestType, new Dictionary<string, string> { { ResourceTestFlowMobile.TEST_OLTS_TITLE, ResourceTestFlowMobile.TestTypeOLTS } } },
                { OlxTestType, new Dictionary<string, string> { { ResourceTestFlowMobile.TEST_OLX_TITLE, ResourceTestFlowMobile.TestTypeOLX } } },
                { OpmTestType, new Dictionary<string, string> { { ResourceTestFlowMobile.TEST_OPM_TITLE, ResourceTestFlowMobile.TestTypeOPM } } },
                { OtdrTestType, new Dictionary<string, string> { { ResourceTestFlowMobile.TEST_OTDR_TITLE, ResourceTestFlowMobile.TestTypeOTDR } } }
            };

            // Entries are added in the order the outer dictionary enumerates them, and that order
            // decides which entry wins in SetSelectedTestType.
            foreach (var test in testsType)
            {
                // Each inner dictionary holds exactly one pair, so First takes that pair's title
                // and display name.
                var testTypeViewModel = new TestTypeViewModel
                {
                    TestName = test.Key,
                    TestTypeDisplayName = test.Value.First().Key,
                    DisplayName = test.Value.First().Value,
                    IsSelected = false
                };

                // The handler is attached after IsSelected was set to false in the initializer, so
                // construction triggers no selection logic.
                testTypeViewModel.PropertyChanged += TestTypeViewModel_PropertyChanged;

                // Setting IsEditable after subscribing raises a notification that the handler
                // ignores, because it reacts only to IsSelected.
                testTypeViewModel.IsEditable = true;

                Add(testTypeViewModel);
            }
        }

        private void TestTypeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TestTypeViewModel.PropertyIsSelected)
            {
                RefreshTestTypeSelection(sender as TestTypeViewModel);
            }
        }

        // Keeps a single selected test type in the list
        private void RefreshTestTypeSelection(TestTypeViewModel testTypeViewModel)
        {
            // Deselecting needs no action, since it never forces another entry on.
            if (testTypeViewModel.IsSelected)
            {
                foreach (var testType in this)
                {
                    // The sender's handler is detached around each assignment, so writing its own
                    // IsSelected cannot re-enter. Clearing other entries raises their events,
                    // which return at once because those entries are now deselected.
                    testTypeViewModel.PropertyChanged -= TestTypeViewModel_PropertyChanged;

                    if (testType.TestName == testTypeViewModel.TestName)
                    {
                        testType.IsSelected = testTypeViewModel.IsSelected;
                    }
                    else if (testType.IsEditable)
                    {
                        // Only editable entries are cleared; locked entries keep their selection,
                        // which lets a job's existing categories stay selected together.
                        testType.IsSelected = false;
                    }

                    testTypeViewModel.PropertyChanged += TestTypeViewModel_PropertyChanged;

                }
            }
        }
    }
}
