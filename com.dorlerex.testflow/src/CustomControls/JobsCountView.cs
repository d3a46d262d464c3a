/*
 * Builds a transparent horizontal row holding one centred label that shows the total job count.
 * The count comes from a binding, so the row shows it only once its BindingContext is a jobs-count
 * view model.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Xamarin.Forms;


namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class JobsCountView : StackLayout
    {
        public JobsCountView()
        {
            BackgroundColor = Color.Transparent;
            Orientation = StackOrientation.Horizontal;
            Margin = new Thickness(5);

            int fontSize = 22;


            //check if we are running on big screen
            if (RunningDevice.Current.OsVersion == PlatformOS.Windows10 ||
                (RunningDevice.Current.OsVersion == PlatformOS.WindowsPhone81 && Device.Idiom == TargetIdiom.Desktop))
            {
                fontSize = 32;
            }

            // The font size is read from the application resource "Mini", which must exist and
            // hold a double, or construction throws.
            var lblJobsCount = new Label { FontSize = (double)Application.Current.Resources["Mini"], VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End };
            // The path resolves against the inherited BindingContext, so the label stays empty
            // until a context exposing that property is set.
            lblJobsCount.SetBinding(Label.TextProperty, JobsCountViewModel.PropertyTotalJobsCount);

            Children.Add(lblJobsCount);
        }
    }
}
