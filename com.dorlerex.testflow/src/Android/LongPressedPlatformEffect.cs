/*
 * Wires a Xamarin.Forms element to Android touch events. When the effect is attached, it puts
 * click and long-click listeners on the native view, and each listener reads the effect's element
 * when it fires. A click runs the element's own single click, and a long click runs the command
 * set through LongPressedEffect.
 */
using Android.Views;
using Ralsanex.TestFlowNGMobile.App.Android;
using Ralsanex.TestFlowNGMobile.App.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("TestFlow")]
[assembly: ExportEffect(typeof(LongPressedPlatformEffect), "LongPressedEffect")]

namespace Ralsanex.TestFlowNGMobile.App.Android
{
    /// <summary>
    /// The Android side of LongPressedEffect: a click on the view runs its single click when it
    /// supports one, a long click runs the effect's command with its parameter.
    /// </summary>
    public class LongPressedPlatformEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Control is the native control when the renderer has one; views without one use
            // Container.
            var view = Control ?? Container;
            view.SetOnClickListener(new ClickListener(this));
            view.SetOnLongClickListener(new ClickListener(this));
        }

        protected override void OnDetached()
        {
        }

        private class ClickListener : Java.Lang.Object, global::Android.Views.View.IOnClickListener, global::Android.Views.View.IOnLongClickListener
        {
            private readonly LongPressedPlatformEffect _effect;

            public ClickListener(LongPressedPlatformEffect effect)
            {
                _effect = effect;
            }

            public void OnClick(global::Android.Views.View v)
            {
                // Elements that do not implement ILongPressedEffectView, or that have single click
                // turned off, ignore the click.
                if (_effect.Element is ILongPressedEffectView view && view.SupportSingleClick)
                    view.ExecuteSingleClick();
            }

            public bool OnLongClick(global::Android.Views.View v)
            {
                var command = LongPressedEffect.GetCommand(_effect.Element);
                command?.Execute(LongPressedEffect.GetCommandParameter(_effect.Element));
                // Returning true consumes the long press. With no command it returns false, and
                // Android treats the press as not handled.
                return command != null;
            }
        }
    }
}
