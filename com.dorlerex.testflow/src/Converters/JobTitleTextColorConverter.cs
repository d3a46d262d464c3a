/*
 * Picks a job name's text colour from its JobCategory for a one-way binding; ConvertBack is not
 * supported.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlow.JobManager.Definitions;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    /// <summary>
    /// Job name colour: gray for a remote job, black otherwise.
    /// </summary>
    public class JobTitleTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value other than JobCategory.Remote, including null or another type, gives
            // black.
            return value is JobCategory category && category == JobCategory.Remote ? Color.Gray : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
