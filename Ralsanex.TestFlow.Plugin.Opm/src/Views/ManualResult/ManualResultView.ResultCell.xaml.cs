/*
 * Builds in code the list cell for one manual measurement result. The cell is a ViewCell with a
 * wavelength row, a measured value row, a reference value row, a verdict row and a remove label.
 * Per-result values such as Wavelength, Value, ReferenceValue, Verdict and CanRemove bind to the
 * cell's own item. Titles, units, placeholders and commands bind to the BindingContext of the
 * element named "CurrentView" inside root. PlatformValue picks layout values per platform, and
 * StaticResource finds converters, colours and styles by searching from root outward. Both entries
 * send TextChanged to handlers on root, so root must be set before LoadDataTemplate runs.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    public partial class ManualResultView : ContentView
    {
        private sealed partial class ResultCellTemplate
        {
            internal object LoadDataTemplate()
            {
                // The cell's own BindingContext is the result item, so every binding that needs
                // page-level values uses this named element as its explicit Source instead.
                object currentView = root.FindByName<object>("CurrentView");

                var cellLayout = new StackLayout
                {
                    Padding = PlatformValue(new Thickness(0, 10, 0, 10), new Thickness(15, 10, 10, 10), new Thickness(0)),
                    Spacing = 15
                };
                if (Device.RuntimePlatform == Device.iOS)
                    cellLayout.BackgroundColor = Color.White;

                // Wavelength row
                var wavelengthLayout = new StackLayout
                {
                    Orientation = PlatformValue(StackOrientation.Vertical, StackOrientation.Horizontal, StackOrientation.Vertical)
                };
                if (Device.RuntimePlatform == Device.Android)
                    wavelengthLayout.Spacing = 10;
                var wavelengthTap = new TapGestureRecognizer();
                // The command comes from the page, but the parameter "." is the cell's item, so
                // WaveLengthViewCommand learns which result was tapped.
                wavelengthTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.WaveLengthViewCommand", source: currentView));
                wavelengthTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                wavelengthLayout.GestureRecognizers.Add(wavelengthTap);
                // StartAndExpand lets the title take the spare width, which pushes the value label
                // and disclosure image to the end of a horizontal row.
                var wavelengthTitle = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };
                wavelengthTitle.SetBinding(Label.TextProperty, new Binding("BindingContext.WavelengthTitle", source: currentView));
                wavelengthLayout.Children.Add(wavelengthTitle);
                var wavelengthValue = new Label();
                // If the converter key is not found anywhere, StaticResource throws
                // KeyNotFoundException and building the cell fails.
                wavelengthValue.SetBinding(Label.TextProperty, new Binding("Wavelength", converter: (IValueConverter)StaticResource("ResultWavelengthConverter")));
                wavelengthValue.TextColor = (Color)StaticResource("cellDetailColor");
                wavelengthLayout.Children.Add(wavelengthValue);
                wavelengthLayout.Children.Add(new Image { Style = (Style)StaticResource("disclosureImage") });
                cellLayout.Children.Add(wavelengthLayout);

                // Measured value row
                var valueLayout = new StackLayout
                {
                    Orientation = PlatformValue(StackOrientation.Vertical, StackOrientation.Horizontal, StackOrientation.Vertical),
                    Spacing = 0
                };
                var valueTitle = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };
                valueTitle.SetBinding(Label.TextProperty, new Binding("BindingContext.ResultType", source: currentView));
                valueLayout.Children.Add(valueTitle);
                var valueEntryLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                var valueEntry = new BorderlessEntry();
                // Entry.Text binds TwoWay by default, so typing writes straight back into the
                // item's Value.
                valueEntry.SetBinding(Entry.TextProperty, new Binding("Value"));
                valueEntry.TextColor = (Color)StaticResource("cellTextColor");
                valueEntry.SetBinding(Entry.PlaceholderProperty, new Binding("BindingContext.ValueEntryPlaceHolder", source: currentView));
                valueEntry.WidthRequest = 100;
                // The handler lives on root and is attached once for each cell built from this
                // template.
                valueEntry.TextChanged += root.PowerLossEntry_TextChanged;
                if (Device.RuntimePlatform == Device.iOS)
                    valueEntry.HorizontalTextAlignment = TextAlignment.End;
                valueEntryLayout.Children.Add(valueEntry);
                var unitLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0, 0, 5, 0)
                };
                // The unit comes from the page and is shared by every cell. The reference row
                // below uses a fixed "dBm" instead.
                unitLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Unit", source: currentView));
                valueEntryLayout.Children.Add(unitLabel);
                valueLayout.Children.Add(valueEntryLayout);
                cellLayout.Children.Add(valueLayout);

                // Reference value row
                var referenceLayout = new StackLayout();
                // Visibility follows the page's ResultType through a converter rather than any
                // per-item value, so the reference row shows or hides in all cells together.
                referenceLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ResultType", converter: (IValueConverter)StaticResource("ResultWavelengthVisibilityConverter"), source: currentView));
                referenceLayout.Orientation = PlatformValue(StackOrientation.Vertical, StackOrientation.Horizontal, StackOrientation.Vertical);
                referenceLayout.Spacing = 0;
                var referenceTitle = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };
                referenceTitle.SetBinding(Label.TextProperty, new Binding("BindingContext.ReferenceTitle", source: currentView));
                referenceLayout.Children.Add(referenceTitle);
                var referenceEntryLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                var referenceEntry = new BorderlessEntry();
                // Like the measured value, this writes typed text back into the item's
                // ReferenceValue through the default TwoWay Entry binding.
                referenceEntry.SetBinding(Entry.TextProperty, new Binding("ReferenceValue"));
                referenceEntry.TextColor = (Color)StaticResource("cellTextColor");
                referenceEntry.SetBinding(Entry.PlaceholderProperty, new Binding("BindingContext.ValueEntryPlaceHolder", source: currentView));
                referenceEntry.WidthRequest = 100;
                // This uses a different root handler than the measured value entry, so root can
                // tell which field changed.
                referenceEntry.TextChanged += root.ReferenceEntry_TextChanged;
                if (Device.RuntimePlatform == Device.iOS)
                    referenceEntry.HorizontalTextAlignment = TextAlignment.End;
                referenceEntryLayout.Children.Add(referenceEntry);
                referenceEntryLayout.Children.Add(new Label
                {
                    Text = "dBm",
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0, 0, 5, 0)
                });
                referenceLayout.Children.Add(referenceEntryLayout);
                cellLayout.Children.Add(referenceLayout);

                // Verdict row
                var verdictLayout = new StackLayout
                {
                    Orientation = PlatformValue(StackOrientation.Vertical, StackOrientation.Horizontal, StackOrientation.Vertical)
                };
                if (Device.RuntimePlatform == Device.Android)
                    verdictLayout.Spacing = 10;
                var verdictTap = new TapGestureRecognizer();
                // As with the wavelength row, the tapped item is passed to the page's
                // VerdictViewCommand so it can act on that one result.
                verdictTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.VerdictViewCommand", source: currentView));
                verdictTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                verdictLayout.GestureRecognizers.Add(verdictTap);
                var verdictTitle = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };
                verdictTitle.SetBinding(Label.TextProperty, new Binding("BindingContext.VerdictTitle", source: currentView));
                verdictLayout.Children.Add(verdictTitle);
                var verdictValue = new Label();
                verdictValue.SetBinding(Label.TextProperty, new Binding("Verdict", converter: (IValueConverter)StaticResource("ResultVerdictConverter")));
                verdictValue.TextColor = (Color)StaticResource("cellDetailColor");
                verdictLayout.Children.Add(verdictValue);
                verdictLayout.Children.Add(new Image { Style = (Style)StaticResource("disclosureImage") });
                cellLayout.Children.Add(verdictLayout);

                // Remove result
                var removeLabel = new Label();
                // Unlike the reference row, this visibility is per item, so each result decides on
                // its own whether it can be removed.
                removeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanRemove"));
                removeLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.ResultRemoveTitle", source: currentView));
                if (Device.RuntimePlatform == Device.Android)
                    removeLabel.FontAttributes = FontAttributes.Bold;
                removeLabel.TextColor = (Color)StaticResource("addValueColor");
                removeLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                if (Device.RuntimePlatform == Device.iOS)
                    removeLabel.BackgroundColor = Color.FromHex("#ffffff");
                // The tap passes the cell's item to RemoveResultCommand, which lets the page find
                // the result to remove.
                var removeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                removeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveResultCommand", source: currentView));
                removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                removeLabel.GestureRecognizers.Add(removeTap);
                cellLayout.Children.Add(removeLabel);

                // The layout is wrapped in a ViewCell and returned as object for use as a data
                // template.
                return new ViewCell { View = cellLayout };
            }

            /// <summary>
            /// The switch compares against Device.RuntimePlatform. For example, on iOS
            /// PlatformValue(a, b, c) returns b, while a platform that is neither Android nor iOS
            /// gets c.
            /// </summary>
            private static T PlatformValue<T>(T android, T iOS, T fallback)
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        return android;
                    case Device.iOS:
                        return iOS;
                    default:
                        return fallback;
                }
            }

            /// <summary>
            /// Resolves a resource key the way a StaticResource lookup in XAML would: first up the
            /// visual tree, then in the application resources, else an exception.
            /// </summary>
            private object StaticResource(string key)
            {
                // The walk starts at root and climbs through Parent, and the first VisualElement
                // whose Resources hold the key wins. For example, if both the page and the app
                // define "cellDetailColor", the page's value is returned because it is reached
                // first.
                for (Element element = root; element != null; element = element.Parent)
                {
                    if (element is VisualElement visualElement && visualElement.Resources.TryGetValue(key, out object value))
                        return value;
                }

                // This is checked only after the whole parent chain misses, and it is skipped when
                // no Application is running.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                    return applicationValue;

                // A missing key is an error rather than a null, so a typo in a key name fails the
                // cell build loudly.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
