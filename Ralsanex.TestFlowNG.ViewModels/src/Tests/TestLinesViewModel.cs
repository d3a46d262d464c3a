/*
 * Exposes the test rows to a recycling list view. The IRecycleView calls that get, add and remove
 * rows go straight to the TestLinesOnDemandList the registry keeps, while Items is the array taken
 * from that list at construction.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Common;

namespace Ralsanex.TestFlowNG.ViewModels.Tests
{
    public class TestLinesViewModel : BaseViewModel, IRecycleView
    {
        public static readonly string PropertyItems = "Items";

        private TestLinesOnDemandList _testLinesOnDemand;
        private TestLineViewModel[] _items;

        public TestLineViewModel[] Items
        {
            get
            {
                return _items;
            }
            private set
            {
                this.ChangeProperty(PropertyItems, value, ref this._items);
            }
        }

        public TestLinesViewModel(TestLinesOnDemandList testLinesOnDemand)
        {
            _testLinesOnDemand = testLinesOnDemand;
            // Items is read once here and never reassigned, so this class raises no further Items
            // change notification.
            Items = _testLinesOnDemand.Items;
        }

        public object GetItem(int index)
        {
            return _testLinesOnDemand.GetItem(index);
        }

        public object AddItem(int index)
        {
            // Returns whatever the on-demand list creates for that index, typed as object for the
            // recycling interface.
            return _testLinesOnDemand.AddItem(index);
        }

        public void RemoveItem(int index)
        {
            _testLinesOnDemand.RemoveItem(index);
        }
    }
}
