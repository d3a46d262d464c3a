/*
 * Forwards text measurement to TextMeasureUtility, passing text, width, font size and font name
 * through unchanged.
 */
using Android.Graphics;
using Xamarin.Forms;

namespace FipMobile.Utilities
{
    public static class TextMeasure
    {
        public static Size MeasureTextSize(string text, double width, int fontSize, string fontName = null)
        {
            return TextMeasureUtility.MeasureTextSize(text, width, fontSize, fontName);
        }
    }
}
