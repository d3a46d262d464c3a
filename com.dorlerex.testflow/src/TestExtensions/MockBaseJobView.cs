/*
 * Abstract base for mock job views that builds a vertical stack holding a bound title label, a
 * Change View button and a recycling ListView of events, then exposes that stack to subclasses.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.TestExtensions
{
    abstract class MockBaseJobView : ContentView
    {

        /// <summary>
        /// Protected so subclasses can insert rows; its children start as the title at index 0, the
        /// button at 1 and the list at 2.
        /// </summary>
        protected readonly StackLayout MainStackLayout;

        protected MockBaseJobView()
        {
            MainStackLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };

            var title = new Label();
            title.SetBinding(Label.TextProperty, MockBaseJobViewModel.PropertyTitle);
            MainStackLayout.Children.Add(title);

            var changeView = new Button { Text = "Change View" };
            changeView.SetBinding(Button.CommandProperty, MockBaseJobViewModel.PropertyChangeViewCommand);
            MainStackLayout.Children.Add(changeView);

            var stack = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate);
            stack.SetBinding(ListView.ItemsSourceProperty, MockBaseJobViewModel.PropertyEvents);
            MainStackLayout.Children.Add(stack);

            Content = MainStackLayout;
        }
    }
}
