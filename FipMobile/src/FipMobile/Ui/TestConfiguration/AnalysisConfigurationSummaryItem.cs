/*
 * Builds one summary row that takes all its data from bindings to the Title, Value and Visible
 * properties of its binding context.
 */
using Xamarin.Forms;

namespace FipMobile.Ui.TestConfiguration
{
    /// <summary>
    /// One line of the analysis configuration summary: the item's title and its value.
    /// </summary>
    public class AnalysisConfigurationSummaryItem : ContentView
    {
        public AnalysisConfigurationSummaryItem()
        {
            var title = new Label { TextColor = Styles.DORLEREXGray, HorizontalOptions = LayoutOptions.StartAndExpand };
            title.SetBinding(Label.TextProperty, "Title");
            var value = new Label { TextColor = Styles.DORLEREXMediumBlue, HorizontalOptions = LayoutOptions.End };
            value.SetBinding(Label.TextProperty, "Value");

            // The title expands to take the free width, which pushes the value to the right end of
            // the row.
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { title, value } };
            this.SetBinding(IsVisibleProperty, "Visible");
        }
    }
}
