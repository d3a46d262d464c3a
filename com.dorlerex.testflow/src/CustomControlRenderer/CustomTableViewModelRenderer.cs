/*
 * Restyles the rows Xamarin.Forms builds for a TableView on Android. After the base adapter
 * creates a row, a plain text cell gets a black title when a detail is shown, and its separator is
 * made transparent.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Ralsanex.Mvvm;
using Xamarin.Forms.Platform.Android;
using TableView = Xamarin.Forms.TableView;

namespace Ralsanex.TestFlowNGMobile.App.CustomControlRenderer
{
    public class CustomTableViewModelRenderer : TableViewModelRenderer
    {
        public CustomTableViewModelRenderer(Context context, global::Android.Widget.ListView listView, TableView view)
            : base(context,listView,view)
        {

        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View viewForMap = base.GetView(position, convertView, parent);
            var cell = GetCellForPosition(position);

            // Exact type match: only plain TextCell rows are restyled, while subclasses and other
            // cells keep the base view.
            if (cell.GetType() != typeof(Xamarin.Forms.TextCell))
                return viewForMap;
            
            var rowLayout = (global::Android.Widget.LinearLayout) viewForMap;
            rowLayout.ShowDividers = global::Android.Widget.ShowDividers.Beginning;
            // Row child 0 holds a layout whose child 1 holds the title (index 0) and the detail
            // (index 1). These casts throw if the base layout differs.
            var textView =
                (global::Android.Widget.TextView) ((global::Android.Widget.LinearLayout) ((global::Android.Widget.LinearLayout) rowLayout.GetChildAt(0))
                                           .GetChildAt(1)).GetChildAt(0);

            var detailTextView = (global::Android.Widget.TextView)((global::Android.Widget.LinearLayout)((global::Android.Widget.LinearLayout)rowLayout.GetChildAt(0))
                       .GetChildAt(1)).GetChildAt(1);

            // An empty or missing detail leaves the title color as the base renderer set it.
            if (detailTextView != null)
                if (!string.IsNullOrEmpty(detailTextView.Text))
                {
                    textView.SetTextColor(Color.Black);

                }
            
            // Row child 1 is taken to be the separator.
            var separator = rowLayout.GetChildAt(1);
            separator.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
            return viewForMap;
        }
    }
}
