/*
 * Chooses the star image for one position in a row of rating stars, using the global image set.
 */
using Ralsanex.TestFlow.Plugin.OLX.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class AdvisoryModeImageConverter : IValueConverter
    {
        private const String fullStarImageName = "ic_StarFull_Global.png";
        private const String halfStarImageName = "ic_StartHalf_Global.png";
        private const String emptyStarImageName = "ic_StarEmpty_Global.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            #region AdvisorModeImageConverter 

            Double rating = 0;
            // A null value counts as rating 0, so every position from 1 upward shows an empty
            // star.
            if (value != null)
            {
                rating = System.Convert.ToDouble(value);
            }
            
            // Truncation splits the rating: 2.5 gives fullStars 2, remainder 0.5 and halfStar 3.
            // With positions 1 to 5 passed as parameter, 1 and 2 are full, 3 is half, and 4 and 5
            // are empty.
            Int32 fullStars = (Int32)rating;
            Double remainder = rating - fullStars;
            Int32 halfStar = fullStars + 1;
            Int32 currentIndex = System.Convert.ToInt32(parameter);

            if (currentIndex <= fullStars)
            {
                return fullStarImageName;
            }

            if (remainder > 0 && halfStar == currentIndex)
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
