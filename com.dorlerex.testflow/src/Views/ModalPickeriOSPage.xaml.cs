/*
 * Shows a list of items on a modal iOS page so the user can pick one. The item constructor fills
 * the list, preselects the given item and renders each row as a text cell bound to a member path.
 * Selecting a row raises ItemSelected with that item, and the back button pops the modal.
 */
using System;
using System.Collections;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
	public partial class ModalPickeriOSPage : ContentPage
	{
		public EventHandler<Object> ItemSelected { get; set; }

		public ModalPickeriOSPage()
		{
			InitializeComponent();
			iPhoneXUseSurfaceArea();
		}

		private void iPhoneXUseSurfaceArea()
		{
			this.On<iOS>().SetPrefersStatusBarHidden(Xamarin.Forms.PlatformConfiguration.iOSSpecific.StatusBarHiddenMode.False);
			this.On<iOS>().SetPreferredStatusBarUpdateAnimation(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UIStatusBarAnimation.None);
			this.On<iOS>().SetUseSafeArea(true);
		}

		/// <summary>
		/// Chains to the parameterless constructor so that InitializeComponent creates lstItems
		/// before its properties are set here.
		/// </summary>
		public ModalPickeriOSPage(IEnumerable items, object selectedItem, string displayMemberPath):this()
		{
			lstItems.ItemsSource = items;
			lstItems.SelectedItem = selectedItem;
			lstItems.ItemTemplate = CreateItemTemplate(displayMemberPath);
		}

		DataTemplate CreateItemTemplate(string displayMemberPath)
		{
			var template = new DataTemplate(() =>
			{
				var textCell = new TextCell();
				// displayMemberPath is a binding path on each item, so "Name" would show
				// item.Name.
				textCell.SetBinding(TextCell.TextProperty, displayMemberPath);
				return textCell;
			});
			return template;
		}

		void OnItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			// Handlers receive the page as sender and the selected item itself, not the event
			// args.
			ItemSelected?.Invoke(this, e.SelectedItem);
		}

		async void btnBack_Clicked(System.Object sender, System.EventArgs e)
		{
			// Pops through the application's main page navigation, not this page's own Navigation.
			await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();

		}
	}
}
