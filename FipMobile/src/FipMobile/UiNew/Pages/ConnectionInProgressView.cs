/*
 * Shows a spinner under the fixed probe-connection title inside a RatioContentView, bound to a
 * ConnectionViewModel.
 */
using Ralsanex.Fip.ViewModels.ViewModels.Connection;
using Resources = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipMobile.UiNew.Pages
{
    class ConnectionInProgressView : RatioContentView
    {
        public ConnectionInProgressView(ConnectionViewModel viewModel) 
            : base(new ProgressView(Ralsanex.Fip.Resources.Properties.Fip.Resources.ProbeConnectionTitle))
        {
            BindingContext = viewModel;
        }
    }
}
