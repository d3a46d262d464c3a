using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    /// <summary>
    /// Popup with a running activity indicator, shown while a long operation runs.
    /// </summary>
    public class LoadingPopupPage : PopupPage
    {
        public LoadingPopupPage()
        {
            CloseWhenBackgroundIsClicked = false;
            Content = new Frame
            {
                BackgroundColor = Color.FromHex("#EFEFF4"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 15,
                Content = new ActivityIndicator { IsRunning = true, Color = Color.FromHex("#009DD6") }
            };
        }
    }
}
