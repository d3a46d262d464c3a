/*
 * Defines the two iOS table cells used by ManualResultWavelengthView. One is a label cell showing
 * a listed wavelength. The other wraps a numeric entry for a custom value, capped at the view's
 * maximum length. Both bind IsSelected two-way to the IsSelected of their binding context, so taps
 * on the cells and changes made by the view model stay in step.
 */
using Xamarin.Forms;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    class ResultWavelengthCell : BaseViewCell
    {
        internal ResultWavelengthCell()
        {
            SetViewCellForIos();
        }

        private void SetViewCellForIos()
        {
            var wavelengthLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16
            };

            // The text comes from the list item's WavelengthDisplayName. The view's tap handler
            // reads it back from this label to pass to SetWavelength.
            wavelengthLabel.SetBinding(Label.TextProperty, "WavelengthDisplayName",
                mode: BindingMode.Default);

            this.SetBinding(IsSelectedProperty, nameof(IsSelected), BindingMode.TwoWay, null, null);
            View = wavelengthLabel;

        }
    }

    class CustomWaveLengthCell : BaseViewCell
    {
        private readonly BorderlessEntry customWavelengthEntry;

        internal CustomWaveLengthCell()
        {
            // Starts disabled. The view's tap handler enables it and losing focus disables it
            // again, so the cell must be tapped before typing.
            var waveLengthEntry = new BorderlessEntry
            {
                Placeholder = Resources.Resources.ManualResultWavelengthPlaceholder,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16,
                IsEnabled = false,
                Margin = new Thickness(20, 0, 0, 0),
                Keyboard = Keyboard.Numeric,
                MaxLength = ManualResultWavelengthView.CUSTOM_ENTRY_MAX_LENGTH
            };

            this.customWavelengthEntry = waveLengthEntry;
            customWavelengthEntry.Unfocused += CustomWavelengthEntry_Unfocused;

            customWavelengthEntry.TextChanged += CustomWavelengthEntry_TextChanged;
            // WavelengthValue on the bound CustomWavelength follows the entry text both ways.
            customWavelengthEntry.SetBinding(Entry.TextProperty, "WavelengthValue", mode: BindingMode.TwoWay);



            View = customWavelengthEntry;
            this.SetBinding(IsSelectedProperty, nameof(IsSelected), BindingMode.TwoWay, null, null);
        }



        /// <summary>
        /// Unlike the Android handler, this one only trims the text and writes nothing to the view
        /// model; the binding carries the text. Dropping the last character raises TextChanged
        /// again until only digits remain, e.g. "4a" becomes "4".
        /// </summary>
        private void CustomWavelengthEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            bool isValid = System.Text.RegularExpressions.Regex.IsMatch(e.NewTextValue, "^[0-9]*$");
            if (!isValid)
            {

                entry.Text = e.NewTextValue.Remove(e.NewTextValue.Length - 1);
            }
        }

        /// <summary>
        /// Disabling on unfocus returns the cell to its resting state until the next tap.
        /// </summary>
        private void CustomWavelengthEntry_Unfocused(object sender, FocusEventArgs e)
        {
            this.customWavelengthEntry.IsEnabled = false;
        }
    }
}
