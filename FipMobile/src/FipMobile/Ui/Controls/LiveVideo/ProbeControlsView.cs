/*
 * Builds the overlay of live-video probe controls: a translucent black panel with four on/off
 * auto-feature rows, an analysis-settings button, a brightness view and a collapse arrow, plus an
 * expand arrow that shows while the panel is hidden. All of these bind by property name to the
 * inherited binding context, using the names ProbeViewModel defines. Each switch row receives one
 * FipAutoCommand<bool> as its binding context and wraps it in a private ControlBinding. That
 * wrapper turns the command's Enabled and Active state into an index of 0, 1 or 2, which picks the
 * row's status icon. When the row's command changes, the previous wrapper is disposed before a new
 * one is made.
 */
#region using

using System.Collections.Generic;
using System.ComponentModel;
using FFImageLoading.Forms;
using FipMobile.Ui.Utilities;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;
using Ralsanex.Mvvm;
using Xamarin.Forms;
using ViewFactory = FipMobile.UiNew.Pages.ViewFactory;

#endregion

namespace FipMobile.Ui.Controls.LiveVideo
{
    internal class ProbeControlsView : StackLayout
    {
        public const int ControlsSpacing = 5;

        /// <summary>
        /// Height requested for every switch row.
        /// </summary>
        public const int ControlHeightRequest = 50;

        private const int ControlsPadding = 8;

        private readonly StackLayout _probeControls;

        private readonly ProbeControlsArrowView _externalArrowButton;

        private readonly ProbeControlsArrowView _internalArrowButton;

        private readonly ProbeControlView _autoCenter;

        private readonly ProbeControlView _autoFocus;

        private readonly ProbeControlView _autoCapture;

        private readonly ProbeControlView _autoAnalysis;

        private readonly Button _openAnalysisConfigurationpPage;

        private readonly BrightnessView _brightnessView;

        public ProbeControlsView(ViewFactory viewFactory, CommandFactory commandFactory)
        {
            // AnchorY of 0 puts the anchor at the top edge for any scaling or rotation.
            AnchorY = 0;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Orientation = StackOrientation.Vertical;

            _probeControls = new StackLayout
            {
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = ControlsPadding,
                Spacing = ControlsSpacing,
            };
            // Stays black but has its alpha scaled to 0.7, so the video shows through.
            _probeControls.BackgroundColor = _probeControls.BackgroundColor.MultiplyAlpha(0.7f);
            // The panel and the expand arrow, which uses an inverting converter, are driven by the
            // same view model flag, so only one of them is visible at a time.
            _probeControls.SetBinding(IsVisibleProperty, ProbeViewModel.PropertyDisplayProbeControls);
            Children.Add(_probeControls);

            _externalArrowButton = viewFactory.GetView<ProbeControlsDownArrowView>();
            _externalArrowButton.SetBinding(IsVisibleProperty, ProbeViewModel.PropertyDisplayProbeControls, converter: new InverseBoolConverter());
            Children.Add(_externalArrowButton);

            // Rows appear in the panel in the order these calls run: center, focus, capture and
            // analysis, followed by the button, brightness view and inner arrow.
            _autoCenter = AddNewSwitchProbeControl("autoCenterDisabled.png", "autoCenterOff.png", "autoCenterOn.png");
            // Binding BindingContext to a command property makes the row's own bindings resolve
            // against that command.
            _autoCenter.SetBinding(BindingContextProperty, ProbeViewModel.PropertyAutoCenterCommand);

            _autoFocus = AddNewSwitchProbeControl("autoFocusDisabled.png", "autoFocusOff.png", "autoFocusOn.png");
            _autoFocus.SetBinding(BindingContextProperty, ProbeViewModel.PropertyAutoFocusCommands);

            _autoCapture = AddNewSwitchProbeControl("autoCaptureDisabled.png", "autoCaptureOff.png", "autoCaptureOn.png");
            _autoCapture.SetBinding(BindingContextProperty, ProbeViewModel.PropertyAutoCaptureCommand);

            _autoAnalysis = AddNewSwitchProbeControl("autoAnalysisDisabled.png", "autoAnalysisOff.png", "autoAnalysisOn.png");
            _autoAnalysis.SetBinding(BindingContextProperty, ProbeViewModel.PropertyAutoAnalysisCommand);

            _openAnalysisConfigurationpPage = viewFactory.GetView<OpenAnalysisConfigurationButton>();
            _probeControls.Children.Add(_openAnalysisConfigurationpPage);

            _brightnessView = viewFactory.GetView<BrightnessView>();
            _brightnessView.SetBinding(BindingContextProperty, ProbeViewModel.PropertyBrightness);
            _probeControls.Children.Add(_brightnessView);

            // This arrow sits inside the panel and is bound to the same flag, so it shows only
            // while the panel does.
            _internalArrowButton = viewFactory.GetView<ProbeControlsUpArrowView>();
            _internalArrowButton.Margin = new Thickness(0, 10, 0, 5);
            _internalArrowButton.SetBinding(IsVisibleProperty, ProbeViewModel.PropertyDisplayProbeControls);
            _probeControls.Children.Add(_internalArrowButton);
        }

        private ProbeControlView AddNewSwitchProbeControl(string disabledImage, string offImage, string onImage)
        {
            // The keys must match ControlBinding.ImageMapping: 0 means disabled or no command, 1
            // enabled but inactive, and 2 enabled and active.
            var images = new Dictionary<int, string>
            {
                { 0, disabledImage },
                { 1, offImage },
                { 2, onImage },
            };

            var probeControl = new ProbeControlView(images, ControlHeightRequest);
            // The row is added to the panel here, so callers keep the returned reference only to
            // set its binding.
            _probeControls.Children.Add(probeControl);
            return probeControl;
        }
    }

    internal class ProbeControlView : StackLayout
    {
        private readonly View _statusImage;

        /// <summary>
        /// _command and _controlBinding are replaced together in OnBindingContextChanged; only the
        /// status image binds to _controlBinding, while the label and switch bind to the command.
        /// </summary>
        private FipAutoCommand<bool> _command;

        private ControlBinding _controlBinding;

        public ProbeControlView(Dictionary<int, string> images, int heightRequest)
        {
            Orientation = StackOrientation.Horizontal;
            HeightRequest = heightRequest;

            _statusImage = CreateImage(images);
            Children.Add(_statusImage);

            var itemName = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromRgb(230, 230, 230),
            };
            itemName.SetBinding(Label.TextProperty, ValidStateCommand.PropertyText);
            // The label turns red while the command reports InError and is light grey otherwise.
            itemName.SetBinding(Label.TextColorProperty, FipAutoCommand.PropertyInError, converter: new BoolToObjectConverter<Color>(Color.Red, Color.FromRgb(230, 230, 230)));

            var texts = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            texts.Children.Add(itemName);
            Children.Add(texts);

            var switchControl = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            // Two-way, so flipping the switch writes the command's Value.
            switchControl.SetBinding(Switch.IsToggledProperty, FipAutoCommand.PropertyValue, BindingMode.TwoWay);
            Children.Add(switchControl);

            this.SetBinding(IsVisibleProperty, FipAutoCommand.PropertyVisible);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A binding context that is not a FipAutoCommand<bool> counts as null. If it equals
            // the current command, nothing is rebuilt, so a first null context leaves the image
            // without a binding context.
            var command = BindingContext as FipAutoCommand<bool>;
            if (command == _command)
            {
                return;
            }

            // Disposing the old wrapper removes its PropertyChanged handler from its command
            // before it is replaced.
            if (_controlBinding != null)
            {
                _controlBinding.Dispose();
                _controlBinding = null;
            }

            _command = command;
            // A null command still gets a wrapper, which maps to 0 and shows the disabled image.
            _statusImage.BindingContext = _controlBinding = new ControlBinding(_command);
        }

        private View CreateImage(Dictionary<int, string> images)
        {
            var image = new CachedImage
            {
                CacheType = FFImageLoading.Cache.CacheType.Memory
            };
            // The converter looks up the integer ImageMapping in the images dictionary to get a
            // source.
            image.SetBinding(CachedImage.SourceProperty, new Binding(ControlBinding.ImageMappingProperty, converter: new ImageConverter<int>(images)));
            image.HorizontalOptions = LayoutOptions.Start;
            image.VerticalOptions = LayoutOptions.Center;
            image.Opacity = 0.9;
            return image;
        }

        /// <summary>
        /// Turns a command's Enabled and Active flags into one integer for the status image, and
        /// keeps its handler on that command until it is disposed.
        /// </summary>
        private class ControlBinding : NotifierObject
        {
            public const string ImageMappingProperty = "ImageMapping";

            private FipAutoCommand<bool> _probeCommand;

            private int _imageMapping;

            public ControlBinding(FipAutoCommand<bool> probeCommand)
            {
                _probeCommand = probeCommand;

                // The first index is set before subscribing, so the image is correct even if no
                // change event ever arrives.
                SetImageMapping();

                if (_probeCommand != null)
                {
                    _probeCommand.PropertyChanged += ProbeCommandOnPropertyChanged;
                }
            }

            private void ProbeCommandOnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only Active and Enabled affect the index, and other property changes are
                // ignored. The update is posted to the main thread, so the image binding is
                // refreshed there whatever thread raised the event.
                if (e.PropertyName == FipAutoCommand.PropertyActive || e.PropertyName == ValidStateCommand.PropertyEnabled)
                {
                    Device.BeginInvokeOnMainThread(SetImageMapping);
                }
            }

            private void SetImageMapping()
            {
                // For example, an enabled and active command gives 2 (on image), an enabled but
                // inactive one gives 1 (off image), and a disabled or missing command gives 0.
                if (_probeCommand != null && _probeCommand.Enabled)
                {
                    ImageMapping = _probeCommand.Active ? 2 : 1;
                }
                else
                {
                    ImageMapping = 0;
                }
            }

            public int ImageMapping
            {
                get { return _imageMapping; }
                // Stored through ChangeProperty under ImageMappingProperty, the same name the
                // image's binding path uses.
                private set { this.ChangeProperty(ImageMappingProperty, value, ref _imageMapping); }
            }

            /// <summary>
            /// The command is nulled after unsubscribing, so an update already queued on the main
            /// thread finds no command and sets 0.
            /// </summary>
            public override void Dispose()
            {
                if (_probeCommand != null)
                {
                    _probeCommand.PropertyChanged -= ProbeCommandOnPropertyChanged;
                    _probeCommand = null;
                }

                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Horizontal row with a low-end image, a slider from 0 to 100 and a high-end image, all bound
    /// by name to its binding context.
    /// </summary>
    internal class SliderProbeControlView : StackLayout
    {
        /// <summary>
        /// Used as the left and right padding of each slider row; it is a mutable static, so
        /// changing it affects only rows built afterwards.
        /// </summary>
        public static int SliderMargin = 15;

        private readonly Slider _sliderControl;

        public SliderProbeControlView(string lowImageFilePath, string highImageFilePath, int heightRequest)
        {
            Orientation = StackOrientation.Horizontal;
            Padding = new Thickness(SliderMargin, 0, SliderMargin, 0);
            HeightRequest = heightRequest;

            var lowImage = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile(lowImageFilePath)
            };
            Children.Add(lowImage);

            _sliderControl = new Slider
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Minimum = 0d,
                Maximum = 100d,
            };
            // Enabled follows the context's Enabled property and the slider position follows its
            // Value property.
            _sliderControl.SetBinding(VisualElement.IsEnabledProperty, ValidStateCommand.PropertyEnabled);
            _sliderControl.SetBinding(Slider.ValueProperty, FipAutoCommand.PropertyValue);
            Children.Add(_sliderControl);

            var highImage = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile(highImageFilePath)
            };
            Children.Add(highImage);

            this.SetBinding(IsVisibleProperty, FipAutoCommand.PropertyVisible);
        }
    }
}
