/*
 * Code-behind for the master-detail main page; its XAML is compiled ahead of time and loaded by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
