/*
 * Turns the identifiers in TestCreationModel into job data. It expands them with the JobManager
 * identifier generator, pairs every generated identifier with every test category to create tests,
 * and adds both to the current job. Categories come from the job, or are created from the chosen
 * test types when the job has none.
 */
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public class TestCreationService
    {
        private readonly TestCreationModel testCreationModel;

        public TestCreationService(TestCreationModel testCreationModel)
        {
            this.testCreationModel = testCreationModel;
        }

        public void AddTestIdentifiers()
        {
            try
            {
                var identifierGeneratorInputs = new List<IIdentifierGeneratorInput>();
                foreach (var customIdentifierTypeModel in this.testCreationModel.TestIdentifierList)
                {
                    identifierGeneratorInputs.Add(customIdentifierTypeModel);
                }
                // Generates the real identifiers from all entries, with 1001 as the second
                // argument; exceptions from here pass to the caller, and JobHandler is still
                // released.
                var updatedTestIdentifierList = JobManager.IdentifierGenerator.For(identifierGeneratorInputs, 1001);

                var testCategoryList = GetOrCreateTestCategoryList();
                var testsList = new List<ITest>();

                // Both sequences are turned into lists once, so the tests and the list passed to
                // AddTestIdentifier use the same identifier objects.
                var testIdentifierDirectoryList = updatedTestIdentifierList.ToList();
                var testCategoryDirectoryList = testCategoryList.ToList();
                // One test per pair: 12 identifiers and 2 categories give 24 tests. With no
                // categories, no tests are made but the identifiers are still added.
                foreach (var testIdentifier in testIdentifierDirectoryList)
                {
                    foreach (var testCategory in testCategoryDirectoryList)
                    {
                        var test = JobHandler.JobEntityFactory.CreateNewTest(testCategory.ObjectUniqueIdentifier, testIdentifier.ObjectUniqueIdentifier);
                        testsList.Add(test);
                    }
                }
                JobHandler.Self().CurrentJobManager.JobOperations.AddTestIdentifier(testIdentifierDirectoryList, testsList);

                if(this.testCreationModel.SelectedJob != null)
                {
                    this.testCreationModel.SelectedJob.RefreshData();
                }
                // Runs after the job is updated, so the model starts over with only the default
                // identifier.
                this.testCreationModel.RefreshTestIdentifierList();
            }
            finally
            {
                // Release runs even when generation or adding fails.
                JobHandler.Release();
            }
        }

        private IEnumerable<ITestCategory> GetOrCreateTestCategoryList()
        {
            var testCategoryList = JobHandler.Self().CurrentJobManager.Job.TestCategories.ToList();
            // Existing categories take precedence; SelectedTestTypes is used only for a job with
            // none.
            if (testCategoryList.Any())
            {
                return testCategoryList;
            }

            var categories = new List<ITestCategory>();
            foreach (var selectedTestType in this.testCreationModel.SelectedTestTypes)
            {
                categories.Add(this.CreateTestCategory(selectedTestType.Key, selectedTestType.Value));
            }

            return categories;
        }

        private ITestCategory CreateTestCategory(string testType, string testDisplayName)
        {
            var testCategory = JobHandler.JobEntityFactory.CreateTestCategory(testDisplayName, testType, string.Empty);
            // Each new category is added to the job as soon as it is made, before any test refers
            // to it.
            JobHandler.Self().CurrentJobManager.JobOperations.AddTestCategory(testCategory);
            return testCategory;
        }
    }
}
