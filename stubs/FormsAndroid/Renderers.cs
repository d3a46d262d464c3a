// Stand-in for the renderer classes of Xamarin.Forms.Platform.Android that the app's renderers derive from or call:
// a renderer keeps its Forms element and a native control of the Android stand-in, made when the element is set.
// The host prints the Forms elements themselves, so nothing here draws.
using System;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Widget;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

// As in Forms' platform assembly: its own renderer draws a WebView that no app renderer is exported for.
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(Xamarin.Forms.Platform.Android.WebViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            if (self.IsDefault)
                return global::Android.Graphics.Color.Transparent;
            return global::Android.Graphics.Color.Argb((int)(self.A * 255), (int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255));
        }
    }

    /// <summary>A native view placed in a Forms layout.</summary>
    public class NativeViewWrapper : View
    {
        public NativeViewWrapper(AView nativeView)
        {
            NativeView = nativeView;
        }

        public AView NativeView { get; }
    }

    /// <summary>A renderer the platform makes for an element (NativeViews).</summary>
    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : AViewGroup, IVisualElementRenderer where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        public void SetElement(TView element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TView)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new EditText(Context));
                Control.Text = e.NewElement.SelectedIndex >= 0 ? e.NewElement.Items[e.NewElement.SelectedIndex] : e.NewElement.Title;
            }
            base.OnElementChanged(e);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Webkit.WebView(Context));
            base.OnElementChanged(e);
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        /// <summary>As Forms' renderer: the element's address is loaded into the native view.</summary>
        void Load()
        {
            if (Element?.Source is UrlWebViewSource source)
                Control.LoadUrl(source.Url);
        }
    }

    public class TableViewRenderer : ViewRenderer<TableView, global::Android.Widget.ListView>
    {
        public TableViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new global::Android.Widget.ListView(Context));
                Control.Adapter = new TableViewModelRenderer(Context, Control, e.NewElement);
            }
            base.OnElementChanged(e);
        }
    }

    /// <summary>The table's rows: for each section its title row, then its cells.</summary>
    public class TableViewModelRenderer : IListAdapter
    {
        readonly Context context;
        readonly TableView view;

        public TableViewModelRenderer(Context context, global::Android.Widget.ListView listView, TableView view)
        {
            this.context = context;
            this.view = view;
        }

        public int Count => view.Root.Sum(section => section.Count + 1);

        public virtual AView GetView(int position, AView convertView, AViewGroup parent)
        {
            var cell = GetCellForPosition(position);
            var row = new LinearLayout(context);
            row.AddView(cell == null ? new TextView(context) { Text = SectionAt(position).Title } : CellFactory.GetCell(cell, convertView, parent, context, view));
            row.AddView(new AView(context));
            return row;
        }

        /// <summary>The cell at a row, or null for a section title row.</summary>
        protected Cell GetCellForPosition(int position)
        {
            foreach (var section in view.Root)
            {
                if (position == 0)
                    return null;
                if (position <= section.Count)
                    return section[position - 1];
                position -= section.Count + 1;
            }
            throw new ArgumentOutOfRangeException(nameof(position));
        }

        TableSection SectionAt(int position)
        {
            foreach (var section in view.Root)
            {
                if (position <= section.Count)
                    return section;
                position -= section.Count + 1;
            }
            throw new ArgumentOutOfRangeException(nameof(position));
        }
    }

    public static class CellFactory
    {
        /// <summary>
        /// A text cell becomes the Android list item layout (row &gt; image, text &gt; text and detail); other
        /// cells become a container holding the cell.
        /// </summary>
        public static AView GetCell(Cell item, AView convertView, AViewGroup parent, Context context, View view)
        {
            if (item is TextCell textCell)
            {
                var texts = new LinearLayout(context);
                texts.AddView(new TextView(context) { Text = textCell.Text });
                texts.AddView(new TextView(context) { Text = textCell.Detail });
                var content = new LinearLayout(context);
                content.AddView(new AView(context));
                content.AddView(texts);
                var row = new LinearLayout(context);
                row.AddView(content);
                return row;
            }
            return new CellContainer(context, item);
        }

        /// <summary>The native view of a cell that is not a text cell: the host shows the cell it holds.</summary>
        public class CellContainer : FrameLayout
        {
            public CellContainer(Context context, Cell cell) : base(context)
            {
                Cell = cell;
            }

            public Cell Cell { get; }
        }
    }
}
