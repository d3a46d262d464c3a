/*
 * Builds a view that shows a result view model's polarity results as one label, coloured by a pass
 * or fail outcome that may be absent. The text and the outcome are read once, when the view is
 * constructed. The label is placed in a horizontal stack that fills this layout.
 */
using Xamarin.Forms;
using Ralsanex.Fip.ViewModels.ViewModels;
using Ralsanex.Fip.Resources.Properties;

namespace FipMobile.Ui.Views
{
    internal class PolarityAnalysisView : AbsoluteLayout
    {
        protected StackLayout StackLayout { get; private set; }

        public PolarityAnalysisView(ResultViewModel resultViewModel)
        {
            Padding = new Thickness(0, 0);
            VerticalOptions = LayoutOptions.StartAndExpand;

            StackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = VerticalOptions,
                Padding = new Thickness(15, 8),
            };

            // The StackLayout property above has already copied StartAndExpand, so this later
            // change affects only the view itself.
            VerticalOptions = LayoutOptions.FillAndExpand;
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15, 8)
            };

            // Tail truncation keeps the results on one line and cuts off any overflow with an
            // ellipsis instead of wrapping.
            var label = new Label
            {
                Text = resultViewModel.GetPolarityResults(),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Styles.DarkColor
            };

            // A null outcome means there is no verdict, so the label keeps its dark text and has
            // no background. True recolours the text as a pass, and false gives light text on the
            // fail colour.
            if (resultViewModel.GetPolarityPassFailResult() != null)
                if ((bool)resultViewModel.GetPolarityPassFailResult())
                    label.TextColor = Styles.PassColor;
                else
                {
                    label.TextColor = Styles.LightColor;
                    label.BackgroundColor = Styles.FailColor;
                }

            stackLayout.Children.Add(label);
            Children.Add(stackLayout);
        }
    }
}
