/*
 * Value converters for bindings: one inverts a bool, one maps a bool onto one of two given values,
 * and one maps a key onto an image file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace FipMobile.Ui.Utilities
{
    /// <summary>
    /// Anything that is not the bool true converts to true, so null or a non-bool value gives true;
    /// ConvertBack applies the same inversion.
    /// </summary>
    class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }

    class BoolToObjectConverter<T> : IValueConverter
    {
        private readonly T _trueValue;
        private readonly T _falseValue;

        public BoolToObjectConverter(T trueValue, T falseValue)
        {
            _trueValue = trueValue;
            _falseValue = falseValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as false and gives the false value.
            return value is bool b && b ? _trueValue : _falseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Gives true only when the value equals the true value, so any other value, including
            // null, gives false.
            return Equals(value, _trueValue);
        }
    }

    /// <summary>
    /// The image file mapped to a value; a value without image gives none.
    /// </summary>
    class ImageConverter<T> : IValueConverter
    {
        private readonly Dictionary<T, string> _images;

        public ImageConverter(Dictionary<T, string> images)
        {
            _images = images;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of another type, or a key missing from the map, gives null and the image
            // shows nothing.
            if (value is T key && _images.TryGetValue(key, out var file))
                return ImageSource.FromFile(file);

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
