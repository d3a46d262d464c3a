/*
 * Builds a view that shows one continuity result from a result view model as a single label,
 * coloured by whether it passed or failed. The text and the outcome are read once, when the view
 * is constructed. Nothing binds them afterwards, so later changes to the view model are not
 * reflected.
 */
using Xamarin.Forms;

using Ralsanex.Fip.ViewModels.ViewModels;
using Ralsanex.Fip.ViewModels.ViewModels.Analysis;
using Ralsanex.Fip.ViewModels.ViewModels.Analysis.BaseValue;
using Ralsanex.Fip.Resources.Properties;

namespace FipMobile.Ui.Views
{
    internal class ContinuityAnalysisView : AbsoluteLayout
    {
        protected StackLayout StackLayout { get; private set; }

        public ContinuityAnalysisView(ResultViewModel resultViewModel)
        {
            Padding = new Thickness(15, 8);
            VerticalOptions = LayoutOptions.FillAndExpand;

            var grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var label = new Label
            {
                Text = resultViewModel.GetContinuity,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Styles.DarkColor
            };

            // A pass only recolours the text, while a fail switches to light text on the fail
            // colour so that the failure stands out.
            if (resultViewModel.IsContinuityPass)
                label.TextColor = Styles.PassColor;
            else
            {
                label.TextColor = Styles.LightColor;
                label.BackgroundColor = Styles.FailColor;
            }

            // The label sits in the grid's only cell, at row 0 and column 0, and the grid is this
            // layout's only child.
            grid.Children.Add(label, 0, 0);
            Children.Add(grid);

        }
    }
}
