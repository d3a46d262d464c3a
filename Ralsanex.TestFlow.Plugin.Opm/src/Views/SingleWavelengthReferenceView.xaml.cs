/*
 * Builds the references view: fetches its view model from the IoC container, loads the XAML, sets
 * the header title from localized resources, then binds the view model.
 */
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Xamarin.Forms;

using Ralsanex.TestFlow.Plugin.Opm.Resources;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    public partial class SingleWavelengthReferenceView : ContentView
    {
		public SingleWavelengthReferenceView ()
		{
			SingleWavelengthViewModel vm = Factory.IocInstance.Get<SingleWavelengthViewModel>();

            // This must run before HeaderTitle is used, because the named XAML element is created
            // here.
            InitializeComponent();
            HeaderTitle.Text = global::Ralsanex.TestFlow.Plugin.Opm.Resources.Resources.References;
            this.BindingContext = vm;
		}
    }
}
