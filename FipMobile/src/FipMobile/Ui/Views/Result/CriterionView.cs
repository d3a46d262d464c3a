/*
 * Builds one grid row that shows an imperfection result's criterion, threshold and count in three
 * proportional columns, and colors the count by pass or fail only when the row is activated.
 */
using System.Globalization;
using Xamarin.Forms;
using Ralsanex.Fip.Models.Results;
using Ralsanex.Fip.Resources.Properties;

namespace FipMobile.Ui.Views.Result
{
    class CriterionView : Grid
    {
        /// <summary>
        /// Star widths are relative weights, and these three add up to 1.0, so 0.54 gives the
        /// criterion column 54% of the row width. The fields are public, static and writable, so a
        /// change to them affects every row built after it.
        /// </summary>
        public static float CriteriaColumnWidthPercentage = 0.54f;
        public static float ThresholdColumnWidthPercentage = 0.26f;
        public static float CountColumnWidthPercentage = 0.20f;

        public CriterionView(ImperfectionResult imperfection, bool isActivated)
            : base()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(CriteriaColumnWidthPercentage, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ThresholdColumnWidthPercentage, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(CountColumnWidthPercentage, GridUnitType.Star) });

            // Tablets get the smaller Micro size and all other idioms get Small. All three labels
            // share this size.
            var fontSize = Device.Idiom == TargetIdiom.Tablet ? NamedSize.Micro : NamedSize.Small;

            var criteriaLabel = new Label
            {
                FontSize = Device.GetNamedSize(fontSize, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Styles.ValueColor,
                Text = imperfection.Criterion
            };
            var thresholdLabel = new Label
            {
                FontSize = Device.GetNamedSize(fontSize, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Styles.ValueColor,
                Text = imperfection.Threshold
            };
            // A negative Count shows the NoValue resource text instead of a number, so -1 shows
            // NoValue and 12 shows "12". The invariant culture keeps the digits the same whatever
            // the device locale.
            var countLabel = new Label
            {
                FontSize = Device.GetNamedSize(fontSize, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = imperfection.Count >= 0 ? imperfection.Count.ToString(CultureInfo.InvariantCulture) : Ralsanex.Fip.Resources.Properties.Fip.Resources.NoValue
            };
            // Result coloring applies only to activated rows. A pass gets PassColor text, and a
            // fail gets white text on a FailColor background. An inactive row gets plain black
            // text whatever Pass holds.
            if (isActivated)
            {
                if (imperfection.Pass)
                {
                    countLabel.TextColor = Styles.PassColor;
                }
                else
                {
                    countLabel.BackgroundColor = Styles.FailColor;
                    countLabel.TextColor = Color.White;
                }
            }
            else
            {
                countLabel.TextColor = Color.Black;
            }

            // Children.Add(view, column, row) puts each label in row 0 of its own column, in the
            // order of the column definitions above.
            Children.Add(criteriaLabel, 0, 0);
            Children.Add(thresholdLabel, 1, 0);
            Children.Add(countLabel, 2, 0);
        }
    }
}
