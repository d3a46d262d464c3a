/*
 * Popup page for duplicating a job: it focuses the name entry when it appears, and sends
 * background taps and back navigation through Close, which runs the bound view model's OnClosed
 * command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.App.Views.Common;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DuplicateJobPopup : PopupPage, IGoBackPage
	{
		public DuplicateJobPopup()
		{
			InitializeComponent ();
			NavigationPage.SetHasNavigationBar(this, false);
		}
		protected override void OnAppearing()
		{
			base.OnAppearing ();
			entryJobName.Focus();			
		}
		
		protected override bool OnBackgroundClicked()
		{
			Close();
			return base.OnBackgroundClicked();
		}

		public void GoBack()
		{
			Close();
		}
		
		/// <summary>
		/// Does nothing when the binding context is null or not a DuplicateJobViewModel.
		/// </summary>
		private void Close()
		{
			(BindingContext as DuplicateJobViewModel)?.OnClosed.Execute(null);
		}
	}
}
