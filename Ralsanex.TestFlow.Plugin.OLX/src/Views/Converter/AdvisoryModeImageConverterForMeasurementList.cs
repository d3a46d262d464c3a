/*
 * Maps a rating to one list image showing 0 to 5 stars in half-star steps. It falls back to a
 * no-status image when the rating is missing or is not one of those eleven exact values.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class AdvisoryModeImageConverterForMeasurementList : IValueConverter
    {
        private const String star0_5ImageName = "ic_0_5Stars_List.png";
        private const String star0ImageName = "ic_0Stars_List.png";

        private const String star1_5ImageName = "ic_1_5Stars_List.png";
        private const String star1ImageName = "ic_1Stars_List.png";

        private const String star2_5ImageName = "ic_2_5Stars_List.png";
        private const String star2ImageName = "ic_2Stars_List.png";

        private const String star3_5ImageName = "ic_3_5Stars_List.png";
        private const String star3ImageName = "ic_3Stars_List.png";

        private const String star4_5ImageName = "ic_4_5Stars_List.png";
        private const String star4ImageName = "ic_4Stars_List.png";

        private const String star5ImageName = "ic_5Stars_List.png";

        /// <summary>
        /// Shared fallback for a null value and for any rating outside the half-star steps.
        /// </summary>
        private const String noStatusImageName = "ic_NoStatus_List.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            #region AdvisoryModeImageConverter ForMeasurementList

            Double rating;
            if (value != null)
            {
                rating = System.Convert.ToDouble(value);
            }
            else
            {
                return noStatusImageName;
            }

            // The case labels are compared as doubles by exact equality, so only values such as 2
            // or 2.5 match. A rating of 2.25, 2.4999 or a computed 2.5000001 goes to the default
            // and shows no status.
            switch (rating)
            {
                case 0:
                    return star0ImageName;
                case 0.5:
                    return star0_5ImageName;
                case 1:
                    return star1ImageName;
                case 1.5:
                    return star1_5ImageName;
                case 2:
                    return star2ImageName;
                case 2.5:
                    return star2_5ImageName;
                case 3:
                    return star3ImageName;
                case 3.5:
                    return star3_5ImageName;
                case 4:
                    return star4ImageName;
                case 4.5:
                    return star4_5ImageName;
                case 5:
                    return star5ImageName;
                default:
                    // Negative ratings and ratings above 5 also land here.
                    return noStatusImageName;
            }

            #endregion
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
