using FipMobile.Ui.Controls.LiveVideo;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FipMobile.UiNew.LiveVideo
{
    /// <summary>
    /// The live video of the probe with its panel of controls on top and the capture button below.
    /// The frame is shown as an image of the frame file the probe sent.
    /// </summary>
    class FiberLiveVideoView : ContentView
    {
        public FiberLiveVideoView(LiveVideoView liveVideoView, ProbeCaptureButtonView probeButtonsView, ProbeControlsView probeControlsView)
        {
            liveVideoView.SetBinding(BindingContextProperty, nameof(ProbeViewModel.LiveVideo));

            var frame = new Image { Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            frame.SetBinding(Image.SourceProperty, new Binding(nameof(LiveVideoView.LiveVideoImage), source: liveVideoView, converter: new FrameConverter()));

            var video = new Grid();
            video.Children.Add(liveVideoView);
            video.Children.Add(frame);
            video.Children.Add(probeControlsView);
            probeControlsView.VerticalOptions = LayoutOptions.Start;

            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { video, probeButtonsView }
            };
        }

        /// <summary>
        /// A frame is the file the probe wrote it to.
        /// </summary>
        private class FrameConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is string file ? ImageSource.FromFile(file) : null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
