/*
 * Adds a bindable Footer string to TableView, null by default and two-way by default; the class
 * only holds the text and places nothing on screen itself.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class ExtendedTableView : TableView
    {
        public static readonly BindableProperty FooterProperty =
           BindableProperty.Create("FooterProperty", typeof(string),
                                    typeof(ExtendedTableView),
                                    null,
                                    BindingMode.TwoWay);

        public string Footer
        {
            get { return (string)GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }


    }
}
