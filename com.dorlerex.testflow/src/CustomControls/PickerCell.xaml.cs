/*
 * A table cell that shows a title and the text of the selected item, and lets the user choose
 * another item from Items. Tapping the cell opens a modal picker page on iOS or focuses the
 * embedded picker on Android. A choice made in the iOS page is written back to SelectedItem, which
 * its two-way binding pushes to the bound source. DisplayMemberPath chooses which property of each
 * item is displayed, both in the label and in the picker's list.
 */
namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class PickerCell : ViewCell
    {
        #region Bindable Properties

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(PickerCell),
            string.Empty,
            BindingMode.OneWay);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(
            nameof(Items),
            typeof(System.Collections.IEnumerable),
            typeof(PickerCell),
            Enumerable.Empty<object>(),
            BindingMode.OneWay);

        public System.Collections.IEnumerable Items
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public static readonly BindableProperty IsDisplayProperty = BindableProperty.Create(
            nameof(IsDisplay),
            typeof(bool),
            typeof(PickerCell),
            true,
            BindingMode.TwoWay);

        public bool IsDisplay
        {
            get { return (bool)GetValue(IsDisplayProperty); }
            set { SetValue(IsDisplayProperty, value); }
        }

        /// <summary>
        /// Two-way, so a choice made in the cell reaches the bound source; each change rebinds the
        /// label to the new item.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem),
            typeof(object),
            typeof(PickerCell),
            null,
            BindingMode.TwoWay,
            propertyChanged: OnSelectedItemPropertyChanged);

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// A change rebinds both the label and the picker's item display.
        /// </summary>
        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(
            nameof(DisplayMemberPath),
            typeof(string),
            typeof(PickerCell),
            string.Empty,
            BindingMode.TwoWay,
            propertyChanged: OnDisplayMemberPathPropertyChanged);

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The iOS modal page opened by the last tap; OnItemSelected is subscribed to its
        /// ItemSelected event.
        /// </summary>
        private Ralsanex.TestFlowNGMobile.App.Views.ModalPickeriOSPage currentModalPickeriOSPage;

        #endregion

        #region Ctor

        /// <summary>
        /// A view cell with a label (left) and a picker (right)
        /// </summary>
        public PickerCell()
        {
            InitializeComponent();
        }
        #endregion

        #region PropertyChanged Handlers

        private static void OnDisplayMemberPathPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var pickerCell = (PickerCell)bindable;
            pickerCell.UpdateLabelBinding();
            pickerCell.UpdatePickerBinding();
        }

        private static void OnSelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var pickerCell = (PickerCell)bindable;
            pickerCell.UpdateLabelBinding();
        }

        /// <summary>
        /// Uses SelectedItem itself as the binding source and DisplayMemberPath as the path, so
        /// with a path of Name and an item whose Name is A, the label shows A. When SelectedItem
        /// becomes null, the label keeps its previous binding.
        /// </summary>
        private void UpdateLabelBinding()
        {
            if (SelectedItem != null)
            {
                lblSelectedItem.SetBinding(Label.TextProperty, new Xamarin.Forms.Binding(DisplayMemberPath, BindingMode.OneWay, null, null, null, SelectedItem));
            }
        }

        /// <summary>
        /// Skipped while the picker has no ItemsSource, so a path change made before then does not
        /// reach the picker's item display.
        /// </summary>
        private void UpdatePickerBinding()
        {
            if (picker.ItemsSource != null)
            {
                picker.ItemDisplayBinding = new Xamarin.Forms.Binding(DisplayMemberPath, BindingMode.OneWay);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Any platform other than iOS or Android does nothing on tap.
        /// </summary>
        private async void OnItemTapped(object sender, System.EventArgs e)
        {
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    // A new page is built on every iOS tap, seeded with the current items,
                    // selection and display path.
                    currentModalPickeriOSPage = new Views.ModalPickeriOSPage(Items, SelectedItem, DisplayMemberPath);
                    currentModalPickeriOSPage.ItemSelected += OnItemSelected;
                    await Application.Current.MainPage.Navigation.PushModalAsync(currentModalPickeriOSPage);
                    break;
                case Xamarin.Forms.Device.Android:
                    picker.Focus();
                    break;
            }
        }

        /// <summary>
        /// A null result from the modal page leaves the current selection unchanged.
        /// </summary>
        private void OnItemSelected(object sender, object selectedItem)
        {
            if (selectedItem != null)
            {
                // Goes through the bindable property, which runs OnSelectedItemPropertyChanged to
                // rebind the label and pushes the value back through the two-way binding.
                SelectedItem = selectedItem;
            }
        }

        #endregion
    }
}
