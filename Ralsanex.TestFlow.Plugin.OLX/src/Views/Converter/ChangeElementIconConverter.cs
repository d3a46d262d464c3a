/*
 * Builds the image path for an element overview icon. An edited element gets the edited-chip
 * image, an unedited one gets an empty name, and a non-null parameter is prepended as a prefix.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ChangeElementIconConverter : IValueConverter
    {
        #region Constants   

        // icon
        private const String EditedElementChip = "EditedElementChip.png";

        #endregion

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            #region ElementOverviewImage Source Converter

            // The value must be a boxed Boolean; null throws on unboxing.
            Boolean edited = (Boolean)value;

            String elementImage = "";

            if (edited == true)
                elementImage = EditedElementChip;

            if (parameter != null)
            {
                // Example: parameter "icons/" with edited true gives
                // "icons/EditedElementChip.png"; unedited gives just "icons/".
                return parameter + elementImage;
            }
            else
            {
                return elementImage;
            }

            #endregion
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}
