using Xamarin.Forms;
using Ralsanex.TestFlowNGMobile.MobileResources;


namespace Ralsanex.TestFlowNGMobile.App.Views
{
	/// <summary>
	/// This class explain the page that user sees when he is not logged in
	/// </summary>
	internal class NotLoggedInPage : ContentPage
	{
		#region Constructor
		/// <summary>
		/// The title comes from the resources, and the body is a NotLoggedInView.
		/// </summary>
		public NotLoggedInPage ()
		{
			Title = ResourceTestFlowMobile.GENERAL_JOBS;
			Content = new NotLoggedInView ();
		}
		#endregion
	}
}
