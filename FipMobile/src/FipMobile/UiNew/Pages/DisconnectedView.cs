/*
 * Base for views shown while no probe is connected. It binds a DisconnectedViewModel and ties that
 * model's detection to activation: Activate starts detection and shows the view, and Deactivate
 * stops detection and hides it.
 */
using Ralsanex.Fip.ViewModels.ViewModels.Connection;
using Xamarin.Forms;

namespace FipMobile.UiNew.Pages
{
    abstract class DisconnectedView : ContentView, IActivableView
    {
        protected readonly DisconnectedViewModel ViewModel;

        protected DisconnectedView(DisconnectedViewModel viewModel)
        {
            BindingContext = viewModel;
            ViewModel = viewModel;
            // Detection already starts at construction, before any Activate call, and Activate
            // starts it again.
            ViewModel.StartDetection();
        }

        public bool Activated { get; private set; }

        public virtual void Activate()
        {
            Activated = true;
            ViewModel.StartDetection();
            IsVisible = true;
        }

        public virtual void Deactivate()
        {
            Activated = false;
            ViewModel.StopDetection();
            IsVisible = false;
        }
    }
}
