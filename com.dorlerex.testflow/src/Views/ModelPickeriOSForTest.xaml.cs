/*
 * Shows a full-screen iOS list page where each item is drawn as a text cell bound to a
 * caller-chosen property path. Picking a row reports the chosen object through ItemSelected, and
 * the back button closes the top modal page of the application's main page.
 */
using Ralsanex.TestFlowNGMobile.MobileResources;
using System;
using System.Collections;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    public partial class ModelPickeriOSForTest : ContentPage
    {
        /// <summary>
        /// Receives this page as sender and the newly selected item.
        /// </summary>
        public EventHandler<object> ItemSelected { get; set; }

        public ModelPickeriOSForTest()
        {
            InitializeComponent();
            iPhoneXUseSurfaceArea();

        }
        private void iPhoneXUseSurfaceArea()
        {
            this.On<iOS>().SetPrefersStatusBarHidden(StatusBarHiddenMode.True);
            this.On<iOS>().SetPreferredStatusBarUpdateAnimation(UIStatusBarAnimation.None);
            this.On<iOS>().SetUseSafeArea(true);
        }
        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so lstItems exists before it is
        /// assigned.
        /// </summary>
        public ModelPickeriOSForTest(IEnumerable items, object selectedItem, string displayMemberPath) : this()
        {
            this.lstItems.ItemsSource = items;
            this.lstItems.SelectedItem = selectedItem;
            this.lstItems.ItemTemplate = CreateItemTemplate(displayMemberPath);
        }

        private DataTemplate CreateItemTemplate(string displayMemberPath)
        {
            DataTemplate itemTemplate = new DataTemplate(() =>
            {
                TextCell textCell = new TextCell();
                // The path is resolved against each item, so "Name" shows item.Name.
                textCell.SetBinding(TextCell.TextProperty, displayMemberPath);
                return textCell;

            });

            return itemTemplate;

        }



        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            this.ItemSelected?.Invoke(this, e.SelectedItem);
        }
        async void btnBack_Clicked(System.Object sender, System.EventArgs e)
        {
            // Pops the topmost modal page from the main page's navigation stack, not necessarily
            // this page.
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
