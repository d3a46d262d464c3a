/*
 * Builds each row of the picker's list. A swappable Content area fills the cell, and a 15 by 15
 * check image sits near the right edge. The check image's visibility and the default label's text
 * bind to the row's view model by the property names it exposes, so the check shows only on the
 * flagged row.
 */
using FipMobile.ViewModels.Ui;
using Xamarin.Forms;
using FipMobile.Ui.Converters;

namespace FipMobile.Ui
{
    internal class ModalPickerItemView : ViewCell
    {
        private ContentView _value;

        public View Content
        {
            get { return _value.Content; }
            set { _value.Content = value; }
        }

        public ModalPickerItemView() : base()
        {
            _value = new ContentView();

            Image check = new Image()
            {
                HeightRequest = 15.0,
                WidthRequest = 15.0,
                Source = "ListCheck",
            };
            check.SetBinding(VisualElement.IsVisibleProperty, ModalPickerItemViewModel.IsSelectedPropertyName);

            AbsoluteLayout layout = new AbsoluteLayout() { Padding = 10 };
            layout.Children.Add(_value, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Proportional position (0.98, 0.5) with auto size puts the check at the right edge,
            // centered vertically.
            layout.Children.Add(check, new Rectangle(0.98, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

            this.View = layout;
            // _value is created first because the Content setter writes into it; the default
            // content is a left-aligned label.
            this.Content = this.CreateContent();
        }

        private View CreateContent()
        {
            Label label = new Label() { HorizontalOptions = LayoutOptions.Start };
            label.SetBinding(Label.TextProperty, ModalPickerItemViewModel.ContentPropertyName, BindingMode.OneWay, new ObjectToStringConverter());

            return label;
        }
    }
}
