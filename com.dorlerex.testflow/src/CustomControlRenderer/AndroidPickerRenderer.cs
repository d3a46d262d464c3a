/*
 * Restyles the native Android view behind a Xamarin.Forms Picker once the base renderer has built
 * it.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Ralsanex.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace Ralsanex.TestFlowNGMobile.App.CustomControlRenderer
{
    public class AndroidPickerRenderer : PickerRenderer
    {
        public AndroidPickerRenderer(Context currentContext) : base(currentContext)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
        

            // Control exists only after the base call creates the native view, so restyling is
            // skipped when there is none.
            if (Control != null)
            {
                Control.SetHintTextColor(Color.White);
                Control.SetSingleLine(true);
                Control.SetTypeface(null, TypefaceStyle.Bold);
                Control.Gravity = GravityFlags.Center;
                // This drawable replaces the default background, and a stroke width of 0 draws no
                // border.
                var drawable = new GradientDrawable();
                drawable.SetStroke(0,Color.LightGray);
                Control.Background = drawable;
            }
        }
    }
}
