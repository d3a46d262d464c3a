/*
 * ObservableCollection that adds, inserts or removes many items while raising one notification
 * instead of one per item. The bulk paths write straight to the protected Items list, which raises
 * nothing, and RaiseChangedEvents then announces Count, the indexer and a Reset. A batch of
 * exactly one item goes through the normal Add, Insert or Remove, so listeners get a precise
 * single-item event. An empty batch raises nothing, except in ClearAndAddRange.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public sealed class RangeObservableCollection<TItem> : ObservableCollection<TItem>
    {
        #region Constructors
   
        public RangeObservableCollection() { }
        public RangeObservableCollection(IEnumerable<TItem> items) : base(items) { }
        #endregion
        #region AddRange
       
        public void AddRange(IEnumerable<TItem> items)
        {
            // CheckReentrancy throws if a CollectionChanged handler tries to change the collection
            // while an event is still being delivered to several handlers.
            CheckReentrancy();

            // Count() enumerates the sequence, and InternalAddRange enumerates it again, so a lazy
            // sequence is evaluated twice.
            var itemsCount = items.Count();

            if (itemsCount > 1)
            {
                InternalAddRange(items);
                RaiseChangedEvents();
            }
            else if (itemsCount == 1)
                Add(items.Single());
        }
        #endregion        
        #region InsertRange
        
        /// <summary>
        /// Items go in at index, index+1 and so on, keeping their order; for example, inserting [x,
        /// y] at 1 into [a, b] gives [a, x, y, b].
        /// </summary>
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
                Insert(index, items.Single());
        }

        #endregion
        #region RemoveRange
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
                Remove(items.Single());
        }

        #endregion        
        #region ClearAndAddRange

        /// <summary>
        /// Runs even when items is empty, so clearing always raises a Reset.
        /// </summary>
        public void ClearAndAddRange(IEnumerable<TItem> items)
        {
            CheckReentrancy();

            //clear
            Items.Clear();

            //add range
            InternalAddRange(items);
            RaiseChangedEvents();
        }

        #endregion

        #region InternalAddRange

        private void InternalAddRange(IEnumerable<TItem> items)
        {
            foreach (var item in items)
            {
                Items.Add(item);
            }
        }
        #endregion internaladdRange
        #region InternalInsertRange

        private void InternalInsertRange(IEnumerable<TItem> items, int index)
        {
            foreach (var item in items)
            {
                Items.Insert(index++, item);
            }
        }

        #endregion internalinsertRange
        #region InternalRemoveRange
        /// <summary>
        /// Items.Remove drops only the first equal occurrence, and items that are not present are
        /// skipped without error.
        /// </summary>
        private void InternalRemoveRange(IEnumerable<TItem> items)
        {
            foreach (var item in items)
            {
                Items.Remove(item);
            }
        }
        #endregion internalremoveRnage
        #region RaiseChanged
     
        private void RaiseChangedEvents()
        {
            OnPropertyChanged(nameof(Count));
            // "Item[]" is the property name that bindings watch for changes to the indexer.
            OnPropertyChanged("Item[]");
            // Reset is used because the change spans many items; listeners must reread the whole
            // collection.
            OnCollectionChanged(
              new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        #endregion raisechanged
        #region OnPropertyChanged
     
        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        #endregion onpropertyChanged
    }
}
