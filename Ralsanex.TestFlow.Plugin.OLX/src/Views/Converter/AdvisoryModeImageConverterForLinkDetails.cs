/*
 * Chooses the star image for one position in a rating row using the link-details image set, with
 * the same full, half and empty rule as the global star converter.
 */
using Ralsanex.TestFlow.Plugin.OLX.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class AdvisoryModeImageConverterForLinkDetails : IValueConverter
    {
        private const String fullStarImageName = "ic_StarFull_Details.png";
        private const String halfStarImageName = "ic_StartHalf_Details.png";
        private const String emptyStarImageName = "ic_StarEmpty_Details.png";
        private const String noDataStarImageName = "ic_StarNoData_Details.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            #region AdvisoryModeImageConverter ForLinkDetails

            Double rating;
            if (value != null)
            {
                rating = System.Convert.ToDouble(value);
            }
            else
            {
                // Unlike the global variant, a missing rating returns an empty string rather than
                // empty stars.
                return string.Empty;
            }

            Int32 fullStars = (Int32)rating;
            Double remainder = rating - fullStars;
            Int32 halfStar = fullStars + 1;
            Int32 currentIndex = System.Convert.ToInt32(parameter);

            if (currentIndex <= fullStars)
            {
                return fullStarImageName;
            }

            // Any fractional part, however small, earns the half star, and nothing is rounded. So
            // 3.1 and 3.9 both make positions 1 to 3 full and position 4 half.
            if ((remainder > 0) && (halfStar == currentIndex))
            {
                return halfStarImageName;
            }

            return emptyStarImageName;



            #endregion
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
