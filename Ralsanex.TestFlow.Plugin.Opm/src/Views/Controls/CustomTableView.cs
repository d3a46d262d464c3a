/*
 * A TableView subclass that adds a bindable SeparatorVisible setting and only stores that value.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
    public sealed class CustomTableView : TableView
    {
        /// <summary>
        /// Defaults to SeparatorVisibility.Default; the registered name matches the property so
        /// bindings and XAML resolve it.
        /// </summary>
        public static readonly BindableProperty SeparatorVisibleProperty = BindableProperty.Create("SeparatorVisible", typeof(SeparatorVisibility), typeof(CustomTableView), SeparatorVisibility.Default);

        public SeparatorVisibility SeparatorVisible
        {
            get { return (SeparatorVisibility)GetValue(SeparatorVisibleProperty); }
            set { SetValue(SeparatorVisibleProperty, value); }
        }
    }
}
