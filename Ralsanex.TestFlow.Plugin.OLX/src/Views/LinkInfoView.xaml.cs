/*
 * Builds a Xamarin.Forms view, takes its LinkInfoViewModel from the container as binding context,
 * and sets the verdict label's minimum width.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkInfoView : ContentView
	{
		public LinkInfoView ()
		{
            var viewmodel = Factory.IocInstance.Get<LinkInfoViewModel>();
            InitializeComponent();

            this.BindingContext = viewmodel;
            // VerdictLabel is assigned by InitializeComponent, so this must come after it.
            VerdictLabel.MinimumWidthRequest = 210;
        }
	}
}
