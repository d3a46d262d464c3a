/*
 * Grid base for a single row of equally wide category cells. Refresh disposes and removes the old
 * cells, builds one star column per category, then asks the subclass for each cell's view, in
 * column order.
 */
using System;
using System.Linq;
using Ralsanex.TestFlowNGMobile.App.Services;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    abstract class TestLineViewBase : Grid
    {
        protected readonly ViewFactory ViewFactory;

        protected TestLineViewBase(ViewFactory viewFactory)
        {
            ViewFactory = viewFactory;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            ColumnSpacing = 4;
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto }
            };
        }

        protected void Refresh(int categoriesCount)
        {
            // Every child must implement IDisposable, or Cast throws InvalidCastException.
            // Children are disposed before Clear drops them.
            foreach (var d in Children.Cast<IDisposable>())
            {
                d.Dispose();
            }
            Children.Clear();
            // A count of zero or less leaves an empty grid, and the earlier ColumnDefinitions stay
            // in place.
            if (categoriesCount <= 0)
                return;
            var columnDefinitions = new ColumnDefinitionCollection();
            for (var i = 0; i < categoriesCount; i++)
            {
                // Star widths share the space equally; with 4 categories each column gets a
                // quarter of the width left after three gaps of 4.
                columnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
            ColumnDefinitions = columnDefinitions;
            for (var i = 0; i < categoriesCount; i++)
            {
                var v = GetViewForCategory(i);
                // Places the cell in column i of the single row 0.
                Children.Add(v, i, 0);    
            }
        }

        protected abstract View GetViewForCategory(int categoryIndex);
        
    }
}
