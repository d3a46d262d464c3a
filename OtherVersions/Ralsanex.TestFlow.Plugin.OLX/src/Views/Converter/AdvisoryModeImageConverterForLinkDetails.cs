/*
 * Returns the per-position star image for a rating on the detail view. It uses the same full, half
 * and empty rule as the global star converter, but with detail-sized image names. Any fraction
 * above zero, not only 0.5, gives a half star. For 2.2, positions 1 and 2 are full and 3 is half.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class AdvisoryModeImageConverterForLinkDetails : IValueConverter
    {
        private const string fullStarImageName = "ic_StarFull_Details.png";
        private const string halfStarImageName = "ic_StartHalf_Details.png";
        private const string emptyStarImageName = "ic_StarEmpty_Details.png";
        private const string noDataStarImageName = "ic_StarNoData_Details.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double currentRating;
            if (value != null)
            {
                currentRating = System.Convert.ToDouble(value);
            }
            else
            {
                // A null rating gives an empty image name instead of counting as zero, so the view
                // draws no star at all rather than empty ones.
                return string.Empty;
            }

            int fullThroughStars = (int)currentRating;
            double lastHalfStar = currentRating - fullThroughStars;
            int lastHalfStarPosition = fullThroughStars + 1;

            int number = System.Convert.ToInt32(parameter);
            if (number <= fullThroughStars)
            {
                return fullStarImageName;
            }
            else
            {
                if (lastHalfStar > 0 && lastHalfStarPosition == number)
                {
                    return halfStarImageName;
                }
                else
                {
                    return emptyStarImageName;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
