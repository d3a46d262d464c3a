/*
 * A ListView subclass that adds a NativeControl property able to hold any object.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
	public class CustomListView : ListView
	{
		public object NativeControl { get; set; }

		public CustomListView()
		{
			var lstView = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate);
		}
	}
}
