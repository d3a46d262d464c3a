/*
 * Builds a settings-style table for editing one identifier. A tappable label cell shows the
 * identifier type, and two entry cells hold the 'from' and 'to' values, each bound two-way to an
 * EditIdentifierViewModel. The page keeps that view model from its binding context and calls it
 * from the entries' Completed handlers. Finishing 'from' copies it into 'to' and moves focus
 * there, and finishing 'to' calls CopyToFrom.
 */
namespace Ralsanex.TestFlowNGMobile.App.Views.Create;

using System;
using Ralsanex.TestFlowNGMobile.App.CustomControlRenderer;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Xamarin.Forms;

public class EditIdentifierPage : ContentView
{
    /// <summary>
    /// Refreshed on every binding context change, and null when the context is not an
    /// EditIdentifierViewModel. The Completed handlers use it directly, so a matching context must
    /// be in place before the user finishes an entry.
    /// </summary>
    private EditIdentifierViewModel viewModel;
    /// <summary>
    /// Kept as a field so that FromIdentifierCellUpdated can move focus to the 'to' entry.
    /// </summary>
    private readonly EditIdentifierEntryCell identifierToCell;

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        viewModel = BindingContext as EditIdentifierViewModel;
    }

    public EditIdentifierPage()
    {
        // iOS keeps the table's default separators and other platforms hide them. On Android the
        // label cell draws its own bottom rule instead.
        SeparatorVisibility showSeparators = Device.RuntimePlatform == Device.iOS
                ? SeparatorVisibility.Default
                : SeparatorVisibility.None;

        var backgroundColor = Device.RuntimePlatform == Device.iOS
            ? Color.FromHex("#efeff4")
            : Color.White;

        // HasUnevenRows lets each row take its cell's own height, such as the label wrapper's 43
        // or the entry's 50, rather than a fixed row height.
        var root = new BaseCustomTableView
        {
            SeparatorVisible = showSeparators,
            HasUnevenRows = true,
            Intent = TableIntent.Settings,
            BackgroundColor = backgroundColor,
        };

        // Tableroot holds the definition for page
        var pageTableRoot = new TableRoot();

        // Connect the cells to the root
        root.Root = pageTableRoot;

        // Section for Identifier Label
        var identifierLabelSection = new TableSection
        {
            Title = MobileResources.ResourceTestFlowMobile.TABLESECTION_IDENTIFIER,
            TextColor = TestFlowNgMobileApplication.MainForegroundColor()
        };

        // Cell for type of identifier (ie DC, NA), content provided by IdentifierType
        var typeLabelCell = new EditIdentifierLabelCell();

        identifierLabelSection.Add(typeLabelCell);
        pageTableRoot.Add(identifierLabelSection);

        // Section for Identifier from and to
        var identifierSection = new TableSection
        {
            Title = MobileResources.ResourceTestFlowMobile.TABLESECTION_IDENTIFIER_FROM,
            TextColor = TestFlowNgMobileApplication.MainForegroundColor()
        };

        // Cell for entry of 'from' for identifier
        // Tab to this field will set 'to' value to same value
        var identifierFromCell = new EditIdentifierEntryCell();

        // Typing updates the view model's 'from' value and model changes refresh the entry. The
        // cell's View is the Entry itself, which is why it can be cast to Entry to hook Completed.
        identifierFromCell.View.SetBinding(
                Entry.TextProperty,
                EditIdentifierViewModel.PropertyTestIdentifierFrom,
                mode: BindingMode.TwoWay);

        ((Entry)identifierFromCell.View).Completed += this.FromIdentifierCellUpdated;

        identifierSection.Add(identifierFromCell);

        pageTableRoot.Add(identifierSection);

        // Section for identifier to
        var identifierToSection = new TableSection
        {
            Title = MobileResources.ResourceTestFlowMobile.TABLESECTION_IDENTIFIER_TO,
            TextColor = TestFlowNgMobileApplication.MainForegroundColor()
        };

        // Cell for entry of 'to' for identifier
        this.identifierToCell = new EditIdentifierEntryCell();

        // Same two-way binding for the 'to' value, on the cell kept in identifierToCell.
        this.identifierToCell.View.SetBinding(
                Entry.TextProperty,
                EditIdentifierViewModel.PropertyTestIdentifierTo,
                mode: BindingMode.TwoWay);

        ((Entry)this.identifierToCell.View).Completed += this.ToIdentifierCellUpdated;

        identifierToSection.Add(this.identifierToCell);
        pageTableRoot.Add(identifierToSection);

        // Add the TableView to the parent StackLayout or Content
        Content = root;
    }

    private void FromIdentifierCellUpdated(object sender, EventArgs e)
    {
        // The copy runs first and focus moves afterwards, so the user lands in the 'to' entry once
        // it has been given the 'from' value.
        this.viewModel.CopyFromTo();
        this.identifierToCell.View.Focus();
    }

    private void ToIdentifierCellUpdated(object sender, EventArgs e)
    {
        // What CopyToFrom copies is decided by the view model; this handler only forwards the
        // Completed event.
        this.viewModel.CopyToFrom();
    }
}

internal class EditIdentifierLabelCell : BaseViewCell
{
    public EditIdentifierLabelCell()
    {
        // Left padding is 6 on iOS and 16 on other platforms, with 10 at top and right on both.
        var padding = Device.RuntimePlatform == Device.iOS ? new Thickness(6, 10, 10, 0) : new Thickness(16, 10, 10, 0);

        var identifierTypeLabel = new Label
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.End,
            HeightRequest = 40,
            LineBreakMode = LineBreakMode.TailTruncation,
            FontSize = 16
        };

        var bottomBoarder = new BoxView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.EndAndExpand,
            HeightRequest = 1,
            Color = Color.Black
        };

        // The label shows the view model's identifier type, such as DC or NA, and is bound one-way
        // by default.
        identifierTypeLabel.SetBinding(Label.TextProperty, EditIdentifierViewModel.PropertyTestIdentifierType);

        var labelWrapper = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            HeightRequest = 43,
            Padding = padding,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            BackgroundColor = Color.White,
            Children = { identifierTypeLabel }
        };

        // Cell has bottom border on Android
        if (Device.RuntimePlatform == Device.Android)
        {
            // Only Android gets this 1-unit black rule under the label. iOS relies on the table's
            // separators instead.
            labelWrapper.Children.Add(bottomBoarder);
        }

        // Marks the cell as a disclosure cell through the inherited IsDisclosure flag.
        this.IsDisclosure = true;

        // Gesture to handle tap on cell, used to display identifier menu
        var gestureRecognizer = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1
        };

        // The command comes from the view model's tapped-identifier command. Because the
        // recognizer is attached to the wrapper stack, a single tap anywhere in the cell fires it.
        gestureRecognizer.SetBinding(
               TapGestureRecognizer.CommandProperty,
               EditIdentifierViewModel.PropertyTappedIdentifierCommand);

        labelWrapper.GestureRecognizers.Add(gestureRecognizer);

        View = labelWrapper;
    }
}

internal class EditIdentifierEntryCell : BaseViewCell
{
    public EditIdentifierEntryCell()
    {
        // The entry has no horizontal margin on iOS and 10 on each side elsewhere.
        var padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, 0) : new Thickness(10, 0, 10, 0);

        var identifierTo = new Entry
        {
            HorizontalTextAlignment = TextAlignment.Start,
            BackgroundColor = Color.White,
            HeightRequest = 50,
            Margin = padding,
            MaxLength = 256,
            FontSize = 16
        };

        // The Entry becomes the cell's View directly, which the page relies on when it casts View
        // to Entry. MaxLength caps input at 256 characters.
        View = identifierTo;
    }
}
