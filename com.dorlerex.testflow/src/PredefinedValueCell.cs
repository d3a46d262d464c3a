/*
 * Table cell that shows one predefined value in the iOS list. It holds a single label with the
 * item's DisplayName, truncated at the end, and keeps the cell's selection state in step with the
 * item's IsSelected flag.
 */
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.App.Views.Create;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App
{
    class PredefinedValueCell : BaseViewCell
    {
        internal PredefinedValueCell()
        {
           SetViewCellForIos();
        }

        private void SetViewCellForIos()
        {
            Label label = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16
            };

            label.SetBinding(Label.TextProperty, new Binding(nameof(PredefinedViewModel.DisplayName), BindingMode.Default));
            // Two-way, so setting IsSelected on the cell in ValueItem_Tapped writes back to the
            // item, and clearing the item's flag deselects the cell.
            SetBinding(IsSelectedProperty, new Binding(nameof(PredefinedViewModel.IsSelected), BindingMode.TwoWay));

            View = label;
        }
    }
}
