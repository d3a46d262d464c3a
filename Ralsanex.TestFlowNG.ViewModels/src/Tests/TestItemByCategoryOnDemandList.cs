/*
 * Supplies test item view models for one category on demand. The slot count equals the number of
 * tests. New items are built by the registry from the ITest whose identifier matches a test
 * identifier, and CreateItem and SearchNextAvailableIndex walk forward past identifiers that have
 * no matching test. Lookups by test or guid map to a slot through the test's position in the test
 * list. The directional AddItem first reuses any already built neighbour before creating a new
 * one.
 */
using System;
using System.Collections.Generic;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNG.ViewModels.Tests
{
    public class TestItemByCategoryOnDemandList : LoadOnDemandList<TestItemViewModel>
    {
        private readonly TestItemsRegistry _registry;

        private readonly IList<ITestIdentifier> _testIdentifiers;
        private readonly List<ITest> _tests;

        public Guid CategoryId { get; private set; }

        public TestItemByCategoryOnDemandList(IList<ITestIdentifier> testIdentifiers, List<ITest> tests, Guid categoryId, TestItemsRegistry registry)
            : base(tests.Count)
        {
            _testIdentifiers = testIdentifiers;
            _tests = tests;
            CategoryId = categoryId;
            _registry = registry;
        }

        /// <summary>
        /// Recurses to the next identifier when the current one matches no test, and returns null
        /// once IndexIsValid fails. For example, if identifier 3 has no test but identifier 4 does,
        /// CreateItem(3) returns the item built for identifier 4.
        /// </summary>
        protected override TestItemViewModel CreateItem(int index)
        {
            if (!IndexIsValid(index))
                return null;

            var identifier = _testIdentifiers[index];

            foreach (var test in _tests)
            {
                if (identifier.ObjectUniqueIdentifier == test.TestIdentifier)
                    return _registry.CreateTestItemViewModel(this, test);
            }

            return CreateItem(index + 1);
        }

        /// <summary>
        /// Returns null for a null test; otherwise returns whatever is cached at the test's
        /// position, which may be null if it was never built.
        /// </summary>
        public TestItemViewModel GetItem(ITest test)
        {
            if (test == null)
                return null;

            var index = GetIndex(test);

            return Items[index];
        }

        public TestItemViewModel GetItem(Guid testGuid)
        {
            if (testGuid == Guid.Empty)
                return null;

            var index = GetIndex(testGuid);

            return Items[index];
        }

        /// <summary>
        /// Returns the cached item at index if there is one. Otherwise it scans forward when
        /// direction is 1, and backward for any other value, returning the first cached item it
        /// finds. Example: 5 slots, index 2, direction 1, only slot 4 built → slot 4's item. If the
        /// scan finds nothing, it creates an item at the next index that has a matching test; a
        /// search result of -1 makes the base AddItem return null.
        /// </summary>
        public TestItemViewModel AddItem(int index, int direction)
        {
            var testItem = Items[index];

            if (testItem != null)
                return testItem;

            var nextIndex = index;

            while (nextIndex < Items.Length && nextIndex >= 0)
            {
                testItem = Items[nextIndex];
                if (testItem != null)
                    return testItem;

                if (direction == 1)
                    nextIndex++;
                else
                    nextIndex--;
            }

            index = SearchNextAvailableIndex(index);

            return AddItem(index);
        }

        /// <summary>
        /// Walks forward from index to the first identifier that has a matching test, and returns
        /// -1 when it runs past the valid range.
        /// </summary>
        private int SearchNextAvailableIndex(int index)
        {
            if (!IndexIsValid(index))
                return -1;

            var identifier = _testIdentifiers[index];

            foreach (var test in _tests)
            {
                if (identifier.ObjectUniqueIdentifier == test.TestIdentifier)
                    return index;
            }

            index++;

            return SearchNextAvailableIndex(index);
        }

        /// <summary>
        /// Stores an externally built item in the slot of its test's position, overwriting whatever
        /// was there.
        /// </summary>
        public void AddItem(TestItemViewModel item)
        {
            var index = GetIndex(item.Test);
            Items[index] = item;
        }

        private int GetIndex(ITest test)
        {
            return GetIndex(test.TestIdentifier);
        }

        /// <summary>
        /// Position in the test list of the test with this identifier, or -1 when no test matches.
        /// </summary>
        private int GetIndex(Guid test)
        {
            var index = 0;
            foreach (var t in _tests)
            {
                if (t.TestIdentifier == test)
                    return index;

                index++;
            }

            return -1;
        }

        /// <summary>
        /// Valid means below the identifier count and at most the test count.
        /// </summary>
        private bool IndexIsValid(int index)
        {
            return index <= _tests.Count && index < _testIdentifiers.Count;
        }
    }
}
