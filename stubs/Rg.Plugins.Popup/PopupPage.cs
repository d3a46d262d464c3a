// Stand-in for Rg.Plugins.Popup's PopupPage: a content page shown over the current page through
// PopupNavigation, with the background-click and animation settings its XAML and code set.
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>
        /// Called when the area around the content is touched; returning true asks for the popup
        /// to be closed. The default follows CloseWhenBackgroundIsClicked.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        /// <summary>
        /// A popup does not keep the back button unless a subclass does, so back closes it; the
        /// base page's handling (popping a modal page of the application) is not a popup's.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
