/*
 * ObservableCollection that adds, inserts or removes many items with one notification. One-item
 * calls use the normal single-item methods, so listeners get a precise change event. Larger
 * batches edit the underlying Items list directly, which raises nothing, and then
 * RaiseChangedEvents sends Count and indexer property changes plus a single Reset. Each batch
 * method calls CheckReentrancy first, so it fails from inside a CollectionChanged handler in the
 * same cases as a normal edit.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Ralsanex.TestFlow.Plugin.Opm.Extensions
{
    public sealed class RangeObservableCollection<TItem> : ObservableCollection<TItem>
    {
        internal RangeObservableCollection()
        {
        }

        public RangeObservableCollection(IEnumerable<TItem> items) : base(items)
        {
        }

        public void AddRange(IEnumerable<TItem> items)
        {
            CheckReentrancy();

            // Count() enumerates the sequence and the add enumerates it again. A lazily generated
            // sequence therefore runs twice and must yield the same items both times.
            var itemsCount = items.Count();
            switch (itemsCount)
            {
                case 0:
                    return;

                case 1:
                    Add(items.Single());
                    break;

                default:
                    InternalAddRange(items);
                    RaiseChangedEvents();
                    break;
            }
        }

        public void InsertRange(IReadOnlyList<TItem> items, int index)
        {
            CheckReentrancy();

            var itemsCount = items.Count;
            switch (itemsCount)
            {
                case 0:
                    return;

                case 1:
                    Insert(index, items.Single());
                    break;

                default:
                    InternalInsertRange(items, index);
                    RaiseChangedEvents();
                    break;
            }
        }

        public void RemoveRange(IEnumerable<TItem> items)
        {
            CheckReentrancy();

            var itemsCount = items.Count();
            switch (itemsCount)
            {
                case 0:
                    return;

                case 1:
                    Remove(items.Single());
                    break;

                default:
                    // Items not in the collection are skipped by Remove, yet a Reset is still
                    // raised whenever two or more were passed.
                    InternalRemoveRange(items);
                    RaiseChangedEvents();
                    break;
            }
        }

        /// <summary>
        /// Always raises Reset, even for an empty items sequence, because the list has already been
        /// cleared.
        /// </summary>
        public void ClearAndAddRange(IEnumerable<TItem> items)
        {
            CheckReentrancy();
            
            Items.Clear();
            InternalAddRange(items);
            RaiseChangedEvents();
        }

        private void InternalAddRange(IEnumerable<TItem> items)
        {
            foreach (var item in items)
            {
                Items.Add(item);
            }
        }

        private void InternalInsertRange(IEnumerable<TItem> items, int index)
        {
            foreach (var item in items)
            {
                // The index advances after each insert so the batch keeps its order: inserting [a,
                // b] at 2 into [x, y, z] gives [x, y, a, b, z]. An index past Count throws from
                // Items.Insert.
                Items.Insert(index++, item);
            }
        }

        private void InternalRemoveRange(IEnumerable<TItem> items)
        {
            foreach (var item in items)
            {
                Items.Remove(item);
            }
        }

        private void RaiseChangedEvents()
        {
            // Count and Item[] are the property names that bindings watch on a collection, and
            // Reset tells listeners to reread the whole list.
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
