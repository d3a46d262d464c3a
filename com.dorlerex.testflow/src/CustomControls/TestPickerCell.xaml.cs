/*
 * A list cell that lets the user pick one item from a collection and shows the chosen item in a
 * label. Bindable properties carry the title, items, display flag, selected item and a display
 * member path. Changing the selected item or the path rebinds the label, and changing the path
 * also sets how the picker element renders each item. On iOS, tapping the cell opens a modal page
 * for the choice. On Android, tapping focuses the picker. A choice from the modal page is written
 * to SelectedItem, which flows back to the bound source through its two-way default.
 */
using System;
using System.Collections;
using System.Linq;
using Ralsanex.TestFlowNGMobile.App.Views;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public partial class TestPickerCell : ViewCell
    {
        public static readonly BindableProperty TitleProperty
            = BindableProperty.Create(propertyName: "Title", returnType: typeof(string), declaringType: typeof(TestPickerCell), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ItemsProperty
            = BindableProperty.Create(propertyName: "Items", returnType: typeof(IEnumerable), declaringType: typeof(TestPickerCell), defaultValue: Enumerable.Empty<object>(), defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty IsDisplayProperty
            = BindableProperty.Create(propertyName: "IsDisplay", returnType: typeof(bool), declaringType: typeof(TestPickerCell), defaultValue: true, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Every change, from the binding source or from a modal choice, runs
        /// OnSelectedItemPropertyChanged so the label follows the new item.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty
            = BindableProperty.Create(propertyName: "SelectedItem", returnType: typeof(object), declaringType: typeof(TestPickerCell), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedItemPropertyChanged);

        public static readonly BindableProperty DisplayMemberPathProperty = 
                                               BindableProperty.Create(propertyName: "DisplayMemberPath", returnType: typeof(string), 
                                               declaringType: typeof(TestPickerCell),  defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay, 
                                               propertyChanged: OnDisplayMemberPathPropertyChanged);

        /// <summary>
        /// Holds the modal page from the latest iOS tap, and each tap replaces it.
        /// </summary>
        ModelPickeriOSForTest currentModalPickeriOSPage;
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public IEnumerable Items
        {
            get => (IEnumerable)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public bool IsDisplay
        {
            get => (bool)GetValue(IsDisplayProperty);
            set => SetValue(IsDisplayProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public TestPickerCell()
        {
            InitializeComponent();
        }

        private static void OnDisplayMemberPathPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (TestPickerCell)bindable;
            picker.UpdateLabelBinding();
            picker.UpdatePickerBinding();
        }

        private static void OnSelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (TestPickerCell)bindable;
            picker.UpdateLabelBinding();
        }

        /// <summary>
        /// The label is bound to the selected item through DisplayMemberPath, so with path "Name"
        /// and an item whose Name is "Blood" the label shows "Blood". A null SelectedItem leaves
        /// the earlier binding in place, so clearing the selection does not blank the label.
        /// </summary>
        private void UpdateLabelBinding()
        {
            if (SelectedItem != null)
            {
                var labelBinding = new Binding(path: DisplayMemberPath, mode: BindingMode.OneWay, source: SelectedItem);
                lblSelectedItem.SetBinding(Label.TextProperty, binding: labelBinding);
            }
        }

        /// <summary>
        /// With a null source, each entry of ItemsSource becomes the binding source as the picker
        /// renders it. If ItemsSource is still null when the path changes, this method sets no
        /// display binding.
        /// </summary>
        private void UpdatePickerBinding()
        {
            if (picker.ItemsSource != null)
            {
                picker.ItemDisplayBinding =
                    new Binding(path: DisplayMemberPath, mode: BindingMode.OneWay, source: null);
            }
        }

        /// <summary>
        /// The iOS page receives the current items, selection and path. A new ItemSelected handler
        /// is attached on every tap. Platforms other than iOS and Android do nothing.
        /// </summary>
        private async void OnItemTapped(object sender, EventArgs e)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:

                    currentModalPickeriOSPage = new ModelPickeriOSForTest(Items, SelectedItem, DisplayMemberPath);
                    currentModalPickeriOSPage.ItemSelected += OnItemSelected;
                    await Application.Current.MainPage.Navigation.PushModalAsync(currentModalPickeriOSPage);
                    break;

                case Device.Android:
                    picker.Focus();
                    break;
            }
        }

        /// <summary>
        /// A null choice is ignored, so the modal page cannot clear the selection.
        /// </summary>
        private void OnItemSelected(object sender, object selectedItem)
        {
            if (selectedItem != null)
            {
              SelectedItem=selectedItem;
            }
        }
    }
}
