// Stand-in for the AndroidX packages (Core, RecyclerView) the project calls: permission checks (all granted),
// the file provider's content URIs, and a recycler view that binds its adapter's items into holders.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Nothing was ever refused here, so no rationale is due.</summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => activity.CheckSelfPermission(permission) != Android.Content.PM.Permission.Granted;
    }
}

namespace AndroidX.Core.Content
{
    public static class PermissionChecker
    {
        public const int PermissionGranted = 0;
        public const int PermissionDenied = -1;

        public static int CheckSelfPermission(Context context, string permission) => (int)context.CheckSelfPermission(permission);
    }

    public static class FileProvider
    {
        /// <summary>A content URI under the authority for a file of the app.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.ForFile(authority, file.AbsolutePath);
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        Adapter adapter;

        public RecyclerView(Context context) : base(context)
        {
        }

        public bool HasFixedSize { get; set; }

        public LayoutManager GetLayoutManager() => layoutManager;

        LayoutManager layoutManager;

        public void SetLayoutManager(LayoutManager layout) => layoutManager = layout;

        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);

        public Adapter GetAdapter() => adapter;

        /// <summary>The previous adapter's holders are detached from it; the new adapter's items are bound.</summary>
        public void SetAdapter(Adapter adapter)
        {
            Detach();
            if (this.adapter != null)
                this.adapter.Attached = null;
            this.adapter = adapter;
            if (adapter != null)
                adapter.Attached = this;
            Bind();
        }

        void Rebind()
        {
            Detach();
            Bind();
        }

        void Detach()
        {
            foreach (var holder in holders)
                adapter?.OnViewDetachedFromWindow(holder);
            RemoveAllViews();
            holders.Clear();
        }

        /// <summary>Creates one holder per item and binds it.</summary>
        void Bind()
        {
            // Unlike AndroidX, which binds only visible items and recycles holders, this stub
            // creates a holder for every item, always with view type 0, even without a layout
            // manager.
            for (int position = 0; adapter != null && position < adapter.ItemCount; position++)
            {
                var holder = adapter.OnCreateViewHolder(this, 0);
                holder.LayoutPosition = position;
                adapter.OnBindViewHolder(holder, position);
                holders.Add(holder);
                AddView(holder.ItemView);
            }
        }

        readonly List<ViewHolder> holders = new List<ViewHolder>();

        public override void Draw(Canvas canvas)
        {
            foreach (var decoration in decorations)
                decoration.OnDraw(canvas, this, new State());
            base.Draw(canvas);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Attached;

            public abstract int ItemCount { get; }

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder)
            {
            }

            public void NotifyDataSetChanged() => Attached?.Rebind();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }

            public int LayoutPosition { get; internal set; }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state)
            {
            }

            public virtual void OnDraw(Canvas c, RecyclerView parent, State state)
            {
            }
        }

        public class State : Java.Lang.Object
        {
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }
    }
}
