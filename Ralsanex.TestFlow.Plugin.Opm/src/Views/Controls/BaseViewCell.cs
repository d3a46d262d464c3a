using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
    /// <summary>
    /// Base of the manual result cells, with a bindable selection flag.
    /// </summary>
    public class BaseViewCell : ViewCell
    {
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create("IsSelected", typeof(bool), typeof(BaseViewCell), false, BindingMode.OneWay);

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
    }
}
