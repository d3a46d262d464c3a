/*
 * Maps a MeasurementType to its localized label: Power and Loss take their resource texts, and any
 * other value falls back to its own ToString text. ConvertBack throws, so bindings must be
 * one-way.
 */
using System;
using System.Globalization;
using Ralsanex.Opm.Core;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Converter
{
    /// <summary>
    /// Label of a manual result type.
    /// </summary>
    public class ManualResultTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast gives null for null or non-MeasurementType input, so such input reaches
            // the default branch, where null stays null.
            switch (value as MeasurementType?)
            {
                case MeasurementType.Power: return Resources.Resources.ManualResultPower;
                case MeasurementType.Loss: return Resources.Resources.ManualResultLoss;
                default: return value?.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
