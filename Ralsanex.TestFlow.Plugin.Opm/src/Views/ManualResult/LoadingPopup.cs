/*
 * Full-screen popup that shows a running spinner above the saving-result text on a dimmed
 * background. Neither a background tap nor the back button closes it, so it stays up until some
 * other code removes it.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using OpmResources = Ralsanex.TestFlow.Plugin.Opm.Resources.Resources;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    public class LoadingPopup : PopupPage
    {
        public LoadingPopup()
        {
            // A translucent black overlay dims the page behind the popup.
            BackgroundColor = Color.FromHex("#80000000");
            // Background taps are ignored, so the user cannot dismiss the popup by tapping outside
            // the content.
            CloseWhenBackgroundIsClicked = false;

            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };

            var indicator = new ActivityIndicator
            {
                Color = Color.White,
                Scale = 1,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var label = new Label
            {
                Text = OpmResources.SavingResult,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            
            layout.Children.Add(indicator);
            layout.Children.Add(label);

            Content = layout;
        }
        /// <summary>
        /// Returning true marks the back press as handled, so the popup stays open; the popup
        /// itself runs no code of its own for it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
