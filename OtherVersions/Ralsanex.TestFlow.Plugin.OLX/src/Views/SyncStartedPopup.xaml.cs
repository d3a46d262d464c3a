/*
 * Popup page that, after loading its XAML, binds to a SyncStartedViewModel resolved from the IoC
 * container.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    public partial class SyncStartedPopup : PopupPage
    {
        public SyncStartedPopup()
        {
            InitializeComponent();
            var vm = Factory.IocInstance.Get<SyncStartedViewModel>();
            BindingContext = vm;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the user taps outside it.
            return false;
        }
    }
}
