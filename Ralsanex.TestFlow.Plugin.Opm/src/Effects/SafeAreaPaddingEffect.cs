/*
 * Marks a view with a bottom-padding flag and routes to the platform effect registered under the
 * name TestFlow.SafeAreaPaddingEffect, which can read that flag.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Effects
{
    public sealed class SafeAreaPaddingEffect:RoutingEffect
    {
        /// <summary>
        /// Attached bool flag that defaults to true, so views never given a value read as true.
        /// </summary>
        public static readonly BindableProperty BottomPaddingProperty = BindableProperty.CreateAttached("BottomPadding",typeof(bool),typeof(SafeAreaPaddingEffect),true);
        /// <summary>
        /// A null view skips setting the flag, and the effect is still created.
        /// </summary>
        public SafeAreaPaddingEffect(BindableObject view,bool bottomPadding) : base("TestFlow.SafeAreaPaddingEffect")
        {
            if (view != null)
            {
                SetBottomPadding(view,bottomPadding);
            }
        }
        public static void SetBottomPadding(BindableObject view,bool value)
        {
            view.SetValue(BottomPaddingProperty,value);
        }
    }
}
