/*
 * Picks a job row's background from its JobCategory for a one-way binding; ConvertBack is not
 * supported.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlow.JobManager.Definitions;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    /// <summary>
    /// Row background: light gray for a remote job, white otherwise.
    /// </summary>
    public class JobBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value other than JobCategory.Remote, including null or another type, gives
            // white.
            return value is JobCategory category && category == JobCategory.Remote ? Color.LightGray : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
