/*
 * Holds shared colors, sizes and a factory for thin separator bars used across the UI.
 */
using SkiaSharp;
using Xamarin.Forms;

namespace FipMobile.Ui
{
    internal static class Styles
    {
        // Colors

        public static readonly Color AndroidLollipopAccentDarkBlue = Color.FromRgb(0, 153, 204);
        public static readonly Color AndroidLollipopAccentLightBlue = Color.FromRgb(51, 181, 229);
        public static readonly Color DarkColor = Color.FromRgb(0, 0, 0);
        public static readonly Color DORLEREXLightBlue = Color.FromRgb(0, 174, 239);
        /// <summary>
        /// Static readonly fields initialize in declaration order, so these aliases must stay below
        /// DORLEREXLightBlue; moved above it they would read an uninitialized value.
        /// </summary>
        public static readonly Color DescriptionColor = DORLEREXLightBlue;
        public static readonly Color EditColor = DORLEREXLightBlue;
        public static readonly Color DORLEREXMediumBlue = Color.FromRgb(0, 105, 170);
        public static readonly Color DORLEREXDarkBlue = Color.FromRgb(0, 58, 99);
        public static readonly Color DORLEREXGray = Color.FromRgb(147, 149, 152);
        public static readonly Color DORLEREXYellow = Color.FromRgb(255, 196, 37);
        public static readonly Color DORLEREXGreen = Color.FromRgb(125, 194, 66);
        public static readonly Color FailColor = Color.FromRgb(236, 32, 40);
        public static readonly Color FirstTitleColor = DORLEREXLightBlue;
        /// <summary>
        /// Same RGB as DORLEREXGreen but a separate literal, so changing one leaves the other
        /// unchanged.
        /// </summary>
        public static readonly Color FocusPassColor = Color.FromRgb(125, 194, 66);
        /// <summary>
        /// Alpha 40 out of 255 makes this light green about 16% opaque, a faint tint over the
        /// content beneath.
        /// </summary>
        public static readonly Color HighlightColor = Color.FromRgba(144, 238, 144, 40);
        public static readonly Color InAnalysisColor = Color.FromRgb(50, 50, 50);
        public static readonly Color LightColor = Color.FromRgb(255, 255, 255);
        public static readonly Color NotAnalysedColor = Color.FromRgb(131, 131, 131);
        public static readonly Color PassColor = Color.FromRgb(0, 200, 0);
        public static readonly Color SecondTitleColor = Color.FromRgb(255, 255, 255);
        public static readonly Color UnHighlightedColor = Color.Transparent;
        /// <summary>
        /// Follows EditColor, which in turn follows DORLEREXLightBlue.
        /// </summary>
        public static readonly Color ValueColor = EditColor;

        // Sizes
        public const double RowHeight = 20; // 20 dip
        /// <summary>
        /// Used as the height of the separators built by CreateSeparator.
        /// </summary>
        public const double SmallestBorder = 0.75;
        public const double TitleHeight = 25;
        public const int BatteryHeight = 26;
        public const int SideControlWidth = 20;
        public const int Spacing = 5;
        public const int FocusWidth = 20;
        public const int FocusOffset = 25;

        // Graphics

        public static View CreateSeparator()
        {
            // Defaults to DORLEREXLightBlue.
            return CreateSeparator(DORLEREXLightBlue);
        }

        /// <summary>
        /// Returns a BoxView of height SmallestBorder that stretches across the available width in
        /// the given color.
        /// </summary>
        public static View CreateSeparator(Color color)
        {
            return new BoxView()
            {
                Color = color,
                HeightRequest = Styles.SmallestBorder,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
        }
    }
}
