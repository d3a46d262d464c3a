/*
 * Adds one bindable bool, ShowDisclosure, to TextCell; it defaults to false and uses the default
 * binding mode, and nothing in this class reads it.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    /// <summary>
    /// Text cell that can show a disclosure indicator.
    /// </summary>
    public class TextCellExtended : TextCell
    {
        public static readonly BindableProperty ShowDisclosureProperty =
            BindableProperty.Create("ShowDisclosure", typeof(bool), typeof(TextCellExtended), false);

        public bool ShowDisclosure
        {
            get { return (bool)GetValue(ShowDisclosureProperty); }
            set { SetValue(ShowDisclosureProperty, value); }
        }
    }
}
