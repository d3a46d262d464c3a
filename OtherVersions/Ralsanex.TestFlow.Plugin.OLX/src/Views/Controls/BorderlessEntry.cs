/*
 * Gives a separate Entry type with no added behaviour or state.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
	public class BorderlessEntry : Entry
	{
		public BorderlessEntry()
		{
		}
	}
}
