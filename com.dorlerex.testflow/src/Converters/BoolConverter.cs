using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    /// <summary>
    /// Turns a bool into one of two values given by the subclass, the true-case value first; back
    /// again, the true-case value gives true and anything else false.
    /// </summary>
    public abstract class BoolConverter<T> : IValueConverter
    {
        private readonly T _trueValue;
        private readonly T _falseValue;

        protected BoolConverter(T trueValue, T falseValue)
        {
            _trueValue = trueValue;
            _falseValue = falseValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? _trueValue : _falseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T t && Equals(t, _trueValue);
        }
    }
}
