/*
 * Builds a platform-dependent toolbar for the content pages that derive from it. The constructor
 * runs Init, which empties the toolbar and then takes commands and labels from one
 * ToolbarExtensions instance. On Android it adds three secondary items, which appear in the
 * overflow menu. On iOS it adds a single primary icon item. Any other platform is left with an
 * empty toolbar.
 */
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    public class CommonToolbarPage : ContentPage
    {
        /// <summary>
        /// Image file name used as the icon of the single iOS more-options toolbar item.
        /// </summary>
        private const string ThreeDotMenu = "ThreeDot.png";
        public CommonToolbarPage()
        {
            Init();
        }

        private void Init()
        {
            ToolbarItems.Clear();
            var toolbarExtensions = new ToolbarExtensions();
            if (Device.RuntimePlatform == "Android")
            {
                // Inserting at Count appends, so the Android menu lists PDF report, device
                // settings and then the disconnect-labelled item in this order, all at priority 0.
                ToolbarItems.Insert(ToolbarItems.Count, new ToolbarItem
                {
                    Command = toolbarExtensions.GoToPdfReportPageTapped,
                    Text = toolbarExtensions.PdfReportText,
                    Priority = 0,
                    Order = ToolbarItemOrder.Secondary
                });

                ToolbarItems.Insert(ToolbarItems.Count, new ToolbarItem
                {
                    Command = toolbarExtensions.GoToDeviceSettingPageTapped,
                    Text = toolbarExtensions.DeviceSettingCommandText,
                    Priority = 0,
                    Order = ToolbarItemOrder.Secondary
                });
                ToolbarItems.Insert(ToolbarItems.Count, new ToolbarItem
                {
                    Command = toolbarExtensions.GoToDetectionPageTapped,
                    Text = toolbarExtensions.DisconnectCommandText,
                    Priority = 0,
                    Order = ToolbarItemOrder.Secondary
                });
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                ToolbarItems.Insert(ToolbarItems.Count, new ToolbarItem
                {
                    Command = toolbarExtensions.MoreOptionsMenuTapped,
                    Icon = ThreeDotMenu,
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary
                });
            }
        }
    }
}
