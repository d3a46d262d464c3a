/*
 * Builds a horizontal row 44 units high, holding a label and a switch. Their values are bound to
 * this view's own Label and IsToggled properties, so callers bind to the view rather than to the
 * inner controls.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    /// <summary>
    /// A row with a label and a switch; IsToggled follows the switch both ways.
    /// </summary>
    public class SwitchCellView : ContentView
    {
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create("Label", typeof(string), typeof(SwitchCellView), null);

        /// <summary>
        /// TwoWay by default, so a binding on IsToggled receives the user's taps on the switch
        /// without declaring a mode.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create("IsToggled", typeof(bool), typeof(SwitchCellView), false, BindingMode.TwoWay);

        public SwitchCellView()
        {
            var label = new Xamarin.Forms.Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand, Margin = new Thickness(20, 0, 0, 0) };
            label.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(Label), source: this));
            var toggle = new Switch { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End };
            // The source is this view, not the BindingContext, so the inner binding works whatever
            // context the row receives.
            toggle.SetBinding(Switch.IsToggledProperty, new Binding(nameof(IsToggled), BindingMode.TwoWay, source: this));
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, HeightRequest = 44, Children = { label, toggle } };
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }
    }
}
