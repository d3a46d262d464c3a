/*
 * Code-behind for a XAML content view used as a list item; its constructor only loads the compiled
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FipMobile.Ui.TestConfiguration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestConfigListViewItem : ContentView
    {
        public TestConfigListViewItem()
        {
            InitializeComponent();
        }
    }
}
