/*
 * Builds the single-probe screen as a FiberView combining a fiber live video view with a
 * LiveVideoFocusView from the ViewFactory. Every constructor ends in Init, which adds a battery
 * level view to the focus layout and binds it to the view model's Battery property. Init then sets
 * the ProbeViewModel as the binding context.
 */
using System;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;
using FipMobile.Ui.Controls;
using FipMobile.UiNew.LiveVideo;
using Xamarin.Forms;

namespace FipMobile.UiNew.Pages
{
    class ProbeView : FiberView<FiberLiveVideoView>
    {
        public ProbeView(ViewFactory viewFactory, SingleFiberLiveVideoView liveVideoView, ProbeViewModel viewModel)
            : this(viewFactory, (FiberLiveVideoView) liveVideoView, viewModel)
        { }

        protected ProbeView(ViewFactory viewFactory, FiberLiveVideoView liveVideoView, ProbeViewModel viewModel)
            : base(liveVideoView, viewFactory.GetView<LiveVideoFocusView>())
        {
            Init(viewFactory, viewModel);
        }

        protected ProbeView(ViewFactory viewFactory, FiberLiveVideoView liveVideoView, ProbeViewModel viewModel, double ratioContent, Func<RelativeLayout, double> imageWidthConstraint)
            : base(liveVideoView, viewFactory.GetView<LiveVideoFocusView>(), ratioContent, imageWidthConstraint)
        {
            Init(viewFactory, viewModel);
        }

        private void Init(ViewFactory viewFactory, ProbeViewModel viewModel)
        {
            var batteryLevelView = viewFactory.GetView<BatteryLevelView>();
            batteryLevelView.HeightRequest = FipMobile.Ui.Styles.BatteryHeight;
            // The battery view gets its context through this binding only once BindingContext is
            // set below.
            batteryLevelView.SetBinding(BindingContextProperty, ProbeViewModel.PropertyBattery);

            FocusLayout.Children.Add(batteryLevelView);
            
            BindingContext = viewModel;
        }
    }
}
