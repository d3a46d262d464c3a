/*
 * Maps a verdict to a status icon. Convert dispatches on the runtime type of the bound value, and
 * AppVerdict and MeasurementVerdict each go to their own helper, which compares against the
 * factory values in turn. Null and every other type get the not-tested icon. ConvertBack returns
 * the value unchanged.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class VerdictToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case null:
                    return ResourceHelper.Icons.OLX.NotTestedIcon;
                case AppVerdict appVerdict:
                    return GetVerdictImage(appVerdict);
                case MeasurementVerdict measurementVerdict:
                    return GetMeasurementVerdictImage(measurementVerdict);
                default:
                    return ResourceHelper.Icons.OLX.NotTestedIcon;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        private static FileImageSource GetVerdictImage(AppVerdict verdict)
        {
            // Checked in order, Pass first and then Fail; any other AppVerdict falls through to
            // the not-tested icon.
            return verdict == AppVerdict.Pass()
                            ? ResourceHelper.Icons.OLX.GreenTickIcon
                            : verdict == AppVerdict.Fail()
                                ? ResourceHelper.Icons.OLX.RedRoundCrossIcon
                                : ResourceHelper.Icons.OLX.NotTestedIcon;
        }

        private static FileImageSource GetMeasurementVerdictImage(MeasurementVerdict measurementVerdict)
        {
            // Same chain as the app verdict plus a MarginalFail step, so a marginal result shows
            // the amber warning instead of the not-tested icon.
            return measurementVerdict == MeasurementVerdict.Pass()
                            ? ResourceHelper.Icons.OLX.GreenTickIcon
                    : measurementVerdict == MeasurementVerdict.Fail()
                            ? ResourceHelper.Icons.OLX.RedRoundCrossIcon
            : measurementVerdict == MeasurementVerdict.MarginalFail()
                            ? ResourceHelper.Icons.OLX.AmberWarningIcon
                            : ResourceHelper.Icons.OLX.NotTestedIcon;
        }
    }
}
