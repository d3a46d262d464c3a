/*
 * Picks a job row's arrow image file from its JobCategory for a one-way binding; ConvertBack is
 * not supported.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlow.JobManager.Definitions;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    /// <summary>
    /// Disclosure arrow of a job row; a remote job has none.
    /// </summary>
    public class JobDisclouserImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null leaves the row without an image. Any value other than JobCategory.Remote,
            // including null or another type, gets the arrow file.
            return value is JobCategory category && category == JobCategory.Remote ? null : "ic_tfm_greyarrow.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
