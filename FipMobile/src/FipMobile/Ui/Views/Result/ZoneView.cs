/*
 * Lays out one zone of a measure result as a single grid row whose columns match the header that
 * ResultView builds. Column 0 stacks the zone's abbreviated name over its sizes, and column 1
 * lists a CriterionView per scratch. Defects go to column 2 in landscape, or under the scratches
 * in column 1 in portrait. In portrait, where both lists share one column, each active analysis is
 * also preceded by an italic subheading.
 */
using Ralsanex.Fip.Models.Results;
using Xamarin.Forms;

namespace FipMobile.Ui.Views.Result
{
    class ZoneView : Grid
    {
        public ZoneView(ZoneResult zone, bool landscape)
        {
            this.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            if (landscape)
            {
                // Same proportions as the header grid in ResultView, so the cells stay under their
                // headings.
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.18, GridUnitType.Star) });
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.41, GridUnitType.Star) });
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.41, GridUnitType.Star) });
            }
            else
            {
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.75, GridUnitType.Star) });
            }
            // Centered vertically so the name and sizes sit mid-row when the criteria columns make
            // the row taller.
            var fixedLayout = new StackLayout() { Spacing = 0, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

            var zoneLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = zone.AbreviatedName,
                TextColor = Styles.DORLEREXLightBlue,
            };

            var sizeLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = zone.ZoneSizes,
            };

            fixedLayout.Children.Add(zoneLabel);
            fixedLayout.Children.Add(sizeLabel);

            Children.Add(fixedLayout, 0, 0);

            var scratchesAnalysis = new StackLayout();
            var scratches = new StackLayout() { Spacing = 0 };

            // Landscape skips the subheading because the header already titles the scratches and
            // defects columns.
            if (zone.IsScratchesAnalysisActive && !landscape)
            {
                

                var scratchesLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Italic,
                    Text = Ralsanex.Fip.Resources.Properties.Fip.FipResources.Get("Scratches"),
                    TextColor = Styles.DORLEREXLightBlue,
                };

                scratches.Children.Add(scratchesLabel);

                // The separator is only drawn when entries follow it, so an empty list shows just
                // the subheading.
                if (zone.Scratches.Length>0)
                {
                    scratches.Children.Add(Styles.CreateSeparator());
                }

            }

            // Runs whether or not scratch analysis is active; each CriterionView gets the active
            // flag instead of the list being filtered.
            foreach (var scratch in zone.Scratches)
            {
                var criterion = new CriterionView(scratch, zone.IsScratchesAnalysisActive);
                scratches.Children.Add(criterion);
            }

            scratchesAnalysis.Children.Add(scratches);

            Children.Add(scratchesAnalysis, 1, 0);

            var defectsAnalysis = new StackLayout();
            var defects = new StackLayout() { Spacing = 0 };

            if (zone.IsDefectsAnalysisActive && !landscape)
            {


                var defectsLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Italic,
                    Text = Ralsanex.Fip.Resources.Properties.Fip.FipResources.Get("Defects"),
                    TextColor= Styles.DORLEREXLightBlue,



                };

                defects.Children.Add(defectsLabel);

                if (zone.Defects.Length>0)
                {
                    defects.Children.Add(Styles.CreateSeparator());
                }
                
            }

            foreach (var defect in zone.Defects)
            {
                var criterion = new CriterionView(defect, zone.IsDefectsAnalysisActive);
                defects.Children.Add(criterion);
            }

            // In portrait the defects are appended under the scratches in column 1, which leaves
            // defectsAnalysis empty.
            if (landscape)
            {
                defectsAnalysis.Children.Add(defects);
            }
            else
            {
                scratchesAnalysis.Children.Add(defects);
            }
            
            // In portrait the empty defectsAnalysis is placed in column 1 with the scratches
            // stack; in landscape it fills the third column.
            if (landscape)
                Children.Add(defectsAnalysis, 2, 0);
            else
                Children.Add(defectsAnalysis, 1, 0);
        }
    }
}
