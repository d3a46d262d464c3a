/*
 * A table cell whose only view is an entry for a custom value, with the cell's IsSelected bound
 * two-way to the PredefinedViewModel given as its binding context.
 */
using Ralsanex.TestFlowNG.ViewModels;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.App.Views.Create;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App
{
    class CustomValueCell : BaseViewCell
    {
        /// <summary>
        /// Kept as a field so the unfocus handler can disable the same entry.
        /// </summary>
        private EntryControl customValueEntry;

        internal CustomValueCell()
        {
            // Starts disabled. The page's tap handler enables and focuses it, and losing focus
            // disables it again.
            this.customValueEntry = new EntryControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0),
                FontSize = 16,
                MaxLength = JobPropertiesPredefinedPage.CustomEntryMaxLength,
                Placeholder = Ralsanex.TestFlowNGMobile.MobileResources.ResourceTestFlowMobile.CUSTOM_PREDEFINED_VALUE,
                IsEnabled = false
            };

            customValueEntry.Unfocused += CustomValueEntry_Unfocused;

            // Typed text is stored two-way in the custom PredefinedViewModel's DisplayName.
            customValueEntry.SetBinding(Entry.TextProperty, new Binding(nameof(PredefinedViewModel.DisplayName), BindingMode.TwoWay));
            // The page's tap handler casts View back to Entry, so View must stay this entry.
            View = customValueEntry;
            // No source is given, so IsSelected resolves against the cell's BindingContext, which
            // the page sets after construction.
            SetBinding(IsSelectedProperty, new Binding(nameof(PredefinedViewModel.IsSelected), BindingMode.TwoWay));
        }

        private void CustomValueEntry_Unfocused(object sender, FocusEventArgs e)
        {
            customValueEntry.IsEnabled = false;
        }
    }    
}
