/*
 * Adds a bindable SeperatorVisible setting to TableView, so separator visibility can be set in
 * XAML or by binding.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
	public class CustomTableView : Xamarin.Forms.TableView
	{
		/// <summary>
		/// Stores the value for SeperatorVisible and defaults to SeparatorVisibility.Default when
		/// nothing is set.
		/// </summary>
		public static readonly BindableProperty SeperatorVisibleProperty = BindableProperty.Create(nameof(SeperatorVisible),
			typeof(SeparatorVisibility), typeof(CustomTableView), SeparatorVisibility.Default);

		public SeparatorVisibility SeperatorVisible
		{
			get
			{
				return (SeparatorVisibility)GetValue(SeperatorVisibleProperty);
			}
			set
			{
				SetValue(SeperatorVisibleProperty, value);
			}
		}
	}
}
