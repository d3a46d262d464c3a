/*
 * Keeps a fixed-size array of slots whose items are only built on request: AddItem fills an empty
 * slot through the subclass's CreateItem and caches the result. RemoveItem empties a slot so that
 * the next AddItem rebuilds it. The slot count is set once in the constructor and never changes.
 */
using System.Collections.Generic;

namespace Ralsanex.TestFlowNG.ViewModels.Tests
{
    public abstract class LoadOnDemandList<TItem>
    {
        public TItem[] Items { get; private set; }

        protected abstract TItem CreateItem(int index);

        protected LoadOnDemandList(int listCount)
        {
            Items = new TItem[listCount];
        }

        /// <summary>
        /// Returns the cached slot without creating anything; an index outside the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public TItem GetItem(int index)
        {
            return Items[index];
        }

        public void RemoveItem(int index)
        {
            if (index >= Items.Length || index < 0)
                return;

            Items[index] = default(TItem);
        }

        /// <summary>
        /// Returns null/default for out-of-range indexes, returns an already cached item unchanged,
        /// and otherwise creates, stores and returns a new one.
        /// </summary>
        public virtual TItem AddItem(int index)
        {
            if (index < 0 || index >= Items.Length)
                return default(TItem);

            var item = Items[index];
            if (item != null)
                return item;

            var createItem = CreateItem(index);
            Items[index] = createItem;
            return createItem;
        }

        public int Count { get { return Items.Length; } }

        /// <summary>
        /// Uses the default equality comparer; for reference types, searching for null finds the
        /// first empty slot. Returns -1 when nothing matches.
        /// </summary>
        public int IndexOf(TItem item)
        {
            for (var i = 0; i < Items.Length; i++)
            {
                if (EqualityComparer<TItem>.Default.Equals(Items[i], item))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
