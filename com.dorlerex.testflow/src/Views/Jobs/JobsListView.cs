/*
 * List of jobs bound to the view model's Jobs collection, using one TCell per item with uneven row
 * heights. Whenever ItemsSource changes it moves its CollectionChanged subscription to the new
 * collection, if that collection raises such events, and scrolls each newly added job into view.
 */
using System;
using System.Collections.Specialized;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Jobs
{
    internal class JobsListView<TCell> : ListView where TCell : JobCellBase
    {
        /// <summary>
        /// Collection currently subscribed to, kept so the handler can be removed when ItemsSource
        /// is replaced or cleared.
        /// </summary>
        private INotifyCollectionChanged previousJobsCollection;

        public JobsListView()
        {
            HasUnevenRows = true;
            SeparatorColor = Color.LightGray;
            SetBinding(ItemsSourceProperty, new Binding(JobsViewModel.PropertyJobs, BindingMode.Default));
            ItemTemplate = new DataTemplate(typeof(TCell));
            BackgroundColor = Color.White;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "ItemsSource")
            {
                if (previousJobsCollection != null)
                {
                    previousJobsCollection.CollectionChanged -= OnJobsCollectionChanged;
                    previousJobsCollection = null;
                }

                // Collections that raise no change events are shown but never subscribed to,
                // leaving the field null.
                if (ItemsSource is INotifyCollectionChanged jobsCollection)
                {
                    previousJobsCollection = jobsCollection;
                    jobsCollection.CollectionChanged += OnJobsCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Only Add actions scroll; removals, moves, replacements and resets are ignored.
        /// </summary>
        private void OnJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var newItem in e.NewItems)
                {
                    ScrollTo(newItem, ScrollToPosition.MakeVisible, true);
                }
            }
        }
    }
}
