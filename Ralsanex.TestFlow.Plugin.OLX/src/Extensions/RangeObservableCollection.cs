/*
 * An ObservableCollection that adds, inserts or removes many items with one notification. Items go
 * straight into the inner Items list, which raises nothing, and then Count, Item[] and a single
 * Reset collection change are announced. One-item calls use the ordinary per-item methods and
 * their precise events instead. Zero items do nothing, except in ClearAndAddRange, which always
 * resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public class RangeObservableCollection<TItem> : ObservableCollection<TItem>
    {
        public RangeObservableCollection()
        {
        }

        public RangeObservableCollection(IEnumerable<TItem> items) : base(items)
        {
        }

        public void AddRange(IEnumerable<TItem> items)
        {
            // CheckReentrancy throws if this is called from a CollectionChanged handler while
            // several handlers are attached.
            CheckReentrancy();

            // Count() enumerates the sequence once and adding enumerates it again, so a lazy query
            // runs twice.
            var itemsCount = items.Count();

            if (itemsCount > 1)
            {
                InternalAddRange(items);
                RaiseChangedEvents();
            }
            else if (itemsCount == 1)
            {
                Add(items.Single());
            }
        }

        public void InsertRange(IReadOnlyList<TItem> items, int index)
        {
            CheckReentrancy();

            var itemsCount = items.Count;

            if (itemsCount > 1)
            {
                InternalInsertRange(items, index);
                RaiseChangedEvents();
            }
            else if (itemsCount == 1)
            {
                Insert(index, items.Single());
            }
        }

        public void RemoveRange(IEnumerable<TItem> items)
        {
            CheckReentrancy();

            var itemsCount = items.Count();

            if (itemsCount > 1)
            {
                InternalRemoveRange(items);
                RaiseChangedEvents();
            }
            else if (itemsCount == 1)
            {
                Remove(items.Single());
            }
        }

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
                // The index advances so the items keep their order: inserting [a, b] at 1 into [x,
                // y] gives [x, a, b, y].
                Items.Insert(index++, item);
            }
        }

        private void InternalRemoveRange(IEnumerable<TItem> items)
        {
            foreach (var item in items)
            {
                // Removes only the first equal occurrence. Items not present are skipped, yet a
                // Reset is still raised afterwards.
                Items.Remove(item);
            }
        }

        private void RaiseChangedEvents()
        {
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged("Item[]");
            // Reset tells listeners to reread the whole list, since no single changed range is
            // reported.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
