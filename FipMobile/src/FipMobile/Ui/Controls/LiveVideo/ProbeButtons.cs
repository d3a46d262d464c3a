/*
 * Buttons and a slider of the probe panel. The arrows set DisplayProbeControls on the bound
 * ProbeViewModel, the brightness view binds its label, slider and visibility to the bound
 * command's properties, one button opens the test configuration modal and another runs the capture
 * command from the factory.
 */
using FipApp.States;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;
using Xamarin.Forms;
using Texts = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipMobile.Ui.Controls.LiveVideo
{
    /// <summary>
    /// An arrow that shows or hides the probe panel.
    /// </summary>
    abstract class ProbeControlsArrowView : Button
    {
        protected ProbeControlsArrowView(string arrow, bool displayProbeControls)
        {
            Text = arrow;
            HorizontalOptions = LayoutOptions.Center;
            BackgroundColor = Color.Transparent;
            TextColor = Styles.LightColor;
            // A binding context that is not a ProbeViewModel leaves a tap without effect.
            Clicked += (sender, args) =>
            {
                if (BindingContext is ProbeViewModel viewModel)
                    viewModel.DisplayProbeControls = displayProbeControls;
            };
        }
    }

    class ProbeControlsDownArrowView : ProbeControlsArrowView
    {
        /// <summary>
        /// The down arrow shows the panel and the up arrow hides it.
        /// </summary>
        public ProbeControlsDownArrowView() : base("\u25BC", true)
        {
        }
    }

    class ProbeControlsUpArrowView : ProbeControlsArrowView
    {
        public ProbeControlsUpArrowView() : base("\u25B2", false)
        {
        }
    }

    /// <summary>
    /// The brightness of the probe light, 0 to 100.
    /// </summary>
    class BrightnessView : StackLayout
    {
        public BrightnessView()
        {
            Orientation = StackOrientation.Horizontal;
            // Same height as the other probe controls.
            HeightRequest = ProbeControlsView.ControlHeightRequest;

            var label = new Label { TextColor = Color.FromRgb(230, 230, 230), VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Label.TextProperty, ValidStateCommand.PropertyText);

            var slider = new Slider { Minimum = 0, Maximum = 100, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            // Two-way, so moving the slider writes the brightness back to the bound command.
            slider.SetBinding(Slider.ValueProperty, FipAutoCommand.PropertyValue, BindingMode.TwoWay);

            Children.Add(label);
            Children.Add(slider);
            // The whole view hides when the bound command reports it is not visible.
            this.SetBinding(IsVisibleProperty, FipAutoCommand.PropertyVisible);
        }
    }

    /// <summary>
    /// Opens the test configurations.
    /// </summary>
    class OpenAnalysisConfigurationButton : Button
    {
        public OpenAnalysisConfigurationButton(ApplicationStatesSubject applicationStates)
        {
            Text = Texts.AnalysisConfiguration;
            // The modal goes back to None through CloseModalPageCommand.
            Clicked += (sender, args) => applicationStates.SetModalState(ModalState.TestConfig);
        }
    }

    /// <summary>
    /// The capture button.
    /// </summary>
    class ProbeCaptureButtonView : Button
    {
        public ProbeCaptureButtonView(CommandFactory commandFactory)
        {
            Text = Texts.Capture;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            // A button with a command follows the command's CanExecute for its enabled state.
            Command = commandFactory.GetCommand<FipCaptureButtonCommand>();
        }
    }
}
