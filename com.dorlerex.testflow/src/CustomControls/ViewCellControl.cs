/*
 * Wraps a list cell with bindable selected-colour, selection and tap-command properties. Appearing
 * and tapping both reset the cell view to a transparent background, set the selected colour to
 * light gray and rerun the command-changed callback. On iOS, that callback strips the view's
 * gesture recognizers. A tap then runs the bound command if it can execute.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class ViewCellControl : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(
            nameof(SelectedBackgroundColor),
            typeof(Color),
            typeof(ViewCellControl),
            Color.Default,
            BindingMode.TwoWay);

        public static readonly BindableProperty IsSelectedColorProperty = BindableProperty.Create(
            nameof(SelectedBackgroundColor),
            typeof(bool),
            typeof(ViewCellControl),
            false,
            BindingMode.TwoWay);

        /// <summary>
        /// Setting or rebinding the command triggers OnTappedCommandChanged through this
        /// registration.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(
            nameof(TappedCommandProperty),
            typeof(ICommand),
            typeof(ViewCellControl),
            null, BindingMode.TwoWay, null, OnTappedCommandChanged);

        public EventHandler LongPressActivated;

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedColorProperty);
            set => SetValue(IsSelectedColorProperty, value);
        }

        public Color SelectedBackgroundColor
        {
            get => (Color)GetValue(SelectedBackgroundColorProperty);
            set => SetValue(SelectedBackgroundColorProperty, value);
        }

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // View must already be set, or a cell without one throws here.
            View.BackgroundColor = Color.Transparent;
            SelectedBackgroundColor = Color.LightGray;

            OnTappedCommandChanged(this, null, null);
        }

        protected override void OnTapped()
        {
            base.OnTapped();

            View.BackgroundColor = Color.Transparent;
            SelectedBackgroundColor = Color.LightGray;

            OnTappedCommandChanged(this, null, null);

            // The command gets a null parameter. A missing command, or one that cannot execute, is
            // skipped.
            if (TappedCommand?.CanExecute(null) == true)
            {
                TappedCommand.Execute(null);
            }
        }

        public static void OnTappedCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is ViewCellControl cell))
            {
                return;
            }

            Color bg = cell.SelectedBackgroundColor;
            cell.SelectedBackgroundColor = bg;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Removes all recognizers from the cell's view. This runs again on every
                // appearance and tap, as well as on each command change.
                cell.View.GestureRecognizers.Clear();
            }
        }
    }
}
