/*
 * Builds the result screen from the measure result the view model returns. When there is no result
 * or the analysis failed, it shows a centered message; otherwise it builds a one-column grid with
 * a header row and then one ZoneView per zone. The header and every ZoneView split their width in
 * the same proportions, 18/41/41 in landscape and 25/75 in portrait, so zone names and criteria
 * sit under their headings. In portrait the header has no scratch or defect titles and no defects
 * column, and ZoneView supplies subheadings instead.
 */
using Ralsanex.Fip.Models.Results;
using Ralsanex.Fip.Resources.Properties.Fip;
using Ralsanex.Fip.ViewModels.ViewModels;
using Xamarin.Forms;

namespace FipMobile.Ui.Views.Result
{
    class ResultView : ContentView
    {
        public ResultView(ResultViewModel viewModel, bool landscape)
        {
            // The result is read once at construction, so a later change is only shown by building
            // a new view.
            var result = viewModel.GetResult();
            if (result != null)
            {
                // An analysis error takes precedence over any zones the result carries; the grid
                // is only built for a result without error.
                if (result.AnalysisError)
                {
                    Content = GetMessageView(Ralsanex.Fip.Resources.Properties.Fip.Resources.AnalysisFailedErrorMessage);
                }
                else
                {
                    Content = GetInspectionResultGrid(result, landscape);
                }
                
            }
            else
            {
                Content = GetMessageView(Ralsanex.Fip.Resources.Properties.Fip.Resources.NoAnalysisResults);
            }
        }



        private Grid GetInspectionResultGrid(MeasureResult result, bool landscape)
        {
            var resultGridLayout = new Grid();
            // Auto-height rows: row 0 holds the header and each zone takes the next row, so three
            // zones fill rows 1 to 3.
            resultGridLayout.RowDefinitions.Add(new RowDefinition { Height=GridLength.Auto });
            resultGridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            resultGridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            resultGridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            resultGridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            resultGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            
            var layout = new StackLayout() { Spacing = 0, HorizontalOptions = LayoutOptions.StartAndExpand};
            var grid = new Grid();

            // These proportions match the ones ZoneView uses, which keeps each header label over
            // the zone column it titles.
            if (landscape)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.18, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.41, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.41, GridUnitType.Star) });
            }
            else
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.75, GridUnitType.Star) });
            }
           
            var zonesLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = FipResources.Get("Zones"),
                FontAttributes = FontAttributes.Bold,
                TextColor = Styles.DORLEREXLightBlue,
            };

            // Both branches keep top alignment; landscape switches the text to the medium blue
            // style color at medium size, while portrait keeps light blue and drops to small.
            if (landscape)
            {
                zonesLabel.VerticalTextAlignment = TextAlignment.Start;
                zonesLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                
                zonesLabel.TextColor = Styles.DORLEREXMediumBlue;
            }
            else
            {
                zonesLabel.VerticalTextAlignment = TextAlignment.Start;
                zonesLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
               
            }

            grid.Children.Add(zonesLabel, 0, 0);


            var scratchesLabel = GetResultCriteria(landscape, FipResources.Get("Scratches"));

            grid.Children.Add(scratchesLabel, 1, 0);

            

            // Only landscape has a third column for defects; in portrait ZoneView lists the
            // defects below the scratches in column 1.
            if (landscape)
            {
                var defectsLabel = GetResultCriteria(landscape, FipResources.Get("Defects"));

                grid.Children.Add(defectsLabel, 2, 0);
            }


            layout.Children.Add(grid);
            // The separator goes into the same stack as the header grid, so both occupy row 0.
            layout.Children.Add(Styles.CreateSeparator());


            resultGridLayout.Children.Add(layout, 0, 0);

            // Starts at 1 because row 0 is taken by the header.
            var zoneIndex = 1;

            foreach (var zone in result.Zones)
            {
                var zoneLayout = new StackLayout();
                var zoneGrid = new ZoneView(zone, landscape);
                zoneLayout.Children.Add(zoneGrid);
                zoneLayout.Children.Add(Styles.CreateSeparator());
                // Each zone gets its own stack, so its separator stays in the zone's row.
                resultGridLayout.Children.Add(zoneLayout, 0, zoneIndex++);
            }

            return resultGridLayout;
        }

        private Grid GetResultCriteria(bool landscape, string title)
        {
            var resultCriteria = new Grid();
            // The three columns take their widths from CriterionView, so the Criteria, Threshold
            // and Count headings line up with the cells each criterion row draws.
            resultCriteria.ColumnDefinitions.Add(new ColumnDefinition { Width= new GridLength(CriterionView.CriteriaColumnWidthPercentage, GridUnitType.Star) });
            resultCriteria.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(CriterionView.ThresholdColumnWidthPercentage, GridUnitType.Star) });
            resultCriteria.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(CriterionView.CountColumnWidthPercentage, GridUnitType.Star) });

            if (landscape)
            {
                var titleLabel = new Label
                {
                    HorizontalTextAlignment =  TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    Text = title,
                    TextColor = Styles.DORLEREXMediumBlue,

                };

                // Spans columns 0 to 3 in row 0, that is all three columns, so the section title
                // is centered over its headings.
                resultCriteria.Children.Add(titleLabel, 0,3,0,1);
            }

            var criteriaLabel =  new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = FipResources.Get("Criteria"),
                TextColor = Styles.DORLEREXLightBlue,
                VerticalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap


            };

            // When a title takes row 0 (landscape) the headings move to row 1; without it
            // (portrait) they use row 0.
            if (landscape)
            {
                resultCriteria.Children.Add(criteriaLabel, 0, 1);
            }
            else
            {
                resultCriteria.Children.Add(criteriaLabel, 0, 0);
            }
            
            
            

            var thresholdLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = Device.Idiom == TargetIdiom.Phone ? FipResources.Get("ThresholdsAbreviation") : FipResources.Get("Thresholds"),
                TextColor = Styles.DORLEREXLightBlue,
                VerticalTextAlignment = TextAlignment.Start
            };
            if (landscape)
            {
                resultCriteria.Children.Add(thresholdLabel, 1, 1);
            }
            else
            {
                resultCriteria.Children.Add(thresholdLabel, 1, 0);
            }



            var countLabel = new Label
            {

                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = Device.Idiom == TargetIdiom.Phone ? FipResources.Get("CountAbreviation") :  FipResources.Get("Count"),
                TextColor = Styles.DORLEREXLightBlue,
                VerticalTextAlignment = TextAlignment.Start,
            };
            if (landscape)
            {
                resultCriteria.Children.Add(countLabel, 2, 1);
            }
            else
            {
                resultCriteria.Children.Add(countLabel, 2, 0);
            }


            return resultCriteria;

        }

        /// <summary>
        /// A single star-sized cell that fills the view, with the word-wrapped label centered both
        /// ways.
        /// </summary>
        private View GetMessageView(string message)
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var label = new Label
            {
                Text = message,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            grid.Children.Add(label);

            return grid;
        }

    }
}
