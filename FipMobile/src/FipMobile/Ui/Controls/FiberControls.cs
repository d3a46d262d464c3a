/*
 * Small views beside the probe image. The battery view shows the bound level with a percent sign;
 * the measure view stacks a bold verdict over the current image, both bound to
 * TestDisplayViewModel properties, with two one-way converters turning the verdict into text and
 * colour. The two focus views have no content.
 */
using System.Globalization;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;
using Ralsanex.Fip.ViewModels.ViewModels.Tests;
using Xamarin.Forms;
using Texts = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipMobile.Ui.Controls
{
    /// <summary>
    /// Focus indication beside the measured image; the probe reports no focus value, so it stays
    /// empty.
    /// </summary>
    class FocusView : ContentView
    {
    }

    /// <summary>
    /// Focus indication beside the live video; the probe reports no focus value, so it stays empty.
    /// </summary>
    class LiveVideoFocusView : ContentView
    {
    }

    /// <summary>
    /// The battery level of the probe in percent.
    /// </summary>
    class BatteryLevelView : Label
    {
        public BatteryLevelView()
        {
            FontSize = 12;
            // The level is formatted into the text, so a level of 80 shows as "80 %".
            SetBinding(TextProperty, new Binding(BatteryViewModel.PropertyLevel, stringFormat: "{0} %"));
        }
    }

    /// <summary>
    /// The captured image of the test with its verdict.
    /// </summary>
    class MeasureImageView : StackLayout
    {
        public MeasureImageView()
        {
            Orientation = StackOrientation.Vertical;

            var verdict = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            // Text and colour come from the same verdict property through different converters.
            verdict.SetBinding(Label.TextProperty, new Binding(TestDisplayViewModel.PropertyVerdict, converter: new VerdictToTextConverter()));
            verdict.SetBinding(Label.TextColorProperty, new Binding(TestDisplayViewModel.PropertyVerdict, converter: new VerdictToColorConverter()));

            var image = new Image { Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            // The image source is bound straight to the test's current image.
            image.SetBinding(Image.SourceProperty, TestDisplayViewModel.PropertyCurrentImage);

            Children.Add(verdict);
            Children.Add(image);
        }

        private class VerdictToTextConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
            {
                // A null or non-verdict value counts as NoVerdict.
                switch (value as Verdict? ?? Verdict.NoVerdict)
                {
                    case Verdict.Pass:
                        return Texts.Pass;
                    case Verdict.Fail:
                        return Texts.Fail;
                    case Verdict.Inconclusive:
                        return Texts.Inconclusive;
                    default:
                        // NoVerdict and any other value give no text, so the label shows nothing.
                        return string.Empty;
                }
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
            {
                // The verdict is only shown, never edited, so the binding never converts back.
                throw new System.NotSupportedException();
            }
        }

        private class VerdictToColorConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
            {
                // Inconclusive has text but no colour of its own: it gets the not-analysed colour
                // like NoVerdict.
                switch (value as Verdict? ?? Verdict.NoVerdict)
                {
                    case Verdict.Pass:
                        return Styles.PassColor;
                    case Verdict.Fail:
                        return Styles.FailColor;
                    default:
                        return Styles.NotAnalysedColor;
                }
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
