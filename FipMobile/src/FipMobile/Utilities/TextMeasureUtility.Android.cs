/*
 * Measures text with an Android Paint and returns the pixel width and height of its tight glyph
 * bounds.
 */
using Android.Graphics;
using Xamarin.Forms;

namespace FipMobile.Utilities
{
    public static class TextMeasureUtility
    {
        public static Size MeasureTextSize(string text, double width, int fontSize, string fontName = null)
        {
            Paint paint = new Paint();
            Android.Graphics.Rect bounds = new Android.Graphics.Rect();

            // fontSize is applied as the paint's text size in pixels.
            paint.TextSize = fontSize;
            // The bounds cover only the inked glyphs, so they can be smaller than the space the
            // text takes when laid out.
            paint.GetTextBounds(text, 0, text.Length, bounds);

            return new Size(bounds.Width(), bounds.Height());
        }
    }
}
