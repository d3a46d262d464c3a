// Stand-in for Android.Views and Android.Widget of Mono.Android: a native view tree (views, groups, text views,
// buttons, lists, toasts) that is kept in memory; the host shows the Xamarin.Forms tree, not these views.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Center = 17,
    }

    public class View : Java.Lang.Object
    {
        IOnClickListener clickListener;
        IOnLongClickListener longClickListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public bool Clickable { get; set; }

        public bool LongClickable { get; set; }

        public Drawable Background { get; set; }

        public Color BackgroundColor { get; private set; }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }

        public void SetBackgroundColor(Color color) => BackgroundColor = color;

        public void SetOnClickListener(IOnClickListener listener)
        {
            clickListener = listener;
            Clickable = true;
        }

        public void SetOnLongClickListener(IOnLongClickListener listener)
        {
            longClickListener = listener;
            LongClickable = true;
        }

        public bool PerformClick()
        {
            clickListener?.OnClick(this);
            return clickListener != null;
        }

        public bool PerformLongClick() => longClickListener?.OnLongClick(this) ?? false;

        public bool PostDelayed(Action action, long delayMillis) =>
            new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(action, delayMillis);

        /// <summary>
        /// Only stores the bounds; unlike Android, no OnLayout or OnSizeChanged follows.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
        }

        /// <summary>
        /// Draws nothing in this stub, not even the background, which Android's Draw paints.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        /// <summary>
        /// Unlike Android, which throws when the child already has a parent, this stub adds any
        /// view, even one already held by another group.
        /// </summary>
        public void AddView(View child) => children.Add(child);

        public void RemoveView(View view) => children.Remove(view);

        public void RemoveAllViews() => children.Clear();

        public override void Draw(Canvas canvas)
        {
            foreach (var child in children)
                child.Draw(canvas);
        }
    }
}

namespace Android.Views.InputMethods
{
    /// <summary>The soft keyboard; there is none here.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
    }
}

namespace Android.Text
{
    public static class TextUtils
    {
        public enum TruncateAt
        {
            Start,
            Middle,
            End,
        }
    }
}

namespace Android.Interpolators
{
    /// <summary>Animation interpolators; nothing of them is called.</summary>
    public class LinearInterpolator : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    [Flags]
    public enum ShowDividers
    {
        None = 0,
        Beginning = 1,
        Middle = 2,
        End = 4,
    }

    /// <summary>A short message at the bottom of the screen; the host prints it once.</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Context and duration are ignored; Show only records the text for HostDevice.TakeToasts
        /// instead of displaying it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => HostDevice.AddToast(text);
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public ShowDividers ShowDividers { get; set; }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public Color TextColor { get; private set; }

        public Color HintTextColor { get; private set; }

        public GravityFlags Gravity { get; set; }

        public Android.Text.TextUtils.TruncateAt Ellipsize { get; set; }

        public int MaxLines { get; private set; } = int.MaxValue;

        public Typeface Typeface { get; private set; }

        public TypefaceStyle TypefaceStyle { get; private set; }

        public void SetTextColor(Color color) => TextColor = color;

        public void SetHintTextColor(Color color) => HintTextColor = color;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        /// <summary>
        /// Only MaxLines changes here, where Android also switches horizontal scrolling and a
        /// single-line transformation.
        /// </summary>
        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;

        public void SetTypeface(Typeface typeface, TypefaceStyle style)
        {
            Typeface = typeface;
            TypefaceStyle = style;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }
    }

    public interface IListAdapter
    {
        int Count { get; }

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public class ListView : ViewGroup
    {
        IListAdapter adapter;

        public ListView(Context context) : base(context)
        {
            Divider = new ColorDrawable(Color.LightGray);
        }

        public Drawable Divider { get; set; }

        public int DividerHeight { get; set; } = 1;

        public bool HeaderDividersEnabled { get; private set; } = true;

        /// <summary>Setting the adapter lays out its rows as the children of the list.</summary>
        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                // Unlike Android, which makes only the visible rows during layout, reuses old
                // views and follows later changes to the adapter, this stub builds a view for
                // every row at once, always with a null convertView, and later changes to the data
                // are not shown.
                adapter = value;
                RemoveAllViews();
                for (int i = 0; adapter != null && i < adapter.Count; i++)
                    AddView(adapter.GetView(i, null, this));
            }
        }

        public void SetHeaderDividersEnabled(bool headerDividersEnabled) => HeaderDividersEnabled = headerDividersEnabled;
    }
}
