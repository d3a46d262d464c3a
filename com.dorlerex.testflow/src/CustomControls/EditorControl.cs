/*
 * Extends Editor with a bindable Placeholder string, null by default and two-way by default; the
 * class only stores the value and displays nothing itself.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class EditorControl : Editor
    {
        public static readonly BindableProperty PlaceholderProperty =

            BindableProperty.Create("Placeholder", typeof(string),

                                    typeof(EditorControl),

                                    null,

                                    BindingMode.TwoWay);
        
        public string Placeholder

        {

            get { return (string)GetValue(PlaceholderProperty); }

            set { SetValue(PlaceholderProperty, value); }

        }
    }
}
