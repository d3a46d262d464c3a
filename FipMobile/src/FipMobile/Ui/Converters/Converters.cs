/*
 * Value converters for one-way bindings: one upper-cases a value's text using the binding's
 * culture, the other shows any value as text. Both pass null through as null, and converting back
 * throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FipMobile.Ui.Converters
{
    class StringValueConverter : IValueConverter
    {
        public enum ConversionType
        {
            ToUpper
        }

        private readonly ConversionType _conversionType;

        public StringValueConverter(ConversionType conversionType)
        {
            _conversionType = conversionType;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString();
            // A null value gives null, not an empty string.
            if (text == null)
                return null;

            switch (_conversionType)
            {
                case ConversionType.ToUpper:
                    // The culture matters here: the same text can upper-case differently in
                    // different cultures.
                    return text.ToUpper(culture);
                default:
                    return text;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }

    class ObjectToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Calls the value's own ToString, so a number shows in its default form.
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
