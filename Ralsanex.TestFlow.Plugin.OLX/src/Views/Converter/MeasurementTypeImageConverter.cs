/*
 * Maps a MeasurementType to the image name shown on link details. FiberRanger and FaultMapper each
 * have their own image, and every other measurement type shares the third image.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class MeasurementTypeImageConverter : IValueConverter
    {
        private const string fiberRangerImageName = "ic_fiberranger_linkdetails.png";

        private const string faultMapperImageName = "ic_faulteplorer_linkdetails.png";

        private const string linkMapperImageName = "ic_linkexplorer_linkdetails.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MeasurementType measurementType = (MeasurementType)value;

            switch (measurementType)
            {
                case MeasurementType.FiberRanger:
                    return fiberRangerImageName;

                case MeasurementType.FaultMapper:
                    return faultMapperImageName;

                // Any value that is neither FiberRanger nor FaultMapper gets this image.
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
