/*
 * Wraps a label and a text entry as one reusable view, exposing label, text, placeholder, enabled
 * state and a length limit as bindable properties that default to two-way binding. The constructor
 * sets the entry's width and alignment and the label's margin for iOS and Android after the
 * component is initialized. Text edits pass through a handler that rejects any change longer than
 * TextMaxSize. Taps on the entry are raised again as EntryControlTapped, and FocusEntry lets
 * outside code move input focus to the entry.
 */
using System;

using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    // This control contains a label and an entry, aligned just like any regular property in an iOS ot UWP core
    // control that has a bucket display.

    [ContentProperty("Content")]
    public partial class EditPropertyControl : ContentView
    {
        public static readonly BindableProperty LabelProperty =
          BindableProperty.Create(nameof(Label), typeof(string), typeof(EditPropertyControl), null, BindingMode.TwoWay);

        public static readonly BindableProperty DisplayNameProperty =
          BindableProperty.Create(nameof(DisplayName), typeof(string), typeof(EditPropertyControl), null, BindingMode.TwoWay);

        public static readonly BindableProperty TextProperty =
          BindableProperty.Create(nameof(Text), typeof(string), typeof(EditPropertyControl), null, BindingMode.TwoWay);

        /// <summary>
        /// The default of positive infinity means no length limit, since no string length can
        /// exceed it.
        /// </summary>
        public static readonly BindableProperty TextMaxSizeProperty =
          BindableProperty.Create(nameof(TextMaxSize), typeof(double), typeof(EditPropertyControl), double.PositiveInfinity, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty =
          BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EditPropertyControl), null, BindingMode.TwoWay);

        /// <summary>
        /// Defaults to true, so the entry starts enabled unless a value is set.
        /// </summary>
        public static readonly BindableProperty IsEntryEnableProperty =
          BindableProperty.Create(nameof(IsEntryEnable), typeof(bool), typeof(EditPropertyControl), true, BindingMode.TwoWay);

        /// <summary>
        /// Raised with this control as sender, not the inner entry, so subscribers see the
        /// composite view.
        /// </summary>
        public event EventHandler EntryControlTapped;


        public bool IsEntryEnable
        {
            set
            {
                SetValue(IsEntryEnableProperty, value);
            }

            get
            {
                return (bool)GetValue(IsEntryEnableProperty);
            }
        }

        public string Label
        {
            set
            {
                SetValue(LabelProperty, value);
            }

            get
            {
                return (string)GetValue(LabelProperty);
            }
        }

        public string DisplayName
        {
            set
            {
                SetValue(DisplayNameProperty, value);
            }

            get
            {
                return (string)GetValue(DisplayNameProperty);
            }
        }

        public string Text
        {
            set
            {
                SetValue(TextProperty, value);
            }

            get
            {
                return (string)GetValue(TextProperty);
            }
        }

        public double TextMaxSize
        {
            set
            {
                SetValue(TextMaxSizeProperty, value);
            }

            get
            {
                return (double)GetValue(TextMaxSizeProperty);
            }
        }

        public string Placeholder
        {
            set
            {
                SetValue(PlaceholderProperty, value);
            }

            get
            {
                return (string)GetValue(PlaceholderProperty);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public EditPropertyControl()
        {
            // Must run before the platform branch, because EntryControl and thisLabel are assigned
            // by it.
            InitializeComponent();

            // Controls size by platform
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the entry is pushed to the right end at a fixed width of 200. Platforms
                // other than iOS and Android keep the layout from the markup.
                EntryControl.HorizontalOptions = LayoutOptions.EndAndExpand;
                EntryControl.WidthRequest = 200;
                EntryControl.MinimumWidthRequest = 200;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the label gets a small left margin and the entry fills the rest of
                // the row.
                thisLabel.Margin = new Thickness(5, 0, 0, 0);

                EntryControl.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
        }

        /// <summary>
        /// Event handler - EntryControl has been chosen
        /// </summary>
        private void EntryControl_Tapped(object sender, EventArgs e)
        {
            EntryControlTapped?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Handler - text change 
        /// if the TextMaxSize propoerty is set, the the number of symbols is restricted
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The cast requires the sender to be an Entry, and any other sender throws
            // InvalidCastException.
            Entry entry = (Entry)sender;
            // A null Text makes the comparison false, so it never triggers a revert. For example,
            // with TextMaxSize 5 and old text "abcde", typing one more letter gives length 6 > 5,
            // so the text goes back to "abcde". A paste that goes over the limit is rejected
            // whole, not cut down to fit.
            if (entry.Text?.Length > TextMaxSize)
            {
                // Unhooking before resetting Text keeps that assignment from calling this handler
                // again. It is attached again right after, so later edits are still checked.
                entry.TextChanged -= OnTextChanged;
                entry.Text = e.OldTextValue;
                entry.TextChanged += OnTextChanged;
            }
        }

        /// <summary>
        /// Is called from the outer code to focus the entry control
        /// </summary>
        public void FocusEntry()
        {
            // Lets callers focus the inner entry without touching EntryControl themselves.
            EntryControl.Focus();
        }
    }
}
