/*
 * Wraps a progress spinner in a RatioContentView, with the label text bound to the Description of
 * a CaptureInProgressViewModel.
 */
using FipApp.ViewModels;
using Xamarin.Forms;

namespace FipMobile.UiNew.Pages
{
    class CaptureInProgressView : RatioContentView
    {
        public CaptureInProgressView(CaptureInProgressViewModel viewModel) 
            : base(new MyProgressView())
        {
            BindingContext = viewModel;
        }

        class MyProgressView : ProgressView
        {
            public MyProgressView() 
                : base("")
            {
                // This binding replaces the empty description passed to the base constructor.
                ProgressLabel.SetBinding(Xamarin.Forms.Label.TextProperty, CaptureInProgressViewModel.PropertyDescription);
            }
        }
    }
}
