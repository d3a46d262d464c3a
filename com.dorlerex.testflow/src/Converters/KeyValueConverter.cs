/*
 * Looks the bound value up in a caller-supplied dictionary and returns the stored value, or
 * default(TValue) when the key is absent. For example, with {1: "A"}, 1 gives "A" and 2 gives
 * null. It works one way only, because ConvertBack throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class KeyValueConverter<TKey, TValue> : IValueConverter
    {
        private readonly Dictionary<TKey, TValue> _values;

        public KeyValueConverter(Dictionary<TKey, TValue> values)
        {
            _values = values;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value throws: unboxing fails for value-type keys, and Dictionary rejects null
            // keys.
            var key = (TKey)value;
            if (_values.ContainsKey(key))
            {
                return _values[key];
            }
            else
            {
                return default(TValue);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
