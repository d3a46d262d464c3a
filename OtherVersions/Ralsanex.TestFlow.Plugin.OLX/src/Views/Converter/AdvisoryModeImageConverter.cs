/*
 * Maps a numeric rating and a star position given as the parameter to the image for that one star,
 * so a row of images bound with parameters 1, 2, 3 and so on draws the rating. Positions up to the
 * whole part are full, the next one is half if any fraction remains, and the rest are empty.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class AdvisoryModeImageConverter : IValueConverter
    {
        private const string fullStarImageName = "ic_StarFull_Global.png";
        private const string halfStarImageName = "ic_StartHalf_Global.png";
        private const string emptyStarImageName = "ic_StarEmpty_Global.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double currentRating = 0;
            if (value != null)
            {
                currentRating = System.Convert.ToDouble(value);
            }
            
            // The cast truncates. For 3.5, positions 1 to 3 are full, 4 is half and 5 is empty. A
            // null value stays 0, so every position is empty.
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
