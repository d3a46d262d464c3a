/*
 * Drives the add-identifier step of test creation. It turns the shared TestCreationModel's
 * identifier list into one flat IdentifierTypeList of rows for the view, and checks the identifier
 * count before the test is created. The constructor and every Add or Remove on TestIdentifierList
 * run the same three steps in order: GetPreviewList computes the preview and the title,
 * GetIdentifierList rebuilds the identifier, add and preview-header rows, and
 * CreateIdentifiersList appends the preview item rows. Separator edits on a row flow back into the
 * model through IdentifierType_PropertyChanged. Next checks the minimum and maximum counts and
 * then runs CreateTestCommand, while Cancel runs CancelCreateTestCommand.
 */
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using Ralsanex.TestFlow.Utility;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public class AddIdentifierViewModel : BaseCreationViewModel
    {
        /// <summary>
        /// Upper bound on identifiers checked in Next. It is also formatted into the exceeded-limit
        /// message and passed, plus one, to the preview generator.
        /// </summary>
        public const int MAX_IDENTIFIER_LIMIT = 1000;
        /// <summary>
        /// Fewest user-defined identifiers that Next accepts when the test's identifiers come from
        /// the user.
        /// </summary>
        private const int MIN_IDENTIFIER_COUNT = 1;

        private readonly CommandFactory commandFactory;
        private readonly TestCreationModel testCreationModel;
        private readonly BaseJobTestCreationViewModel baseJobTestCreationViewModel;
        /// <summary>
        /// Flat row list for the view, in this order: one row per identifier, the add row, the
        /// preview header, then the preview items.
        /// </summary>
        public ObservableCollection<IdentifierTypeModel> IdentifierTypeList { get; }
        private readonly TestFlowDialogService testFlowDialogService;

        /// <summary>
        /// False only when a Test job with test categories is selected, because its preview comes
        /// from the job's existing identifiers.
        /// </summary>
        public bool ShowIdentifierList { get; private set; }
        /// <summary>
        /// Full preview of identifier values. Its Count feeds the preview header and the limit
        /// check, while only a shortened version is added as rows.
        /// </summary>
        public List<string> PreviewIdentifierList { get; private set; }

        /// <summary>
        /// Step title, chosen in GetPreviewList from the selected job and from template
        /// availability.
        /// </summary>
        public string DisplayTitle { get; private set; }

        public const string PROPERTY_IDENTIFIER_TYPE_LIST = "IdentifierTypeList";
        public const string PROPERTY_SHOW_IDENTIFIER_LIST = "ShowIdentifierList";

        public AddIdentifierViewModel(CommandFactory commandFactory, TestCreationModel testCreationModel, BaseJobTestCreationViewModel baseJobTestCreationViewModel, TestFlowDialogService testFlowDialogService)
        {
            this.commandFactory = commandFactory;
            this.testCreationModel = testCreationModel;
            this.baseJobTestCreationViewModel = baseJobTestCreationViewModel;
            this.testFlowDialogService = testFlowDialogService;

            IdentifierTypeList = new ObservableCollection<IdentifierTypeModel>();
            PreviewIdentifierList = new List<string>();

            // GetPreviewList must run first. The preview header built in GetIdentifierList shows
            // PreviewIdentifierList.Count, and CreateIdentifiersList appends after the rows that
            // GetIdentifierList lays down.
            GetPreviewList();
            GetIdentifierList(testCreationModel.TestIdentifierList);

            CreateIdentifiersList();

            // Keeps the rows in step with later adds and removes made to the shared model's
            // identifier list.
            testCreationModel.TestIdentifierList.CollectionChanged += TestIdentifierList_CollectionChanged;
        }

        /// <summary>
        /// Replaces the preview item rows at the end of IdentifierTypeList and leaves every other
        /// row in place.
        /// </summary>
        private void CreateIdentifiersList()
        {
            // ToList takes a snapshot, so rows can be removed from the collection while iterating.
            foreach (var item in IdentifierTypeList.Where(x => x.IsPreviewIdentifierItem).ToList())
            {
                IdentifierTypeList.Remove(item);
            }

            // Long previews are cut to the first two values, a marker and the last two. With eight
            // values A1 to A8 the rows are A1, A2, ---, A7, A8; five or fewer values are shown
            // whole.
            if (PreviewIdentifierList.Count > 5)
            {
                var list = PreviewIdentifierList.GetRange(0, 2);
                list.Add("---");
                list.AddRange(PreviewIdentifierList.GetRange(PreviewIdentifierList.Count - 2, 2));
                UpdatePreviewList(list);
            }
            else
            {
                UpdatePreviewList(PreviewIdentifierList);
            }
        }

        /// <summary>
        /// Appends one name-only row per string. Each row is marked solely by
        /// IsPreviewIdentifierItem, which is how CreateIdentifiersList finds it to remove later.
        /// </summary>
        private void UpdatePreviewList(List<string> previewIdentifiers)
        {
            foreach (var previewIdentifier in previewIdentifiers)
            {
                var modelPreview = new CustomIdentifierTypeModel
                {
                    Name = previewIdentifier
                };
                var identifierTypeModelPreview = new IdentifierTypeModel(modelPreview)
                {
                    IsDisclosure = false,
                    IsSeparator = false,
                    IsIdentifier = false,
                    IsAddIdentifier = false,
                    IsPreviewIdentifier = false,
                    IsPreviewIdentifierItem = true
                };

                IdentifierTypeList.Add(identifierTypeModelPreview);
            }
        }

        private void TestIdentifierList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove trigger a rebuild; Replace, Move and Reset leave the rows as
            // they are.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            {
                GetPreviewList();
                GetIdentifierList(testCreationModel.TestIdentifierList);
                CreateIdentifiersList();
            }
        }

        /// <summary>
        /// Sets PreviewIdentifierList, ShowIdentifierList and DisplayTitle from the selected job.
        /// It raises no change notification itself.
        /// </summary>
        private void GetPreviewList()
        {
            if (testCreationModel.SelectedJob != null && testCreationModel.SelectedJob.Job.JobCategory ==
                JobCategory.Test)
            {
                // With test categories, the preview is the job's own identifiers and the
                // identifier list is hidden. Without them, the preview is generated from the
                // user's identifiers, as for a new job.
                if (testCreationModel.SelectedJob.Job.TestCategories.Any())
                {
                    PreviewIdentifierList = testCreationModel.SelectedJob.Job.TestIdentifiers
                        .Select(x => x.AggregatedIdentifier).ToList();
                    ShowIdentifierList = false;
                }
                else
                {
                    if (testCreationModel.TestIdentifierList.Count != 0)
                    {
                        // The second argument is one above MAX_IDENTIFIER_LIMIT, so a preview
                        // longer than the limit can show up in the count checked by
                        // HasMaxIdentifierLimitExceeded.
                        PreviewIdentifierList =
                            JobManager.IdentifierGenerator.ForPreview(testCreationModel.TestIdentifierList,
                                MAX_IDENTIFIER_LIMIT + 1).ToList();
                    }
                    else
                    {
                        PreviewIdentifierList.Clear();
                    }

                    ShowIdentifierList = true;
                }

                DisplayTitle = ResourceTestFlowMobile.CREATE_NEW_JOB_FOURTH_STEP;
            }
            else
            {
                // No selected job means a new job, and its title depends on whether a template
                // step came before. A selected non-Test job gets the edit title.
                if (testCreationModel.SelectedJob == null)
                {
                    DisplayTitle = baseJobTestCreationViewModel.IsTemplateAvailable
                        ? ResourceTestFlowMobile.CREATE_NEW_JOB_FOURTH_STEP
                        : ResourceTestFlowMobile.CREATE_NEW_JOB_NO_TEMPLATE_THIRD_STEP;
                }
                else
                {
                    DisplayTitle = ResourceTestFlowMobile.EDIT_TEST_IDENTIFIER_PAGE_TITLE;
                }

                if (testCreationModel.TestIdentifierList.Count != 0)
                {
                    PreviewIdentifierList = JobManager.IdentifierGenerator.ForPreview(testCreationModel.TestIdentifierList, MAX_IDENTIFIER_LIMIT + 1).ToList();
                }
                else
                {
                    PreviewIdentifierList.Clear();
                }

                ShowIdentifierList = true;
            }
        }

        private void GetIdentifierList(ObservableCollection<CustomIdentifierTypeModel> testIdentifierList)
        {
            // Clearing drops all rows, preview items included, so CreateIdentifiersList has to run
            // afterwards to put the preview items back.
            IdentifierTypeList.Clear();

            foreach (var customTestIdentifier in testIdentifierList)
            {
                var identifierTypeModel = new IdentifierTypeModel(customTestIdentifier);

                // Separators go between rows, so every identifier row except the last gets one;
                // for three identifiers the flags are true, true, false.
                var lastIdentifier = testIdentifierList.IndexOf(customTestIdentifier) ==
                                                             testIdentifierList.Count - 1;

                identifierTypeModel.IsDisclosure = true;
                identifierTypeModel.IsSeparator = !lastIdentifier;
                identifierTypeModel.IsIdentifier = true;
                identifierTypeModel.IsAddIdentifier = false;
                identifierTypeModel.IsPreviewIdentifier = false;
                identifierTypeModel.IsPreviewIdentifierItem = false;
                identifierTypeModel.RemoveIdentifierCommand = commandFactory.Get<RemoveIdentifierCommand>();

                identifierTypeModel.AddIdentifierCommand = commandFactory.Get<AddEditIdentifierCommand>();

                // Edits to a row's SeparatorText are pushed back into the model through this
                // handler.
                identifierTypeModel.PropertyChanged += IdentifierType_PropertyChanged;

                IdentifierTypeList.Add(identifierTypeModel);
            }

            // Label-only model for the add row; its empty From and To make IdentifierDetailText
            // return an empty string.
            var labelAddIdentifier = new CustomIdentifierTypeModel
            {
                Name = ResourceTestFlowMobile.ADD_TEST_IDENTIFIER_TITLE,
                From = string.Empty,
                To = string.Empty,
                Separator = string.Empty,
                UniqueObjectId = Guid.Empty
            };
            // The add row is active only when the user may define identifiers, as decided by
            // IsTemplateWithTestOrBlankJob.
            var categoryModel = new IdentifierTypeModel(labelAddIdentifier)
            {
                IsDisclosure = IsTemplateWithTestOrBlankJob(),
                IsSeparator = false,
                IsIdentifier = false,
                IsAddIdentifier = IsTemplateWithTestOrBlankJob(),
                IsPreviewIdentifier = false,
                IsPreviewIdentifierItem = false,
                IsAddIdentifierEnabled = true,
                AddIdentifierCommand = commandFactory.Get<AddEditIdentifierCommand>()
            };

            IdentifierTypeList.Add(categoryModel);

            // The header text shows the full PreviewIdentifierList.Count, not the shortened row
            // count.
            var labelPreviewIdentifier = new CustomIdentifierTypeModel
            {
                Name = string.Format(ResourceTestFlowMobile.PREVIEW_TEST_IDENTIFIER_TITLE, PreviewIdentifierList.Count)
            };
            var previewIdentifierModel = new IdentifierTypeModel(labelPreviewIdentifier)
            {
                IsDisclosure = false,
                IsSeparator = false,
                IsIdentifier = false,
                IsAddIdentifier = false,
                IsPreviewIdentifier = true,
                IsPreviewIdentifierItem = false
            };

            IdentifierTypeList.Add(previewIdentifierModel);
        }

        /// <summary>
        /// The checks apply only when the test's identifiers come from the user: no job, a Blank
        /// job, or a Test job without test categories. Because &amp;&amp; binds tighter than ||,
        /// the Test clause forms a single term.
        /// </summary>
        protected override void Next()
        {
            if (testCreationModel.SelectedJob == null ||
                testCreationModel.SelectedJob.Job.JobCategory == JobCategory.Blank ||
                testCreationModel.SelectedJob.Job.JobCategory == JobCategory.Test &&
                !testCreationModel.SelectedJob.Job.TestCategories.Any())
            {
                // With zero identifiers, the minimum-count dialog is shown and creation stops.
                if (testCreationModel.TestIdentifierList.Count < MIN_IDENTIFIER_COUNT)
                {
                    testFlowDialogService.ShowDialog(DialogMessage.MinTestIdentifierCount);

                    return;
                }
            }

            if (testCreationModel.SelectedJob == null ||
                testCreationModel.SelectedJob.Job.JobCategory == JobCategory.Blank ||
                testCreationModel.SelectedJob.Job.JobCategory == JobCategory.Test &&
                !testCreationModel.SelectedJob.Job.TestCategories.Any())
            {
                // The limit dialog's message is formatted with MAX_IDENTIFIER_LIMIT before it is
                // shown, and then creation stops.
                if (HasMaxIdentifierLimitExceeded())
                {
                    var dialogMessage =
                        testFlowDialogService.GetDialogInfo(DialogMessage.TestExceedingMaxIdentifierLimit);
                    dialogMessage.Message =
                        string.Format(ResourceTestFlowMobile.TEST_EXCEEDING_MAX_IDENTIFIER_LIMIT,
                            MAX_IDENTIFIER_LIMIT);
                    testFlowDialogService.ShowDialog(dialogMessage);
                    return;
                }
            }

            // Reached when the checks passed or did not apply; the command receives this view
            // model.
            commandFactory.Get<CreateTestCommand>().Execute(this);
        }

        protected override void Cancel()
        {
            commandFactory.Get<CancelCreateTestCommand>().Execute(this);
        }

        /// <summary>
        /// Adds the selected job's existing identifiers to the preview count and compares the sum
        /// with the limit. With 400 identifiers on the job and 601 previewed, 1000 - 1001 = -1, so
        /// it returns true; with 600 previewed the result is 0 and it returns false.
        /// </summary>
        private bool HasMaxIdentifierLimitExceeded()
        {
            var jobTestIdentifierCount = 0;

            var job = testCreationModel.SelectedJob;

            if (job != null)
            {
                jobTestIdentifierCount = job.Job.TestIdentifiers.Count;
            }

            var previewListCount = PreviewIdentifierList.Count;

            var totalIdentifierCount = MAX_IDENTIFIER_LIMIT - (jobTestIdentifierCount + previewListCount);

            return totalIdentifierCount < 0;
        }

        /// <summary>
        /// Reacts only to SeparatorText changes; all other row properties are ignored.
        /// </summary>
        private void IdentifierType_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IdentifierTypeModel.PropertySeparatorText)
            {
                var identifierTypeModel = (IdentifierTypeModel)sender;

                // The row is matched to its source identifier by UniqueObjectId. A missing match
                // or an unchanged separator returns early and skips the preview rebuild.
                var identifierList = testCreationModel.TestIdentifierList.FirstOrDefault(x => x.UniqueObjectId == identifierTypeModel.UniqueObjectId);

                if (identifierList == null)
                {
                    return;
                }

                if (identifierList.Separator == identifierTypeModel.SeparatorText)
                {
                    return;
                }

                // Writes the separator back, then regenerates the preview and its item rows. The
                // identifier rows and the header text are left as they are.
                identifierList.Separator = identifierTypeModel.SeparatorText;
                GetPreviewList();
                CreateIdentifiersList();
            }

        }

        /// <summary>
        /// False only for a selected Test job that has test categories; in every other case the
        /// user may add identifiers.
        /// </summary>
        private bool IsTemplateWithTestOrBlankJob()
        {
            return testCreationModel.SelectedJob == null ||
                testCreationModel.SelectedJob.Job.JobCategory != JobCategory.Test ||
                testCreationModel.SelectedJob.Job.JobCategory == JobCategory.Test &&
                !testCreationModel.SelectedJob.Job.TestCategories.Any();
        }
    }
}
