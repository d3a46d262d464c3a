/*
 * Turns a rating into one image name that shows the whole star row in a measurement list, with one
 * image for each half-star step from 0 to 5. A null rating gives the no-status image. So does any
 * value that is not exactly one of those steps, such as 3.4, 5.5 or a negative number.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class AdvisoryModeImageConverterForMeasurementList : IValueConverter
    {
        private const string star0_5ImageName = "ic_0_5Stars_List.png";
        private const string star0ImageName = "ic_0Stars_List.png";
        private const string star1_5ImageName = "ic_1_5Stars_List.png";
        private const string star1ImageName = "ic_1Stars_List.png";
        private const string star2_5ImageName = "ic_2_5Stars_List.png";
        private const string star2ImageName = "ic_2Stars_List.png";
        private const string star3_5ImageName = "ic_3_5Stars_List.png";
        private const string star3ImageName = "ic_3Stars_List.png";
        private const string star4_5ImageName = "ic_4_5Stars_List.png";
        private const string star4ImageName = "ic_4Stars_List.png";
        private const string star5ImageName = "ic_5Stars_List.png";
        private const string noStatusImageName = "ic_NoStatus_List.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double currentRating;
            if (value != null)
            {
                currentRating = System.Convert.ToDouble(value);
            }
            else
            {
                return noStatusImageName;
            }

            // Each case tests exact equality, so the rating must already be rounded to a half
            // step, and a computed 2.4999999 falls through to the default. The integer literals
            // convert to double, so 2 and 2.0 hit the same case.
            switch (currentRating)
            {
                case double d when d.Equals(0):
                    return star0ImageName;
                case double d when d.Equals(0.5):
                    return star0_5ImageName;
                case double d when d.Equals(1):
                    return star1ImageName;
                case double d when d.Equals(1.5):
                    return star1_5ImageName;
                case double d when d.Equals(2):
                    return star2ImageName;
                case double d when d.Equals(2.5):
                    return star2_5ImageName;
                case double d when d.Equals(3):
                    return star3ImageName;
                case double d when d.Equals(3.5):
                    return star3_5ImageName;
                case double d when d.Equals(4):
                    return star4ImageName;
                case double d when d.Equals(4.5):
                    return star4_5ImageName;
                case double d when d.Equals(5):
                    return star5ImageName;
                default:
                    return noStatusImageName;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
