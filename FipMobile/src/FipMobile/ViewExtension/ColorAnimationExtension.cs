/*
 * Animates a color on a visual element by interpolating each RGBA channel in a straight line,
 * passing every intermediate color to a callback. The animation runs under a shared name, so
 * CancelAnimation can abort it.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FipMobile.ViewExtension
{
    static class ColorAnimationExtension
    {
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            // Each channel moves as from + t * (to - from). At t = 0.5, a red channel going from
            // 0.2 to 1.0 is 0.6.
            Func<double, Color> transform = (t) => Color.FromRgba(fromColor.R + t * (toColor.R - fromColor.R), fromColor.G + t * (toColor.G - fromColor.G), fromColor.B + t * (toColor.B - fromColor.B), fromColor.A + t * (toColor.A - fromColor.A));
            return ColorAnimation(self, "ColorTo", transform, callback, length, easing);
        }

        public static void CancelAnimation(this VisualElement self)
        {
            // Aborts any animation named "ColorTo", which is the name every ColorTo call uses.
            self.AbortAnimation("ColorTo");
        }

        static Task<bool> ColorAnimation(VisualElement element, string name, Func<double, Color> transform, Action<Color> callback, uint length, Easing easing)
        {
            easing = easing ?? Easing.Linear;
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // Draws a frame every 16 ms, so the default 250 ms gives about 15 frames. The task's
            // result is the finished callback's flag, which is true when the animation was
            // cancelled.
            element.Animate<Color>(name, transform, callback, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));

            return taskCompletionSource.Task;
        }
    }
}
