/*
 * Builds the distance-unit settings page, with a different layout per platform. On iOS it shows a
 * grey grid holding a DistanceUnitListView. On Android it shows a BindableRadioGroup filled from
 * the view model's unit list. Both paths send the chosen unit to
 * DistanceUnitViewModel.SetDistanceUnit. The page and the list view each capture that view model
 * when their binding context changes, so a DistanceUnitViewModel must be the BindingContext before
 * the user picks a unit.
 */
using Xamarin.Forms;

using Ralsanex.TestFlowNG.ViewModels.Settings;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.App.Views.Create;
using Ralsanex.TestFlowNGMobile.App.Converters;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    public class DistanceUnitSettingPage : ContentPage
    {
        DistanceUnitViewModel viewModel;

        public DistanceUnitSettingPage()
        {
            Title = ResourceTestFlowMobile.SETTINGS_DISTANCE_UNIT;

            // Only iOS and Android are handled; on any other platform Content is left unset and
            // the page is empty.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // One star-width column and one auto-height row, with 25 units of top padding
                // above the list.
                Grid distanceUnitGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    IsVisible = true,
                    BackgroundColor = Color.FromHex("#ebebeb"),
                    ColumnDefinitions = { new ColumnDefinition() { Width = GridLength.Star } },
                    RowDefinitions = { new RowDefinition() { Height = GridLength.Auto } },
                    Padding = new Thickness(0, 25, 0, 0)
                };

                DistanceUnitListView distanceUnitListView = new DistanceUnitListView
                {
                    IsVisible = true
                };

                distanceUnitGrid.Children.Add(distanceUnitListView, 0, 0);

                this.Content = distanceUnitGrid;

            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                BindableRadioGroup<DistanceUnit> distanceUnitRadioGroup = new BindableRadioGroup<DistanceUnit>();
                // OneWay, so the radio group reads the unit list from the view model by property
                // name but never writes back to it.
                distanceUnitRadioGroup.SetBinding(BindableRadioGroup<DistanceUnit>.ItemsSourceProperty, DistanceUnitViewModel.PropertyDistanceUnitsList, BindingMode.OneWay);
                distanceUnitRadioGroup.CheckedChanged += DistanceUnitRadioGroup_CheckedChanged;

                StackLayout distanceUnitStackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(14, 0, 0, 0),
                    Orientation = StackOrientation.Vertical,
                    Children = { distanceUnitRadioGroup }
                };

                this.Content = distanceUnitStackLayout;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The as-cast leaves viewModel null when the context is any other type.
            viewModel = this.BindingContext as DistanceUnitViewModel;
        }

        /// <summary>
        /// Maps the checked button to a unit type by comparing its caption with the localized
        /// resource strings, so captions must equal DISTANCE_UNIT_IMPERIAL or DISTANCE_UNIT_METRIC
        /// exactly. Any other caption, a sender that is not a CustomRadioButton, or a button whose
        /// Id is -1 changes nothing.
        /// </summary>
        private void DistanceUnitRadioGroup_CheckedChanged(object sender, int e)
        {
            CustomRadioButton radio = sender as CustomRadioButton;
            if (radio != default(CustomRadioButton))
            {
                if (radio.Id != -1)
                {
                    if (radio.Text == ResourceTestFlowMobile.DISTANCE_UNIT_IMPERIAL)
                    {
                        viewModel.SetDistanceUnit(DistanceUnitType.Imperial);
                    }
                    else if (radio.Text == ResourceTestFlowMobile.DISTANCE_UNIT_METRIC)
                    {
                        viewModel.SetDistanceUnit(DistanceUnitType.Metric);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A list view for iOS whose rows, height and selected state all come from
    /// DistanceUnitViewModel through bindings.
    /// </summary>
    public class DistanceUnitListView : ListViewWithoutScroll
    {
        DistanceUnitViewModel distanceUnitViewModel;

        public DistanceUnitListView()
        {
            HasUnevenRows = true;

            SeparatorColor = Color.LightGray;
            BackgroundColor = Color.White;

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            // HasUnevenRows is set, and each row also asks for a height of 44.
            RowHeight = 44;

            this.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding(DistanceUnitViewModel.PropertyDistanceUnitsList));
            // The height comes from the view model's height property rather than from the row
            // count.
            this.SetBinding(HeightRequestProperty, new Binding(DistanceUnitViewModel.PropertyHeight));

            ItemTemplate = new DataTemplate(typeof(DistanceUnitCell));

            ItemTapped += DistanceUnitListView_ItemTapped;
        }

        private void DistanceUnitListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            DistanceUnit unit = e.Item as DistanceUnit;

            // Tapping a unit that is already selected does nothing. The tapped item is flagged
            // last, after the reset and SetDistanceUnit calls, so it ends up selected whatever
            // those calls do to the list.
            if (unit != null && unit.IsSelected != true)
            {
                distanceUnitViewModel.ResetDistanceUnitList();
                distanceUnitViewModel.SetDistanceUnit(unit.DistanceUnitType);
                unit.IsSelected = true;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            distanceUnitViewModel = this.BindingContext as DistanceUnitViewModel;
        }

        /// <summary>
        /// A row that shows the unit type as text and mirrors the item's IsSelected flag.
        /// </summary>
        internal class DistanceUnitCell : BaseViewCell
        {
            public DistanceUnitCell()
            {
                var innerView = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20, 0, 0, 0),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 16
                };

                // The label text is the unit's DistanceUnitType passed through
                // DistanceUnitConverter, not a stored string.
                innerView.SetBinding(Label.TextProperty, new Binding(DistanceUnit.PropertyDistanceUnitType, converter: new DistanceUnitConverter()));
                View = innerView;

                // OneWay, so the cell follows the item's IsSelected flag but never changes it.
                this.SetBinding(IsSelectedProperty, DistanceUnit.PropertyIsSelected, BindingMode.OneWay);
            }
        }
    }
}
