/*
 * Code-behind for a XAML content view used as one line of a list item; the constructor only loads
 * its markup.
 */
using Ralsanex.Fip.Models.Configuration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FipMobile.Ui.TestConfiguration
{
    public partial class TestConfigListViewItemLine : ContentView 
    {
        public TestConfigListViewItemLine()
        {
            InitializeComponent();
        }
    }
}
