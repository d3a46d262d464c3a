using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Effects
{
    // This extends the SafeAreaPadding implementation to include bottom padding

    /// <summary>
    /// Automatically applies safe area paddings, including bottom padding
    /// </summary>
    public class SafeAreaPaddingEffect : RoutingEffect
    {
        /// <summary>
        /// used to indicate whether or not to apply bottom padding (default is true)
        /// </summary>
        public static readonly BindableProperty BottomPaddingProperty =
            BindableProperty.CreateAttached("BottomPadding", typeof(bool), typeof(SafeAreaPaddingEffect), true);

        /// <summary>
        /// creates a new instance of SafeAreaPaddingEffect with the default ResolveId
        /// </summary>
        public SafeAreaPaddingEffect() : this(null, true) { }

        /// <summary>
        /// creates a new instance of SafeAreaPaddingEffect for the view, with bottom padding
        /// </summary>
        public SafeAreaPaddingEffect(BindableObject view) : this(view, true) { }

        /// <summary>
        /// creates a new instance of SafeAreaPaddingEffect with the ResolveId 
        /// TestFlow.SafeAreaPaddingEffect
        /// </summary>
        public SafeAreaPaddingEffect(BindableObject view, bool bottomPadding) : base("TestFlow.SafeAreaPaddingEffect")
        {
            // With no view, the bottomPadding argument is ignored.
            if (view != null)
            {
                SetBottomPadding(view, bottomPadding);
            }
        }

        /// <summary>
        /// Determines whether bottom padding is enabled or not
        /// </summary>
        /// <param name="view"> Currently selected BindableObject</param>
        /// <returns>True or False</returns>
        public static bool GetBottomPadding(BindableObject view) =>
            (bool)view.GetValue(BottomPaddingProperty);

        /// <summary>
        /// Sets the value of bottom padding property explicitly
        /// </summary>
        /// <param name="view">Currently selected BindableObject</param>
        /// <param name="value">True or False</param>
        public static void SetBottomPadding(BindableObject view, bool value) =>
            view.SetValue(BottomPaddingProperty, value);
    }
}
