/*
 * Caches the view models for one job's test grid. A process-wide map hands out one registry per
 * job id, and CreateTestLinesViewModel must be called first because it stores the job, header list
 * and verdict callback that the other creation methods read. Test items are built once per test
 * and kept in per-category on-demand lists, and the job's tests are grouped by category on first
 * request. Items marked dirty are tracked so their verdicts can be refreshed together, and so
 * leaving the page or starting a new test can be refused while one of them needs attention or is
 * still acquiring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Dialog;

namespace Ralsanex.TestFlowNG.ViewModels.Tests
{
    /// <summary>
    /// a class used to aggregate and link tests and results
    /// </summary>
    public class TestItemsRegistry : IDisposable
    {
        /// <summary>
        /// One registry per job id, shared process-wide. Dispose clears the contents and removes
        /// the entry, so Create returns a new instance afterwards.
        /// </summary>
        private static readonly Dictionary<Guid, TestItemsRegistry> ItemsRegistries = new Dictionary<Guid, TestItemsRegistry>();

        public TestLinesOnDemandList TestLinesOnDemandList { get; private set; }
        
        /// <summary>
        /// These commands are obtained once from the factory and shared by every item and line this
        /// registry creates.
        /// </summary>
        private readonly OpenInJobTestExtensionCommand _openTestExtension;
        private readonly EditTestCommentCommand _editTestComment;
        private readonly MoreTestOptionsCommand _moreTestOptions;
        private readonly ViewTestAttachmentCommand _viewTestAttachmentCommand;
        private readonly Ralsanex.Mvvm.Lazy<ICommand> _viewAttachmentCommand;
        private readonly DeleteIdentifierCommand _deleteIdentifierCommand;
        /// <summary>
        /// Holds the items added through AddDirtyTest, without duplicates. Only these are checked
        /// by CanQuitOrExecuteNewTest and refreshed by UpdateTestsVerdict.
        /// </summary>
        private readonly List<TestItemViewModel> _dirtyTests;

        /// <summary>
        /// One on-demand item list per category guid; CreateTestItemViewModel creates each list on
        /// first use.
        /// </summary>
        private readonly Dictionary<Guid, TestItemByCategoryOnDemandList> _testsByCategory;
        /// <summary>
        /// Caches the job's tests per category. GetTestByCategory fills it, and it is kept until
        /// Dispose.
        /// </summary>
        private readonly Dictionary<Guid, List<ITest>> _jobTestsByCategory;

        // populated after the creation
        private TestHeadersViewModel _headersViewModel;
        private Action _onVerdictChange;
        private IJob _job;

        /// <summary>
        /// Being private means instances come only from Create, which always registers them in the
        /// static map.
        /// </summary>
        private TestItemsRegistry(CommandFactory commandFactory)
        {
            _openTestExtension = commandFactory.Get<OpenInJobTestExtensionCommand>();
            _editTestComment = commandFactory.Get<EditTestCommentCommand>();
            _moreTestOptions = commandFactory.Get<MoreTestOptionsCommand>();
            _viewTestAttachmentCommand = commandFactory.Get<ViewTestAttachmentCommand>();
            _deleteIdentifierCommand = commandFactory.Get<DeleteIdentifierCommand>();

            _testsByCategory = new Dictionary<Guid, TestItemByCategoryOnDemandList>();
            _jobTestsByCategory = new Dictionary<Guid, List<ITest>>();

            _dirtyTests = new List<TestItemViewModel>();
        }

        public static TestItemsRegistry Create(CommandFactory commandFactory, Guid jobId)
        {
            TestItemsRegistry registry;

            // An existing registry for the job id is returned unchanged, so the command factory
            // passed on later calls is not used.
            if (!ItemsRegistries.TryGetValue(jobId, out registry))
            {
                registry = ItemsRegistries[jobId] = new TestItemsRegistry(commandFactory);

            }
            return registry;
        }

        public void Dispose()
        {
            _testsByCategory.Clear();
            _jobTestsByCategory.Clear();
            _dirtyTests.Clear();
            TestLinesOnDemandList = null;
            _headersViewModel = null;
            _onVerdictChange = null;
            _job = null;
            // Removes every key mapped to this instance. ToList takes a snapshot first, because
            // removing entries while enumerating the dictionary itself would throw.
            foreach (var key in ItemsRegistries.Where(p => p.Value == this).Select(p => p.Key).ToList())
            {
                ItemsRegistries.Remove(key);
            }
        }

        public TestItemByCategoryOnDemandList GetTestOnDemandList(Guid testCategoryGuid)
        {
            // Throws KeyNotFoundException for a category whose first item has not been created
            // yet.
            return _testsByCategory[testCategoryGuid];
        }

        public void AddDirtyTest(TestItemViewModel test)
        {
            if (_dirtyTests.Contains(test))
            {
                return;
            }
            _dirtyTests.Add(test);
        }

        public List<TestItemViewModel> GetDirtyTests()
        {
            // Returns a copy, so callers can iterate it while the dirty list itself changes.
            return this._dirtyTests.ToList();
        }

        public DialogMessage CanQuitOrExecuteNewTest()
        {
            return CanQuitOrExecuteNewTest(null);
        }

        /// <summary>
        /// determines if the current context enables to leave the test results page or to execute a new test
        /// </summary>
        public DialogMessage CanQuitOrExecuteNewTest(TestItemViewModel currentTest)
        {
            // For each item, AttentionRequest is checked before InProgress, and the first hit
            // wins. With dirty items [A in progress, B needing attention], A is reached first and
            // AcquisitionInProgress is returned. The current test is skipped, and the null
            // overload checks every item.
            foreach (var test in _dirtyTests)
            {
                if (test != currentTest)
                {
                    if (test.AttentionRequest)
                    {
                        return DialogMessage.UserAttentionRequest;
                    }
                    if (test.InProgress)
                    {
                        return DialogMessage.AcquisitionInProgress;
                    }
                }
            }
            return DialogMessage.None;
        }

        /// <summary>
        /// updates the test verdicts based on their contents
        /// </summary>
        public void UpdateTestsVerdict()
        {
            // Iterating a snapshot keeps the loop valid if a verdict callback marks more items
            // dirty.
            var dirtyTests = GetDirtyTests();

            try
            {
                foreach (var item in dirtyTests)
                {
                    item.UpdateTestVerdict();
                }
            }
            catch (Exception e)
            {
                // One failing item stops the rest of the loop, and the exception is only logged at
                // debug level.
                Log.LogDebug(this, e);
            }
        }

        public TestLinesViewModel CreateTestLinesViewModel(IJob job, TestHeadersViewModel headersViewModel, Action onVerdictChange)
        {
            // Only the first call stores the job, headers and callback. Later calls ignore those
            // arguments and wrap the same on-demand list in a new TestLinesViewModel.
            if(TestLinesOnDemandList == null)
            {
                _headersViewModel = headersViewModel;
                _onVerdictChange = onVerdictChange;
                _job = job;
                TestLinesOnDemandList = new TestLinesOnDemandList(_job.TestIdentifiers, this);
            }

            return new TestLinesViewModel(TestLinesOnDemandList);
        }

        public TestLineViewModel CreateTestLineViewModel(IList<ITestIdentifier> testIdentifiers, ITestIdentifier identifier)
        {
            // This needs _job from CreateTestLinesViewModel; tests are matched to the identifier
            // through its ObjectUniqueIdentifier.
            var identifierTests = _job.Tests.Where(x => x.TestIdentifier == identifier.ObjectUniqueIdentifier).ToList();

            var identifierTestsViewModel = new List<TestItemViewModel>();
            foreach (var test in identifierTests)
            {
                var testItem = CreateTestItemViewModel(testIdentifiers, test);
                identifierTestsViewModel.Add(testItem);
            }
            // CategoriesCount is the current number of headers, which is the same for every line.
            return new TestLineViewModel(identifier, identifierTestsViewModel, _headersViewModel.Items.Count, _deleteIdentifierCommand);
        }

        public TestItemViewModel CreateTestItemViewModel(IList<ITestIdentifier> testIdentifiers, ITest test)
        {
            var testCategory = test.TestCategory;

            // For a category's first item, the list is created and the item is built without any
            // lookup. After that, GetItem is asked first, so the same test can reuse its existing
            // view model.
            if (!_testsByCategory.TryGetValue(testCategory, out var testOnDemandList))
            {
                testOnDemandList = new TestItemByCategoryOnDemandList(testIdentifiers, GetTestByCategory(testCategory), testCategory, this);
                _testsByCategory[testCategory] = testOnDemandList;
            }
            else
            {
                var testItem = testOnDemandList.GetItem(test);
                if (testItem != null)
                {
                    return testItem;
                }
            }
            return CreateTestItemViewModel(testOnDemandList, test);
        }

        public TestItemViewModel CreateTestItemViewModel(TestItemByCategoryOnDemandList list, ITest test)
        {
            var currentHeader = _headersViewModel.Items;
            // First throws InvalidOperationException when no header has this category, so the
            // headers must cover every category that appears in the job.
            TestHeaderViewModel currentSelectedCategory = currentHeader.First(x => x.TestId == test.TestCategory);

            // This index becomes the item's CategoryIndex; for example, the third header gives 2.
            var index = currentHeader.IndexOf(currentSelectedCategory);

            var testItem = new TestItemViewModel(test, currentSelectedCategory, index, _onVerdictChange, _openTestExtension, _editTestComment, _moreTestOptions, _viewTestAttachmentCommand);

            // Adds the new item to the category list, which is the list GetItem is asked on later
            // calls for this category.
            list.AddItem(testItem);

            return testItem;
        }

        public List<ITest> GetTestByCategory(Guid category)
        {
            // _job.Tests is filtered only on the first request per category. Tests added to the
            // job afterwards are not seen until Dispose clears the cache.
            if (!_jobTestsByCategory.TryGetValue(category, out var list))
            {
                list = _job.Tests.Where(x => x.TestCategory == category).ToList();
                _jobTestsByCategory[category] = list;
            }
            return list;
        }
    }
}
