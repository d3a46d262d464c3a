/*
 * Hosts a tool extension whose info starts empty and is filled by the base Initialize. View,
 * MainViewIsPage and InError all read through that info's view, so Initialize must run before
 * them. Enter then lets the tool start up with this view model as its handle, and publishes its
 * main view and name as the page title.
 */
using System.Threading.Tasks;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.SDK;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
	public class ToolExtensionViewModel : ExtensionViewModelBase<TestFlowToolViewProxy>, ITestFlowToolHandle
	{
		private readonly TestExtensionInfo<TestFlowToolViewProxy> _info;

		public ToolExtensionViewModel(ApplicationStates appStates, TestExtensionContainer testExtensionContainer, TestFlowDialogService dialogService, IUserAuthentication authentication, ServerConfigurationService configurationService, IUserPreferences userPreferences)
			: base(appStates, testExtensionContainer, dialogService, authentication, configurationService, userPreferences)
		{
			_info = new TestExtensionInfo<TestFlowToolViewProxy>();
		}

		public async Task Enter()
		{
			// The view's MainView is read only after Enter completes, so what the tool sets up
			// during Enter is picked up.
			await View.Enter(this);
			RefreshMainView();
			// An extension with no name gives an empty title.
			PageTitle = _info.GetName();
		}

		protected override bool MainViewIsPage => View.UsePageAsMainView;
		protected override TestExtensionInfo GetTestExtensionInfo() => _info;

		public bool InError => View.InError;
	}
}
