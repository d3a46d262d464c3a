/*
 * An Entry subclass with no members of its own, so it behaves exactly as Entry; its separate type
 * is all that sets it apart from other entries.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using DroidView = Android.Views.View;
using DroidRect = Android.Graphics.Rect;

using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class LoginEntryControl : Entry
    {
        public LoginEntryControl() : base()
        {
        }
    }
}
