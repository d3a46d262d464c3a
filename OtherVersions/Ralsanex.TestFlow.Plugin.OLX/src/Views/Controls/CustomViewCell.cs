/*
 * Gives a separate ViewCell type with no added behaviour or state.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
	public class CustomViewCell : Xamarin.Forms.ViewCell
	{
		public CustomViewCell()
		{
		}
	}
}
