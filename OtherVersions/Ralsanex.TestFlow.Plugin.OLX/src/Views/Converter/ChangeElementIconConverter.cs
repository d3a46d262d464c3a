/*
 * Builds an icon file name from an edited flag. True adds the edited-chip image name and false
 * leaves it empty. A non-null parameter is put in front as a prefix.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ChangeElementIconConverter : Xamarin.Forms.IValueConverter
    {
        private const string EditedElementChip = "EditedElementChip.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed bool, or this cast throws.
            var editedElement = (bool)value;
            var imageName = "";

            if (editedElement == true)
            {
                imageName = EditedElementChip;
            }

            if (parameter != null)
            {
                // With the parameter "Small", an edited element gives
                // "SmallEditedElementChip.png", while an unedited one gives just "Small".
                return parameter?.ToString() + imageName;
            }

            return imageName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
