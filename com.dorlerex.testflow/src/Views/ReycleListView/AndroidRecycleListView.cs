using Android.Content;
using Android.Graphics;
using Android.Views;

using AndroidX.RecyclerView.Widget;

using Xamarin.Forms;

using Xamarin.Forms.Platform.Android;

namespace Ralsanex.TestFlowNGMobile.App.Views.ReycleListView
{
  /// <summary>
  /// Android recycle list view.
  /// Contains the necessary methods for the Android implementation.
  /// </summary>
  public class AndroidRecycleListView : RecyclerView
  {
    /// <summary>
    /// Dataset for the RecyclerView.
    /// </summary>
    private readonly RecycleListViewAdapter _dataSource;

    /// <summary>
    /// Constructor for the AndroidRecycleListView.
    /// </summary>
    public AndroidRecycleListView(RecycleListViewAdapter dataSource, Context context) : base(context)
    {
      _dataSource = dataSource;
      // A vertical linear layout; HasFixedSize assumes item changes never change the list's own
      // size.
      SetLayoutManager(new LinearLayoutManager(context));
      SetAdapter(dataSource);
      HasFixedSize = true;
      AddItemDecoration(new DividerItemDecoration());
    }

    /// <summary>
    /// Reload the RecyclerView.
    /// </summary>
    public void ReloadData()
    {
      // NotifyDataSetChanged must run on the UI thread, so callers on any thread are marshalled
      // there.
      Device.BeginInvokeOnMainThread(() => GetAdapter()?.NotifyDataSetChanged());
    }

    /// <summary>
    /// Update the adapter with new data.
    /// </summary>
    public void UpdateAdapter(RecycleListViewAdapter adapter)
    {
      // Only swaps what is shown; ReloadData notifies whichever adapter is currently set.
      SetAdapter(adapter);
    }

    /// <summary>
    /// Nested class for drawing separators between list items.
    /// </summary>
    private class DividerItemDecoration : ItemDecoration
    {
      /// <summary>
      /// Pixel gap reserved below every item, including the last, giving room for the separator.
      /// </summary>
      private readonly int verticalSpaceHeight = 6;

      public override void GetItemOffsets(global::Android.Graphics.Rect outRect, global::Android.Views.View view, RecyclerView parent, State state)
      {
        outRect.Bottom = verticalSpaceHeight;
      }

      /// <summary>
      /// Set custom style attributes for the separators drawn. 
      /// </summary>
      public override void OnDraw(Canvas c, RecyclerView parent, State state)
      {
        // A new paint is created and disposed on every draw pass.
        using (Paint separatorPaint = new Paint())
        {
          separatorPaint.Color = Xamarin.Forms.Color.LightGray.ToAndroid();
          separatorPaint.StrokeWidth = 1;

          for (int i = 0, j = parent.ChildCount; i < j; i++)
          {
            global::Android.Views.View childView = parent.GetChildAt(i);
            // Drawn one pixel above each child's bottom edge so the 1-pixel line stays inside the
            // child's bounds, from x 0 to the child's right edge.
            c.DrawLine(0, childView.Bottom - 1, childView.Right, childView.Bottom - 1, separatorPaint);
          }
        }
        base.OnDraw(c, parent, state);
      }
    }
  }
}
