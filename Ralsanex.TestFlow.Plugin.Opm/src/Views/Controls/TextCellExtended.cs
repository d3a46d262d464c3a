using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
    /// <summary>
    /// TextCell with a flag that asks the platform renderer for a disclosure indicator.
    /// </summary>
    public class TextCellExtended : TextCell
    {
        public static readonly BindableProperty ShowDisclosureProperty =
            BindableProperty.Create("ShowDisclosure", typeof(bool), typeof(TextCellExtended), false, BindingMode.TwoWay);

        public bool ShowDisclosure
        {
            get { return (bool)GetValue(ShowDisclosureProperty); }
            set { SetValue(ShowDisclosureProperty, value); }
        }
    }
}
