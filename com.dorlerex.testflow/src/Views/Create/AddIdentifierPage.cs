/*
 * Builds a scrollable view with a bold identifiers header above an AddIdentifiersListView, and
 * styles the header differently on iOS and on other platforms. The view sets no binding context of
 * its own, so the header's visibility binding resolves against whatever context it inherits. The
 * list itself is always visible.
 */
namespace Ralsanex.TestFlowNGMobile.App.Views.Create;

using Ralsanex.TestFlowNG.ViewModels.Create;
using Xamarin.Forms;

public class AddIdentifierPage : ContentView
{
    public AddIdentifierPage()
    {
        // Colors
        var backgroundColor = Device.RuntimePlatform == Device.iOS
            ? Color.FromHex("#efeff4")
            : Color.Transparent;

        var identifiersColor = TestFlowNgMobileApplication.MainForegroundColor();

        // iOS shows the header in upper case; other platforms use the resource text as is, since
        // string.Format with "{0}" only returns the string unchanged.
        var headerText = Device.RuntimePlatform == Device.iOS
            ? string.Format("{0}", MobileResources.ResourceTestFlowMobile.IDENTIFIERS.ToUpper())
            : string.Format("{0}", MobileResources.ResourceTestFlowMobile.IDENTIFIERS);

        var identifierHeaderText = new Label
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.End,
            BackgroundColor = Color.Transparent,
            LineBreakMode = LineBreakMode.TailTruncation,
            TextColor = identifiersColor,
            Text = headerText,
            FontAttributes = FontAttributes.Bold,
            FontSize = 16,
            Margin = new Thickness(10, 0, 0, 0),
        };

        // The thin gray rule under the header text appears only on platforms other than iOS.
        var userDefinedBottomBorder = Device.RuntimePlatform != Device.iOS;

        var identifiersGroupingHeaderGap = new BoxView
        {
            HeightRequest = 0.3,
            BackgroundColor = Color.LightGray,
            IsVisible = userDefinedBottomBorder,
        };

        var headerWrapper = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            BackgroundColor = backgroundColor,
            Padding = new Thickness(0, 5, 0, 5),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Start,
            Children =
            {
                identifierHeaderText,
                identifiersGroupingHeaderGap,
            }
        };

        // When ShowIdentifierList is false this hides the whole header, text and rule together.
        // The list below has no such binding and stays visible.
        headerWrapper.SetBinding(IsVisibleProperty, nameof(AddIdentifierViewModel.ShowIdentifierList));

        var identifierListView = new AddIdentifiersListView
        {
            IsVisible = true,

            // To keep the footerline from showing
            Footer = string.Empty
        };

        // Define stacklayout for table page
        var selectTablePage = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.White,
            Children =
            {
                headerWrapper,
                identifierListView
            }
        };

        // Content of this page
        var scrollTable = new ScrollView
        {
            Content = selectTablePage,
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        // Wrapping the stack in a ScrollView lets the header and list scroll together when they
        // are taller than the screen.
        Content = scrollTable;
    }
}
