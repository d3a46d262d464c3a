/*
 * Builds a list whose rows each show one IdentifierTypeModel item in one of several roles. Boolean
 * flags on that item choose the role, not separate templates. The list takes its items from an
 * IdentifierTypeList property of its binding context. Every row is an IdentifierCell that creates
 * all possible parts once and binds each part's visibility to a flag. Taps go back to the item's
 * add or remove command with the item itself as parameter, and separator text goes back to the
 * item only when the entry reports completion.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Create
{
    /// <summary>
    /// Which parts are visible depends on each item, so row heights vary and uneven rows are
    /// enabled. The template is given as a type, so the list constructs IdentifierCell objects
    /// itself as it needs them.
    /// </summary>
    public class AddIdentifiersListView : ListView
    {
        /**************************************************************************/
        /*                                   Constructor & Init Functions          /*
        /**************************************************************************/
        public AddIdentifiersListView()
        {
            HasUnevenRows = true;
            SeparatorColor = Color.LightGray;
            BackgroundColor = Color.Transparent;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            // The path is resolved against the list's BindingContext, which must expose
            // IdentifierTypeList. Each row's BindingContext then becomes its own item, and every
            // binding inside IdentifierCell resolves against that item.
            SetBinding(ItemsSourceProperty, new Binding("IdentifierTypeList", BindingMode.TwoWay));
            ItemTemplate = new DataTemplate(typeof(IdentifierCell));
        }

        /// <summary>
        /// One row template holds every part an item can show: an add icon on the left, and on the
        /// right stacked sections for a removable identifier, a separator entry, an add preview and
        /// two preview text styles. Each section's visibility is bound to its own flag. An item
        /// with all flags false shows only the white background, and one with several true flags
        /// shows several sections stacked.
        /// </summary>
        internal class IdentifierCell : BaseViewCell
        {
            /// <summary>
            /// Icon file names: AddIdentifierImage goes on the left add icon, RemoveIdentifierImage
            /// on the image whose tap runs the remove command.
            /// </summary>
            private const string AddIdentifierImage = "ic_tfm_list_add.png";
            private const string RemoveIdentifierImage = "ic_tfm_list_remove.png";

            public IdentifierCell()
            {
                var mainForeground = TestFlowNgMobileApplication.MainForegroundColor();
                // Left inset used only by the two preview text layouts: 5 on Android, 0 elsewhere.
                // For example, on Android the unselected preview text gets padding (5, 30, 0, 10),
                // elsewhere (0, 30, 0, 10).
                int androidMarginSofterKeysFix = RunningDevice.Current.OsVersion == PlatformOS.Android ? 5 : 0;

                var TextStackLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 16
                };
                // Name line of the identifier section. Tail truncation keeps a long name to a
                // single line.
                TextStackLabel.SetBinding(Label.TextProperty, IdentifierTypeModel.PropertyIdentifierTypeText);

                var DescriptionStackLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.LightGray,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 12
                };
                // Smaller grey second line with the item's detail text. It sits directly under the
                // name because the stack's spacing is 0.
                DescriptionStackLabel.SetBinding(Label.TextProperty, IdentifierTypeModel.PropertyIdentifierDetailText);
                var IdentifierStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 5, 0, 5),
                    BackgroundColor = Color.White,
                    Spacing = 0
                };
                IdentifierStackLayout.Children.Add(TextStackLabel);
                IdentifierStackLayout.Children.Add(DescriptionStackLabel);
                // Shown only for items flagged as identifiers. The remove icon binds the same
                // flag, so the two appear and disappear together.
                IdentifierStackLayout.SetBinding(VisualElement.IsVisibleProperty, IdentifierTypeModel.PropertyIsIdentifier);

                var identifierTapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                identifierTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, IdentifierTypeModel.PropertyAddIdentifierCommand);
                // Binding to "." passes the row's whole item as the command parameter, so one
                // command on the model can tell which row was tapped. Tapping the identifier text
                // runs the add command, the same one as the add icon and the add preview.
                identifierTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                IdentifierStackLayout.GestureRecognizers.Add(identifierTapGesture);

                var SeperatorBoxView = new BoxView
                {
                    HeightRequest = 0.6,
                    BackgroundColor = Color.LightGray
                };
                SeperatorBoxView.SetBinding(VisualElement.IsVisibleProperty, IdentifierTypeModel.PropertyIsSeparator);
                // iOS gets 5 above and 10 below the entry; other platforms get no margin. This
                // check uses Device.RuntimePlatform, while the insets above use RunningDevice.
                var entryMargin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 5, 0, 10) : new Thickness(0);
                // MaxLength of 3 caps what can be typed as a separator at three characters.
                var AddSeparatorEntry = new EntryControl
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 16,
                    Placeholder = ResourceTestFlowMobile.TEST_IDENTIFIER_SEPERATOR,
                    MaxLength = 3,
                    Margin = entryMargin
                };
                // OneWay: changes to the model's separator text appear in the entry, but typing
                // does not write back. Text reaches the model only through
                // AddSeparatorEntry_Completed, so text left without completing input is not
                // stored.
                AddSeparatorEntry.SetBinding(Entry.TextProperty, IdentifierTypeModel.PropertySeparatorText, BindingMode.OneWay);
                AddSeparatorEntry.Completed += AddSeparatorEntry_Completed;
                var SeperatorLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.White
                };
                SeperatorLayout.Children.Add(SeperatorBoxView);
                SeperatorLayout.Children.Add(AddSeparatorEntry);
                // The grey box and the entry both sit inside this layout, and all three bind to
                // the same separator flag.
                SeperatorLayout.SetBinding(VisualElement.IsVisibleProperty, IdentifierTypeModel.PropertyIsSeparator);

                var PreviewTextStackLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 16
                };
                PreviewTextStackLabel.SetBinding(Label.TextProperty, IdentifierTypeModel.PropertyIdentifierTypeText);

                var PreviewTextLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.White,
                    Margin = new Thickness(0, 10, 0, 10)
                };
                PreviewTextLayout.Children.Add(PreviewTextStackLabel);
                PreviewTextLayout.SetBinding(VisualElement.IsVisibleProperty, IdentifierTypeModel.PropertyIsAddIdentifier);
                // Visibility follows the add flag and the enabled state follows a separate flag,
                // so an add row can be shown while disabled. The left add icon binds the same
                // pair, keeping icon and text in the same state.
                PreviewTextLayout.SetBinding(VisualElement.IsEnabledProperty, IdentifierTypeModel.PropertyIsAddIdentifierEnabled);
                var addIdentifierTapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                addIdentifierTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, IdentifierTypeModel.PropertyAddIdentifierCommand);
                addIdentifierTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // Tapping the preview text runs the add command with the row's item, the same as
                // tapping the left icon.
                PreviewTextLayout.GestureRecognizers.Add(addIdentifierTapGesture);

                var UnselectedTextStackLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = mainForeground,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                };
                UnselectedTextStackLabel.SetBinding(Label.TextProperty, IdentifierTypeModel.PropertyIdentifierTypeText);

                // Bold text in the app's main foreground colour on a transparent background, shown
                // for items flagged IsPreviewIdentifier. The 30 top padding separates it from the
                // rows above.
                var UnselectedTextLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(androidMarginSofterKeysFix, 30, 0, 10)
                };
                UnselectedTextLayout.Children.Add(UnselectedTextStackLabel);
                UnselectedTextLayout.SetBinding(VisualElement.IsVisibleProperty, IdentifierTypeModel.PropertyIsPreviewIdentifier);

                var SelectedTextStackLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Black,
                    FontSize = 16
                };
                SelectedTextStackLabel.SetBinding(Label.TextProperty, IdentifierTypeModel.PropertyIdentifierTypeText);

                // Plain black text on white, shown for items flagged IsPreviewIdentifierItem. It
                // uses margin where the unselected style uses padding, with the same
                // platform-dependent left inset.
                var SelectedTextLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.White,
                    Margin = new Thickness(androidMarginSofterKeysFix, 10, 0, 10)
                };
                SelectedTextLayout.Children.Add(SelectedTextStackLabel);
                SelectedTextLayout.SetBinding(VisualElement.IsVisibleProperty, IdentifierTypeModel.PropertyIsPreviewIdentifierItem);

                // Shows the remove icon and, through the tap bound below, runs the remove command
                // with the row's item. It shares the identifier flag with the text beside it.
                var addIdentifierImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = RemoveIdentifierImage,
                    Margin = new Thickness(8, 0, 2, 0)
                };
                addIdentifierImage.SetBinding(VisualElement.IsVisibleProperty, IdentifierTypeModel.PropertyIsIdentifier);

                var removeTapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                removeTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, IdentifierTypeModel.PropertyRemoveIdentifierCommand);
                removeTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                addIdentifierImage.GestureRecognizers.Add(removeTapGesture);

                var addIdentifierImageLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };
                addIdentifierImageLayout.Children.Add(addIdentifierImage);
                // The icon is added first, so it sits left of the identifier text. This layout has
                // no visibility binding of its own, so for non-identifier items it stays in the
                // stack with no visible children.
                addIdentifierImageLayout.Children.Add(IdentifierStackLayout);

                // IsDisclosureProperty comes from the cell's base class and is bound TwoWay to the
                // item's disclosure flag, so a change on either side is carried to the other.
                this.SetBinding(IsDisclosureProperty, IdentifierTypeModel.PropertyIsDisclosure, BindingMode.TwoWay);

                var rightStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };
                // The order of these calls sets the vertical order of the sections: identifier,
                // separator, add preview, unselected preview, selected preview.
                rightStackLayout.Children.Add(addIdentifierImageLayout);
                rightStackLayout.Children.Add(SeperatorLayout);
                rightStackLayout.Children.Add(PreviewTextLayout);
                rightStackLayout.Children.Add(UnselectedTextLayout);
                rightStackLayout.Children.Add(SelectedTextLayout);

                var LeftStackImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = AddIdentifierImage,
                    Margin = new Thickness(8, 0, 2, 0)
                };
                // Add icon on the left, shown and enabled by the same two flags as the add preview
                // text.
                LeftStackImage.SetBinding(VisualElement.IsVisibleProperty, IdentifierTypeModel.PropertyIsAddIdentifier);
                LeftStackImage.SetBinding(VisualElement.IsEnabledProperty, IdentifierTypeModel.PropertyIsAddIdentifierEnabled);
                var leftTapGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                leftTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, IdentifierTypeModel.PropertyAddIdentifierCommand);
                leftTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                LeftStackImage.GestureRecognizers.Add(leftTapGesture);
                var leftStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White
                };
                leftStackLayout.Children.Add(LeftStackImage);
                this.SetBinding(IsDisclosureProperty, IdentifierTypeModel.PropertyIsDisclosure, BindingMode.TwoWay);

                // Left margin of the whole row: 8 on Android, 4 elsewhere.
                int androidMargin = RunningDevice.Current.OsVersion == PlatformOS.Android ? 8 : 4;
                var mainHorzStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    Margin = new Thickness(androidMargin, 0, 0, 0)
                };
                mainHorzStackLayout.Children.Add(leftStackLayout);
                mainHorzStackLayout.Children.Add(rightStackLayout);

                // The horizontal stack becomes the cell's content: the add icon column first, then
                // the stacked sections filling the remaining width.
                View = mainHorzStackLayout;
            }

            /// <summary>
            /// Copies the entry's text to the item's SeparatorText when the user completes input,
            /// since the binding itself runs only from model to entry. If the sender is not an
            /// EntryControl or its BindingContext is not an IdentifierTypeModel, nothing is
            /// written.
            /// </summary>
            private void AddSeparatorEntry_Completed(object sender, EventArgs e)
            {
                if (sender is EntryControl entry)
                {
                    if (entry.BindingContext is IdentifierTypeModel bindingContext)
                    {
                        // The entry inherits its BindingContext from the cell, so this writes to
                        // the row's own item.
                        bindingContext.SeparatorText = entry.Text;
                    }
                }
            }
        }
    }
}
