/*
 * Adds a bindable SeperatorVisible property to TableView that stores a SeparatorVisibility value,
 * defaulting to Default with one-way binding.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    public class CustomTableView : TableView
    {
        public static readonly BindableProperty SeperatorVisibleProperty =
            BindableProperty.Create(
                propertyName: nameof(SeperatorVisible),
                returnType: typeof(SeparatorVisibility),
                declaringType: typeof(CustomTableView),
                defaultValue: SeparatorVisibility.Default,
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Wraps the bindable property, so bindings, styles and code all read and write the same
        /// stored value.
        /// </summary>
        public SeparatorVisibility SeperatorVisible
        {
            get => (SeparatorVisibility)GetValue(SeperatorVisibleProperty);
            set => SetValue(SeperatorVisibleProperty, value);
        }
    }
}
