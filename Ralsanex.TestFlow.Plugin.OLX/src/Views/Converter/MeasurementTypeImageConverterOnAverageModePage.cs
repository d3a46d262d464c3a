/*
 * Maps a MeasurementType to the borderless mode image used on the average mode page. FiberRanger
 * and FaultMapper have their own images, and all other types fall back to the third image.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{ 
    public class MeasurementTypeImageConverterOnAverageModePage : IValueConverter
    {
        /// <summary>
        /// These names differ from the link details converter's, so the two converters can't be
        /// swapped without changing which images are shown.
        /// </summary>
        private const string fiberRangerImageName = "FiberRangerMode_NoBorder_BW.png";

        private const string faultMapperImageName = "FaultFinderMode_NoBorder.png";

        private const string linkMapperImageName = "LinkMapperMode_NoBorder_BW.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MeasurementType measurementType = (MeasurementType)value;

            switch (measurementType)
            {
                case MeasurementType.FiberRanger:
                    return fiberRangerImageName;

                case MeasurementType.FaultMapper:
                    return faultMapperImageName;

                // Every measurement type not matched above shares this image.
                default:
                    return linkMapperImageName;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
