using System;
using System.Globalization;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    /// <summary>
    /// Synchronization icon of a job row: progress while it syncs, refresh while it waits to be synced, no status without a connection, none once synced.
    /// </summary>
    public class SyncStatusImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as SyncStatus? ?? SyncStatus.None)
            {
                case SyncStatus.SyncingUp:
                case SyncStatus.SyncingDown:
                    return "ic_tfm_InProgress_Ani.gif";
                case SyncStatus.Unsynched:
                    return "ic_menu_refresh.png";
                case SyncStatus.NoConnection:
                    return "ic_tfm_no_status.png";
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
