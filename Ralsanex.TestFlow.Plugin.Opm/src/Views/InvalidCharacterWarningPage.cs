/*
 * Builds in code a centred popup with a title, one message and an OK button, each bound to
 * InvalidCharacterWarningViewModel. The OK button runs the view model's
 * CancelInvalidCharacterCommand, and the back button is swallowed.
 */
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    /// <summary>
    /// Tells that a report field holds a character the report cannot take; OK closes it.
    /// </summary>
    public sealed class InvalidCharacterWarningPage : PopupPage
    {
        public InvalidCharacterWarningPage(InvalidCharacterWarningViewModel viewModel)
        {
            // Unlike the firmware popup, CloseWhenBackgroundIsClicked is left at its default here.
            BindingContext = viewModel;

            var title = new Label { FontSize = 20, TextColor = Color.DodgerBlue, Margin = new Thickness(15, 15, 10, 0) };
            title.SetBinding(Label.TextProperty, nameof(InvalidCharacterWarningViewModel.InvalidCharacterWarningTitle));
            var message = new Label { FontSize = 16, TextColor = Color.Black, Margin = new Thickness(15, 15, 10, 0) };
            message.SetBinding(Label.TextProperty, nameof(InvalidCharacterWarningViewModel.InvalidCharacterMessageLong));
            var ok = new Button { BackgroundColor = Color.Transparent, TextColor = Color.DodgerBlue, HorizontalOptions = LayoutOptions.EndAndExpand };
            ok.SetBinding(Button.TextProperty, nameof(InvalidCharacterWarningViewModel.OkInvalidCharacter));
            // The button text comes from OkInvalidCharacter, while its command is
            // CancelInvalidCharacterCommand. Both paths must name existing view model properties,
            // or the binding stays empty without any error.
            ok.SetBinding(Button.CommandProperty, nameof(InvalidCharacterWarningViewModel.CancelInvalidCharacterCommand));

            Content = new Frame
            {
                BackgroundColor = Color.FromHex("#EFEFF4"),
                CornerRadius = 10,
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout { Children = { title, message, ok } }
            };
        }

        /// <summary>
        /// Only the OK button closes the popup.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
