/*
 * A page for ToolExtensionViewModel that adds only a constructor, taking everything else from
 * ExtensionBasePage.
 */
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNGMobile.App.Interface;
using Ralsanex.TestFlowNGMobile.App.Resources;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
	internal class ToolExtensionPage : ExtensionBasePage<ToolExtensionViewModel>
	{
		#region CTOR

		/// <summary>
		/// Hands the navigator and dialog service straight to the base constructor and does nothing
		/// more.
		/// </summary>
		public ToolExtensionPage(INavigator navigator, TestFlowDialogService dialogService) : base(navigator, dialogService)
		{
		}
		#endregion CTOR
	}
}
