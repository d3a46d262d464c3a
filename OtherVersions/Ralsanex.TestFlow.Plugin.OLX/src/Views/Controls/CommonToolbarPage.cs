/*
 * Builds a page's toolbar once, from its constructor, with the items chosen by the runtime
 * platform. Init empties ToolbarItems and then adds items whose commands and labels come from one
 * ToolbarExtensions instance made for this page. Android gets three entries in the secondary
 * (overflow) area and iOS gets a single primary three-dot icon. Any other platform gets an empty
 * toolbar.
 */
using System;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
	public class CommonToolbarPage : ContentPage
	{
		private const string ThreeDotMenu = "ThreeDot.png";

		public CommonToolbarPage()
		{
			Init();
		}

		private void Init()
		{
			ToolbarItems.Clear();
			var toolbarExtensions = new ToolbarExtensions();

			// Each Insert at ToolbarItems.Count appends, and every item has Priority 0, so the
			// overflow menu lists PDF report, device settings, then disconnect in insertion order.
			if (Device.RuntimePlatform == Device.Android)
			{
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
			else if (Device.RuntimePlatform == Device.iOS)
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
