/*
 * Shared Xamarin.Forms page helpers. ChangePage picks modal or stack navigation by page type.
 * GetIndicatorView builds a busy overlay bound to the caller's IsBusy, and ShowLoader and
 * HideLoader toggle IsBusy on a page. When that page is the overlay's caller, the overlay appears
 * or disappears with it.
 */
using Ralsanex.TestFlow.Utility;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App
{
    public static class Utils
    {
        public static bool HasComment { get; set; } = false;

        public static async System.Threading.Tasks.Task ChangePage(object p, INavigation navigation)
        {
            // A MasterDetailPage is pushed modally. Any other object goes onto the navigation
            // stack via the as cast to Page.
            if (p is MasterDetailPage)
            {
                await navigation.PushModalAsync(p as MasterDetailPage);
            }
            else
            {
                await navigation.PushAsync(p as Page);
            }
        }

        /// <summary>
        /// Builds a 70 by 70 grid: a spinner in the 45-unit top row, the loading text in the
        /// 25-unit bottom row, and an empty label spanning both. The grid is centred in a tinted
        /// ContentView whose BindingContext is caller.
        /// </summary>
        public static View GetIndicatorView(object caller)
        {
            var busyIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = Color.White,
                BackgroundColor = Color.Transparent,
                IsRunning = true,
                IsEnabled = true
            };
            // This binding is resolved against the BindingContext inherited from the outer view,
            // which is caller.
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            var busyText = new Label()
            {
                Text = "Loading...",
                TextColor = Color.White,
                FontSize = 18.0,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            Grid grid = new Grid();
            grid.HeightRequest = 70;
            grid.WidthRequest = 70;
            grid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition()
                {
                    Height = 45
                },
                new RowDefinition()
                {
                    Height = 25
                },
            };

            // The arguments are left, right, top and bottom. (0, 1, 0, 1) puts the spinner in
            // column 0, row 0. (0, 1, 1, 2) below puts the text in row 1, and (0, 1, 0, 2) spans
            // the label across both rows.
            grid.Children.Add(busyIndicator, 0, 1, 0, 1);
            grid.Children.Add(busyText, 0, 1, 1, 2);
            grid.Children.Add(new Label() { Text = "" }, 0, 1, 0, 2);

            var stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    grid
                }
            };

            var indicatorView = new ContentView
            {
                BindingContext = caller,
                BackgroundColor = Color.FromHex("75000000"),
                Padding = 10,
                Content = stackLayout,
            };
            // The whole overlay shows only while caller.IsBusy is true, so caller must expose an
            // IsBusy property.
            indicatorView.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            return indicatorView;
        }

        public static void ShowLoader(Page caller)
        {
            // A null page is ignored rather than throwing.
            if (caller != null)
            {
                caller.IsBusy = true;
            }
        }

        public static void HideLoader(Page caller)
        {
            if (caller != null)
            {
                caller.IsBusy = false;
            }
        }
    }
}
