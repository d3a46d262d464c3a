/*
 * Fills the page toolbar from a ToolbarExtensions instance that supplies both the commands and
 * their texts. On Android, four secondary items go into the overflow menu. On iOS, a single
 * primary icon item runs MoreOptionsMenuTapped. On any other platform the toolbar stays empty.
 */
using Ralsanex.TestFlow.Plugin.Opm.Extensions;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
    /// <summary>
    /// Page with the PX1 toolbar: on Android the overflow menu lists PDF report, measurement
    /// information, device settings and disconnect; on iOS one three-dot item opens the same menu.
    /// </summary>
    public class CommonToolbarPage : ContentPage
    {
        private const string THREE_DOT_MENU = "ic_opm_three_dot.png";

        public CommonToolbarPage()
        {
            ToolbarItems.Clear();
            // Each page gets its own ToolbarExtensions instance, shared by all of its items.
            var toolbarExtensions = new ToolbarExtensions();

            if (Device.RuntimePlatform == Device.Android)
            {
                ToolbarItems.Add(new ToolbarItem { Command = toolbarExtensions.GoToPdfReportPageTapped, Text = toolbarExtensions.PdfReportText, Order = ToolbarItemOrder.Secondary });
                ToolbarItems.Add(new ToolbarItem { Command = toolbarExtensions.GoToMeasurementInformationTapped, Text = toolbarExtensions.MeasurementInformationText, Order = ToolbarItemOrder.Secondary });
                ToolbarItems.Add(new ToolbarItem { Command = toolbarExtensions.GoToSettingPageTapped, Text = toolbarExtensions.DeviceSettingCommandText, Order = ToolbarItemOrder.Secondary });
                ToolbarItems.Add(new ToolbarItem { Command = toolbarExtensions.GoToDeviceListViewTapped, Text = toolbarExtensions.DisconnectCommandText, Order = ToolbarItemOrder.Secondary });
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                // The item has no text; its icon is the image file named by THREE_DOT_MENU.
                ToolbarItems.Add(new ToolbarItem { Command = toolbarExtensions.MoreOptionsMenuTapped, IconImageSource = THREE_DOT_MENU, Order = ToolbarItemOrder.Primary });
            }
        }
    }
}
