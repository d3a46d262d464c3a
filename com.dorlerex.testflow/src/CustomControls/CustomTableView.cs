/*
 * A table view built on BaseCustomTableView that adds a FooterText string, kept in an attached
 * bindable property that defaults to null. The value can be read through the instance property, or
 * through GetFooterText for any bindable object.
 */
using Ralsanex.TestFlowNGMobile.App.CustomControlRenderer;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
	public class CustomTableView : BaseCustomTableView
	{
        public string FooterText
        {
            get => (string)GetValue(FooterTextProperty);
            set => SetValue(FooterTextProperty, value);
        }

        public static readonly BindableProperty FooterTextProperty = BindableProperty.CreateAttached
                                               ("FooterText", typeof(string), typeof(CustomTableView), default(string));

        public static string GetFooterText(BindableObject view)
        {
            return (string)view.GetValue(FooterTextProperty);
        }

        public CustomTableView()
        {
            
        }
    }
}
