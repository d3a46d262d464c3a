/*
 * Code-behind for a compiled XAML content view that only loads its layout in the constructor and
 * adds no state or behaviour of its own.
 */
using Ralsanex.Fip.ViewModels.ViewModels;
using Ralsanex.Fip.ViewModels.ViewModels.TestConfigurations;
using FipMobile.Ui.Resources.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace FipMobile.Ui.TestConfiguration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestConfigListAndSelectionView : ContentView
    {
        public TestConfigListAndSelectionView()
        {
            InitializeComponent();
        }
    }
}
