/*
 * Walks the tests of one category in index order over an on-demand list, loads each test into a
 * shared TestManager and exposes that manager as Current. The constructor calls Reset, which loads
 * index 0 at once, so Current is set before any MoveNext and the first MoveNext moves to index 1.
 * Example with three tests: Current starts on test 0, MoveNext returns true for 1 and 2, then
 * false with Current null.
 */
using System.Collections;
using System.Collections.Generic;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNG.ViewModels.Extensions;

namespace Ralsanex.TestFlowNG.ViewModels.Jobs
{
    public class TestsEnumerator : NotifierObject, IEnumerator<ITestInfo>
    {
        public static readonly string PropertyIsDisposed = "IsDisposed";

        private readonly IJob _job;
        private readonly TestManager _testManager;
        private readonly TestItemByCategoryOnDemandList _testOnDemandList;
        private readonly ITestCategory _testCategory;
        private readonly string _workspacePath;
        private int _currentIndex;
        private bool _isDisposed;

        public ITestInfo Current { get; private set; }

        public TestsEnumerator(IJob job, TestManager testManager, TestItemByCategoryOnDemandList testOnDemandList, ITestCategory testCategory)
        {
            _job = job;
            _testManager = testManager;
            _testOnDemandList = testOnDemandList;
            _testCategory = testCategory;
            _workspacePath = JobViewModel.GetWorkspacePath(_job);

            Reset();
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
            private set { ChangeProperty(PropertyIsDisposed, value, ref _isDisposed); }
        }

        /// <summary>
        /// Returns null past the end; otherwise it materializes the item, rebuilds its properties
        /// and switches the manager to it, returning the same manager instance each time.
        /// </summary>
        private ITestInfo GetTestInfo()
        {
            if (_currentIndex >= _testOnDemandList.Count) return null;

            var testItemViewModel = _testOnDemandList.AddItem(_currentIndex);
            var properties = JobViewModel.CreateOrUpdateTestProperties(
                _job, testItemViewModel.Test, _testCategory, _workspacePath, null);
            _testManager.UpdateJobProperties(_job.ToJobProperties());
            _testManager.ChangeTest(testItemViewModel, properties);

            return _testManager;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Current is cleared and IsDisposed is raised, so observers see the disposal.
            Current = null;
            IsDisposed = true;
        }

        public bool MoveNext()
        {
            _currentIndex++;
            var testInfo = GetTestInfo();
            if (testInfo == null)
            {
                Current = null;
                return false;
            }

            Current = testInfo;
            return true;
        }

        public void Reset()
        {
            _currentIndex = 0;
            Current = GetTestInfo();
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }
    }
}
