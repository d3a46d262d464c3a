/*
 * Builds in code a centred modal popup with a title, a short and a long message, a running
 * activity indicator and one cancel button, all bound to FirmwareWarningViewModel. The view model
 * supplies every text and the cancel command, so the popup holds no state of its own. Neither a
 * background tap nor the back button closes it, so leaving it depends on what that command does.
 */
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    /// <summary>
    /// Shown while the meter's firmware is updated; its only button cancels the update.
    /// </summary>
    public sealed class FirmwareWarningPopup : PopupPage
    {
        public FirmwareWarningPopup(FirmwareWarningViewModel viewModel)
        {
            // The nameof paths below resolve against this context, and nameof keeps them in step
            // when view model properties are renamed.
            BindingContext = viewModel;
            // Keeps a tap outside the frame from closing the popup while the update runs.
            CloseWhenBackgroundIsClicked = false;

            var title = new Label { FontSize = 20, TextColor = Color.DodgerBlue, Margin = new Thickness(15, 15, 10, 0) };
            title.SetBinding(Label.TextProperty, nameof(FirmwareWarningViewModel.FirmwareWarningTitle));
            var messageShort = new Label { FontSize = 16, TextColor = Color.Black, Margin = new Thickness(15, 15, 10, 0) };
            messageShort.SetBinding(Label.TextProperty, nameof(FirmwareWarningViewModel.FirmwareMessageShort));
            var messageLong = new Label { FontSize = 16, TextColor = Color.Black, Margin = new Thickness(15, 5, 10, 0) };
            messageLong.SetBinding(Label.TextProperty, nameof(FirmwareWarningViewModel.FirmwareMessageLong));
            var cancel = new Button { BackgroundColor = Color.Transparent, TextColor = Color.DodgerBlue, HorizontalOptions = LayoutOptions.EndAndExpand };
            cancel.SetBinding(Button.TextProperty, nameof(FirmwareWarningViewModel.CancelUpdate));
            cancel.SetBinding(Button.CommandProperty, nameof(FirmwareWarningViewModel.CancelFirmwareUpdateCommand));

            // The frame is 300 wide and centred, and its children stack top to bottom as title,
            // short message, long message, spinner and cancel button.
            Content = new Frame
            {
                BackgroundColor = Color.FromHex("#EFEFF4"),
                CornerRadius = 10,
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout { Children = { title, messageShort, messageLong, new ActivityIndicator { IsRunning = true, Color = Color.FromHex("#009DD6") }, cancel } }
            };
        }

        /// <summary>
        /// The back button does not close the popup while the update runs.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
