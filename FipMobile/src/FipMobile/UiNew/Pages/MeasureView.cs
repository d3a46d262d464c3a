/*
 * Switches the fiber image area between a measured-result image and a "no result" placeholder,
 * following the view model's result availability. The constructor builds both candidate contents
 * once and subscribes to the view model. Each change of the current image is marshalled to the
 * main thread, where the swap runs only while the view is activated. Activation applies the swap
 * itself, so the content matches the model even when changes arrived while the view was inactive.
 */
using System.ComponentModel;
using Ralsanex.Fip.ViewModels.ViewModels.Tests;
using FipMobile.Ui.Controls;
using FipMobile.UiNew.LiveVideo;
using Ralsanex.Fip.Resources.Properties.Fip;
using Xamarin.Forms;
using Resources = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipMobile.UiNew.Pages
{
    /// <summary>
    /// Shows the test result image with the focus layout when results exist, or a placeholder
    /// without the focus layout when none do.
    /// </summary>
    class MeasureView : FiberView<ContentView>
    {
        /// <summary>
        /// Kept typed so each swap can read AreTestResultAvailable directly; BindingContext alone
        /// is only an object.
        /// </summary>
        private readonly TestDisplayViewModel _viewModel;
        /// <summary>
        /// Both candidate contents are created once and reused, so a swap only reassigns Content
        /// and never rebuilds a view.
        /// </summary>
        private readonly MeasureImageView _measureView;
        private readonly UnavailableTest _unavailableTestResult;

        public MeasureView(ViewFactory viewFactory, TestDisplayViewModel viewModel)
            : base(CreateContentViewImage(), viewFactory.GetView<FocusView>())
        {
            _viewModel = viewModel;
            BindingContext = viewModel;
            
            _measureView = viewFactory.GetView<MeasureImageView>();
            _measureView.HorizontalOptions = LayoutOptions.FillAndExpand;
            _measureView.VerticalOptions = LayoutOptions.FillAndExpand;

            _unavailableTestResult = new UnavailableTest
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Has no effect until the view is activated; Activate repeats it.
            ChangeControlsVisibility();

            viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        /// <summary>
        /// Static because it runs in the base constructor call, before any instance field is set;
        /// zero padding lets the image or placeholder fill the whole area.
        /// </summary>
        private static ContentView CreateContentViewImage()
        {
            var toReturn = new ContentView();
            toReturn.HorizontalOptions = LayoutOptions.FillAndExpand;
            toReturn.VerticalOptions = LayoutOptions.FillAndExpand;
            toReturn.Padding = new Thickness(0);

            return toReturn;
        }

        /// <summary>
        /// Only PropertyCurrentImage triggers a swap, and availability is read fresh from the view
        /// model when the swap runs, not taken from the event.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TestDisplayViewModel.PropertyCurrentImage)
            {
                // PropertyChanged may arrive off the UI thread, and swapping Content must happen
                // on the main thread.
                Device.BeginInvokeOnMainThread(ChangeControlsVisibility);
            }
        }

        public override void Activate()
        {
            base.Activate();

            // Runs after base.Activate so Activated is already true and the deferred visibility
            // update takes effect.
            ChangeControlsVisibility();
        }

        private void ChangeControlsVisibility()
        {
            if (!Activated)
            {
                // Delay ChangeControlsVisibility after the view is activated
                return;
            }

            // Content and focus layout visibility change together, so the focus controls are shown
            // only alongside the measure image.
            if (_viewModel.AreTestResultAvailable)
            {
                FiberImageView.Content = _measureView;
                FocusLayout.IsVisible = true;
            }
            else
            {
                FiberImageView.Content = _unavailableTestResult;
                FocusLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Placeholder: an image filling the star row above two auto-sized rows for the title and
        /// description.
        /// </summary>
        private class UnavailableTest : Grid
        {
            public UnavailableTest()
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // AspectFit with End alignment keeps the whole image visible and pushes it to the
                // bottom of the star row, directly above the title.
                var image = new Image
                {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromFile("NoResultToDisplay.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End
                };

                // Both labels share the dimmed gray, centered style and differ only in text and
                // named size: Medium for the title, Small for the description.
                var noResultLabel = new Label
                {
                    Text = Ralsanex.Fip.Resources.Properties.Fip.Resources.NoResultTitle,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Opacity = 0.5,
                    TextColor = FipMobile.Ui.Styles.DORLEREXGray
                };

                var noResultDescriptionLabel = new Label
                {
                    Text = Ralsanex.Fip.Resources.Properties.Fip.Resources.NoResultDescriptionTestFlow,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Opacity = 0.5,
                    TextColor = FipMobile.Ui.Styles.DORLEREXGray
                };

                // All children sit in column 0; rows 0, 1 and 2 match the three row definitions
                // above: image, title, then description.
                Children.Add(image, 0, 0);
                Children.Add(noResultLabel, 0, 1);
                Children.Add(noResultDescriptionLabel, 0, 2);
            }
        }
    }
}
