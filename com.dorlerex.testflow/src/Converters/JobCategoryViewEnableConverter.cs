/*
 * Maps a job's category to an enabled flag for a binding, disabling only Remote; the conversion
 * runs one way, since ConvertBack throws.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlow.JobManager.Definitions;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    /// <summary>
    /// A remote job's row cannot be touched; every other category can.
    /// </summary>
    public class JobCategoryViewEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-JobCategory value fails the pattern match, so the row stays enabled
            // and the result is true.
            return !(value is JobCategory category && category == JobCategory.Remote);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
