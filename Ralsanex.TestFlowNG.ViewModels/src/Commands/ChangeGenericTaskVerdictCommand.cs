/*
 * Toggles or sets the verdict of a generic task test each time the command runs. Execute finds the
 * test in the job manager's job by the test item's unique identifier, and stops silently if the
 * category or the test is missing. A non-null parameter is used as the verdict. A null parameter
 * makes the next verdict from the current one, based on how many states the task category has. The
 * verdict is then sent to the test operations off the UI thread, and the view model takes it only
 * when that update reports success. Initialize must run before Execute.
 */
using System;
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Change the Verdict of a Generic Task
    /// </summary>
    public class ChangeGenericTaskVerdictCommand : DelegateCommand
    {
        private TestItemViewModel _testItem;
        private IJobManager _jobManager;
        private Geolocation _geolocation;

        /// <summary>
        /// Initializes a new instance of the ChangeGenericTaskVerdictCommand class.
        /// NOTE: Create 2 Change Generic Task Verdict command instance. One for default statement and another for command parameter
        ///       Note Each will update to specific verdict value based on the command parameter.
        /// </summary>
        /// <param name="geolocation">Instance of geolocation.</param>
        public ChangeGenericTaskVerdictCommand(Geolocation geolocation)
        {
            _geolocation = geolocation;
            ChangeCanExecute(true);
        }

        public void Initialize(TestItemViewModel testItem, IJobManager jobManager)
        {
            _testItem = testItem;
            _jobManager = jobManager;
        }

        public override void Execute(object parameter)
        {
            // _testItem and _jobManager stay null until Initialize is called, so calling Execute
            // first throws here.
            Guid testUniqueId = _testItem.TestObjectUniqueIdentifier;
            IJob job = _jobManager.Job;
            ITestCategory testCategory = Utility.GetTestCategory(job, testUniqueId);
            if (testCategory == null)
            {
                return;
            }

            string testType = testCategory.Type;
            ITest test = job.Tests.FirstOrDefault(t => t.ObjectUniqueIdentifier == testUniqueId);
            if (test == null)
            {
                return;
            }

            TestVerdict existVerdict = test.Verdict;
            TestVerdict verdict = TestVerdict.None;
            if (parameter != null)
            {
                // The parameter must be a boxed TestVerdict; any other non-null object makes this
                // unboxing cast throw InvalidCastException.
                verdict = (TestVerdict)parameter;
            }
            else
            {
                // For the 1st time of Generic Task, Only show `ON` or `PASS` based on the Exist verdict
                verdict = GetGenericTaskVerdict(testType, existVerdict);
            }

            // Execute returns before the update finishes. The background work uses the item and
            // manager passed here, even if Initialize is called again in the meantime.
            UpdateTestVerdict(_testItem, _jobManager, verdict);
        }

        private void UpdateTestVerdict(TestItemViewModel testItem, IJobManager jobManager, TestVerdict testVerdict)
        {
            TaskRunner.Current.RunNotOnUiThread(() =>
            {
                ITestOperations testOperations = jobManager.GetTestOperationsFor(testItem.TestObjectUniqueIdentifier);
                if (testOperations == null)
                {
                    return;
                }

                // Geolocation and verdict are both written inside one synchronization context on
                // the same test operations, with geolocation first.
                using (new TestSynchronizationContextAsync(testOperations))
                {
                    testOperations.UpdateGeolocation(_geolocation);
                    bool succcess = testOperations.UpdateTestVerdict(testVerdict);
                    if (succcess)
                    {
                        // Only a successful update changes the item's verdict, so a rejected
                        // update leaves the item with its old verdict.
                        testItem.Verdict = testVerdict;
                    }
                }
            });
        }

        private TestVerdict GetGenericTaskVerdict(string testType, TestVerdict verdict)
        {
            if (TestCategories.IsTwoStateTaskTestCategory(testType))
            {
                // Two-state tasks toggle: None becomes Success, and any other verdict, including
                // Failed or NotTight, becomes None.
                return verdict == TestVerdict.None ? TestVerdict.Success : TestVerdict.None;
            }

            if (TestCategories.IsThreeStateTaskTestCategory(testType))
            {
                return GetThreeStateTaskVerdict(verdict);
            }

            if (TestCategories.IsFourStateTaskTestCategory(testType))
            {
                return GetFourStateTaskVerdict(verdict);
            }

            // A category that matches none of the state counts keeps its existing verdict, so the
            // update sends that same verdict again.
            return verdict;
        }

        private TestVerdict GetThreeStateTaskVerdict(TestVerdict verdict)
        {
            switch (verdict)
            {
                case TestVerdict.None:
                    // `PASS` -> `TGHT`
                    verdict = TestVerdict.NotTight;
                    break;
                case TestVerdict.Failed:
                    // `GHT` -> `PASS`
                    verdict = TestVerdict.None;
                    break;
                case TestVerdict.NotTight:
                    // `TGHT` -> `GHT`
                    verdict = TestVerdict.Failed;
                    break;
            }

            // Success has no case, so a three-state task that holds Success keeps it; the other
            // verdicts cycle None, NotTight, Failed, None.
            return verdict;
        }

        private TestVerdict GetFourStateTaskVerdict(TestVerdict verdict)
        {
            // Cycles None, NotTight, Failed, Success and back to None; for example, a task at
            // Failed moves to Success on the next execute. Any other verdict is returned
            // unchanged.
            switch (verdict)
            {
                case TestVerdict.None:
                    verdict = TestVerdict.NotTight;
                    break;
                case TestVerdict.Failed:
                    verdict = TestVerdict.Success;
                    break;
                case TestVerdict.NotTight:
                    verdict = TestVerdict.Failed;
                    break;
                case TestVerdict.Success:
                    verdict = TestVerdict.None;
                    break;
            }

            return verdict;
        }
    }
}
