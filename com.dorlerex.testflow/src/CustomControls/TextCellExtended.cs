/*
 * Extends TextCell with two bindable flags, ShowDisclosure and ShowCheckmark, both two-way by
 * default. The cell only holds them; drawing a disclosure indicator or checkmark happens wherever
 * the cell is rendered.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class TextCellExtended : TextCell
    {
        
                public static readonly BindableProperty ShowDisclosureProperty =
           BindableProperty.Create("ShowDisclosure", typeof(bool),
                                    typeof(TextCellExtended),
                                    null,
                                    BindingMode.TwoWay);

        public bool ShowDisclosure
        {
            get { return (bool)GetValue(ShowDisclosureProperty); }
            set { SetValue(ShowDisclosureProperty, value); }
        }

        /// <summary>
        /// Built the same way as ShowDisclosureProperty; the two flags are independent, so both may
        /// be true at once.
        /// </summary>
        public static readonly BindableProperty ShowCheckmarkProperty =
           BindableProperty.Create("ShowCheckmark", typeof(bool),
                                    typeof(TextCellExtended),
                                    null,
                                    BindingMode.TwoWay);

        public bool ShowCheckmark
        {
            get { return (bool)GetValue(ShowCheckmarkProperty); }
            set { SetValue(ShowCheckmarkProperty, value); }
        }

    }
}
