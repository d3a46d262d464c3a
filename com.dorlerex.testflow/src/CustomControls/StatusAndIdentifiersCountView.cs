/*
 * Lays out a StatusView bar and a small label side by side in one horizontal row. Both children
 * inherit this layout's binding context. The bar reads its JobStatusViewModel, and the label binds
 * to the property named by JobStatusViewModel.PropertyTestsCountIDs. Sizes and margins depend on
 * platform and idiom.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class StatusAndIdentifiersCountView : StackLayout
    {
        public StatusAndIdentifiersCountView()
        {
            BackgroundColor = Color.Transparent;
            Orientation = StackOrientation.Horizontal;

            Margin = new Thickness(5);

            var height = 22;

            // iOS devices and Android tablets get a 32-unit bar, while all other devices keep 22.
            if (RunningDevice.Current.OsVersion == PlatformOS.iOS || (RunningDevice.Current.OsVersion == PlatformOS.Android && Device.Idiom == TargetIdiom.Tablet))
            {
                height = 32;
            }

            var statusView = new StatusView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = height
            };

            Children.Add(statusView);

            // Only platforms other than iOS add a 5-unit bottom margin under the label.
            var margin = RunningDevice.Current.OsVersion == PlatformOS.iOS
                ? new Thickness(0, 0, 5, 0)
                : new Thickness(0, 0, 5, 5);
            
            // The "Mini" resource must exist and hold a double, or the FontSize cast throws.
            var identifiersLabel = new Label
            {
                FontSize = (double)Application.Current.Resources["Mini"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = margin
            };

            identifiersLabel.SetBinding(Label.TextProperty, JobStatusViewModel.PropertyTestsCountIDs);
            Children.Add(identifiersLabel);
        }
    }
}
