/*
 * Turns a ReadingKind into the localized Min or Max label; every other input gives an empty
 * string.
 */
using System;
using System.Globalization;
using Ralsanex.Opm.Core;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Text of a min/max reading kind; nothing when no kind is set.
    /// </summary>
    public class MinMaxKindToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast yields null for null or anything that is not a ReadingKind, so such
            // values fall to the default branch instead of throwing.
            switch (value as ReadingKind?)
            {
                case ReadingKind.Min: return Resources.Resources.Min;
                case ReadingKind.Max: return Resources.Resources.Max;
                default: return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
