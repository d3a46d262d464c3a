/*
 * Base for commands that step from a current test to the next or previous test in a category's
 * on-demand list and push it into the test extension. Initialize supplies the list and finds the
 * current test by id, and the command cannot run until then. CanExecuteInternal and
 * ExecuteInternal both get the target through GetNeighbour, and SetCanExecuteOverride can disable
 * the command on its own.
 */
using System;
using Ralsanex.TestFlowNG.ViewModels.Tests;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Moves from the current test to the neighbour in the given direction of the category's
    /// on-demand list; disabled at the ends of the list and while the override is off.
    /// </summary>
    public abstract class GoToTestCommand : ExecutingDelegateCommand
    {
        private readonly ApplicationStates _appStates;
        /// <summary>
        /// Signed step added to the current index: 1 for next, -1 for previous.
        /// </summary>
        private readonly int _direction;
        private TestItemByCategoryOnDemandList _tests;
        private bool _canExecuteOverride = true;

        protected GoToTestCommand(ApplicationStates appStates, int direction)
        {
            _appStates = appStates;
            _direction = direction;
        }

        public TestItemViewModel CurrentTest { get; private set; }

        public void Initialize(Guid testId, TestItemByCategoryOnDemandList tests)
        {
            _tests = tests;
            CurrentTest = tests.GetItem(testId);
            // Raised so bound controls re-query CanExecute once the list and current test change.
            RaiseCanExecuteChanged();
        }

        public void SetCanExecuteOverride(bool canExecute)
        {
            _canExecuteOverride = canExecute;
            RaiseCanExecuteChanged();
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return _canExecuteOverride && GetNeighbour() != null;
        }

        protected override void ExecuteInternal(object parameter)
        {
            var test = GetNeighbour();
            if (test != null)
            {
                _appStates.PushInJobExtension(test);
            }
        }

        private TestItemViewModel GetNeighbour()
        {
            if (_tests == null || CurrentTest == null)
                return null;

            // With the current test at index 0 and direction -1, the target is -1, which is out of
            // range, so null is returned and the command is disabled.
            var index = _tests.IndexOf(CurrentTest) + _direction;
            if (index < 0 || index >= _tests.Count)
                return null;

            // The neighbour comes from the list's AddItem with the index and direction, not from
            // an indexer lookup.
            return _tests.AddItem(index, _direction);
        }
    }
}
