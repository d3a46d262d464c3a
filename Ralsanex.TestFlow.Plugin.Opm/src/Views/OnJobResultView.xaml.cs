/*
 * Shows an on-job result screen whose XAML bindings use a view model resolved from the IoC
 * container at construction.
 */
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class OnJobResultView : ContentView
    {
        private readonly OnJobResultViewModel viewModel;

        public OnJobResultView ()
        {
            viewModel = Factory.IocInstance.Get<OnJobResultViewModel> ();
            BindingContext = viewModel;

            // BindingContext is assigned first, so child elements created here inherit the view
            // model as they are added.
            InitializeComponent ();
        }
    }
}
