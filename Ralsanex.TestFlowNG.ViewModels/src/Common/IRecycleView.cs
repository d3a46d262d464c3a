/*
 * List contract giving index-based access to items, with Items exposed as TestLineViewModel rows.
 */
using Ralsanex.TestFlowNG.ViewModels.Tests;

namespace Ralsanex.TestFlowNG.ViewModels.Common
{
    public interface IRecycleView
    {
        object GetItem(int index);

        object AddItem(int index);

        void RemoveItem(int index);

        TestLineViewModel[] Items { get; }
    }
}
