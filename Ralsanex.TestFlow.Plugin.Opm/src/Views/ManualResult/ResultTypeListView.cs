/*
 * iOS picker for the measurement type. It lists ManualResultTypeList, with each row's type shown
 * as text by ManualResultTypeConverter. Tapping a row that is not already selected resets the
 * list, sets that type on the view model and marks the row selected. The list's height is bound to
 * the view model's Height.
 */
using Ralsanex.TestFlow.Plugin.Opm.Views.Converter;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using TypeConverter = System.ComponentModel.TypeConverterAttribute;
using Xamarin.Forms.Internals;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    public class ResultTypeListView : ListView
    {
        private ManualResultTypeViewModel manualResultViewModel;
        
        public ResultTypeListView()
        {
            HasUnevenRows = true;
            SeparatorColor = Color.LightGray;
            BackgroundColor = Color.White;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            RowHeight = 44;
            SetBinding(ItemsSourceProperty, new Binding("ManualResultTypeList"));
            // HeightRequest follows the Height property of the binding context, so the view model
            // controls how tall the list is.
            SetBinding(HeightRequestProperty, new Binding("Height"));
            ItemTemplate = new DataTemplate(typeof(ResultTypeCell));
            ItemTapped += ResultTypeListView_ItemTapped;
        }

        /// <summary>
        /// Ignores items that are not type rows and rows already selected.
        /// ResetManualResultTypeList runs before the new type is set, and the row is marked
        /// selected afterwards. The handler uses the cached view model without a null check.
        /// </summary>
        private void ResultTypeListView_ItemTapped(object sender, ItemTappedEventArgs e) {
            ManualResultTypeListModel manualResultTypeListModel = e.Item as ManualResultTypeListModel;
            if (manualResultTypeListModel != null && !manualResultTypeListModel.IsSelected)
            {
                manualResultViewModel.ResetManualResultTypeList();
                manualResultViewModel.SetManualResultType(manualResultTypeListModel.ManualResultType);
                manualResultTypeListModel.IsSelected = true;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Cached for the tap handler; the as-cast leaves it null for any other context type.
            manualResultViewModel = BindingContext as ManualResultTypeViewModel;
        }

        internal class ResultTypeCell : BaseViewCell
        {
            public ResultTypeCell()
            {
                var label = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20, 0, 0, 0),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 16
                };

                label.SetBinding(Label.TextProperty, new Binding("ManualResultType", converter: new ManualResultTypeConverter()));
                // The cell's IsSelected is bound two-way to the row model's IsSelected flag.
                this.SetBinding(IsSelectedProperty, new Binding("IsSelected", BindingMode.TwoWay));
                View = label;
            }
        }
    }
}
