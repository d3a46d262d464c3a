/*
 * Builds a lazily filled list of test line rows with one slot per test identifier, where each row
 * is made by the registry from the whole identifier list plus the identifier at that slot. The
 * constructor adds only the leading rows.
 */
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNG.ViewModels.Tests
{
    public class TestLinesOnDemandList : LoadOnDemandList<TestLineViewModel>
    {
        private readonly IList<ITestIdentifier> _testIdentifiers;
        private readonly TestItemsRegistry _registry;

        /// <summary>
        /// The first min(count, 20) rows are created straight away, so 50 identifiers give 20
        /// loaded rows and 30 empty slots.
        /// </summary>
        public TestLinesOnDemandList(IList<ITestIdentifier> testIdentifiers, TestItemsRegistry registry) 
            : base(testIdentifiers.Count)
        {
            // CreateItem reads both fields, so they are set before the loop below adds any row.
            _testIdentifiers = testIdentifiers;
            _registry = registry;

            var total = Items.Length;
            var loadFirstItems = total < 20 ? total : 20;

            for (var i = 0; i < loadFirstItems; i++)
            {
                AddItem(i);
            }
        }

        protected override TestLineViewModel CreateItem(int index)
        {
            // ElementAt on an IList uses its indexer, so an index past the end throws instead of
            // returning null.
            return _registry.CreateTestLineViewModel(_testIdentifiers, _testIdentifiers.ElementAt(index));
        }
    }
}
