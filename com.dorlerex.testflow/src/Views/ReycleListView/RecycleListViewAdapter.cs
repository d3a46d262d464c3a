/*
 * Feeds a RecyclerView with cells built from a Xamarin.Forms DataTemplate, fetching or creating
 * each row's view model through IRecycleView. A bind registers a cancellation source under the row
 * position. The view model is bound at once when it already exists; otherwise its creation is
 * queued on the UI thread. Detaching a row cancels any pending bind for that position and asks
 * IRecycleView to drop the item, so it is created again on the next bind.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.OS;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Xamarin.Forms;
using Android.Webkit;
using Action = System.Action;
using System;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;


namespace Ralsanex.TestFlowNGMobile.App.Views.ReycleListView
{
    /// <summary>
    /// The adapter class creates the ReclyclerView nativ control
    /// </summary>
    public class RecycleListViewAdapter : RecyclerView.Adapter
    {
        private readonly DataTemplate                         _itemsTemplate;
        /// <summary>
        /// Pending binds keyed by adapter position; an entry lives from the start of a bind until
        /// the bind completes or its view detaches.
        /// </summary>
        private readonly IDictionary<int, CancellationTokenSource> _cancellationTokensSources; 
        private readonly Xamarin.Forms.View                   _formsListView;
        private          IRecycleView                         _recycleView;

        public RecycleListViewAdapter(DataTemplate itemsTemplate, Xamarin.Forms.View formsView, IRecycleView recycleView)
        {
            _formsListView     = formsView;
            _itemsTemplate     = itemsTemplate;
            _recycleView       = recycleView;
            _cancellationTokensSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        }

        /// <summary>
        /// Zero rows when no IRecycleView is set.
        /// </summary>
        public override int ItemCount => _recycleView?.Items.Length ?? 0;
        
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // A bind already pending for this position is not started a second time.
            if (_cancellationTokensSources.ContainsKey(position))
                return;
            
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokensSources.Add(position, cancellationTokenSource);
            
            if (!(holder is RecycleViewHolder viewHolder))
                return;

            ValidateDataAtIndex(position, obj =>
            {
                // The callback may run later on the UI thread, after the row has detached and its
                // source was cancelled.
                if (cancellationTokenSource.Token.IsCancellationRequested)
                    return;

                viewHolder.BindContent(_itemsTemplate, obj, _formsListView);
                _cancellationTokensSources.Remove(position);
            }, cancellationTokenSource);
        }

        private TestFlowNG.ViewModels.Tests.TestLineViewModel GetTestLineViewModel(int index)
        {
            if (_recycleView.GetItem(index) is TestFlowNG.ViewModels.Tests.TestLineViewModel viewModel)
                return viewModel;
            
            return AddItem(index) as TestFlowNG.ViewModels.Tests.TestLineViewModel;
        }

        public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
        {
           
            if (!(holder is RecyclerView.ViewHolder viewHolder))
                return;

            int layoutPosition = viewHolder.LayoutPosition;
            
            // Cancelling before RemoveItem stops a queued creation from rebuilding and binding an
            // item for a row that is gone.
            _cancellationTokensSources.TryGetValue(layoutPosition, out CancellationTokenSource cancellationTokenSource);
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                _cancellationTokensSources.Remove(layoutPosition);
            }
            
            _recycleView.RemoveItem(layoutPosition);
            base.OnViewDetachedFromWindow(holder);
        }

        /// <summary>
        /// if there is no item in the list, objects will be cached by the getting ValidateDataAtIndex
        /// </summary>
        private void ValidateDataAtIndex(int index, Action<NotifierObject> callback, CancellationTokenSource token)
        {
            // An existing item is bound synchronously, on the caller's thread.
            if (_recycleView.GetItem(index) is NotifierObject viewModel)
            {
                callback(viewModel);
                return;
            }

            if (token.IsCancellationRequested)
                return;
            
            //create a new item
            TaskRunner.Current.RunOnUiThread(() =>
            {
                // Checked again because the row may detach between posting and running.
                if (token.IsCancellationRequested)
                    return;

                // The new item comes from IRecycleView.AddItem; a result that isn't a
                // NotifierObject reaches the callback as null.
                var item = AddItem(index) as NotifierObject;
                callback(item);
            });
        }

        private object AddItem(int position)
        {
            return _recycleView.AddItem(position);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // One holder type serves every row, and viewType is ignored.
            return new RecycleViewHolder(parent.Context);
        }
    }
}
