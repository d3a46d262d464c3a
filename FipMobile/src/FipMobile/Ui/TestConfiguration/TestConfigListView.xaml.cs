/*
 * Lets a list react to the view model's editing state and forwards tapped items to it, and turns a
 * highlight flag into a background color. When the binding context changes, the view moves its
 * PropertyChanged handler to the new view model and recomputes IsEditing, so the property tracks
 * whichever view model is current.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Ralsanex.Fip.ViewModels.ViewModels.TestConfigurations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FipMobile.Ui.TestConfiguration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestConfigListView : ListView
    {
        public static readonly BindableProperty IsEditingProperty =
            BindableProperty.Create(
                "IsEditing",
                typeof(bool),
                typeof(TestConfigListView),
                false,
                defaultBindingMode: BindingMode.OneWay);

        public bool IsEditing
        {
            get => (bool) GetValue(IsEditingProperty);
            // The private setter means only the bound view model's state changes this value.
            private set => SetValue(IsEditingProperty, value);
        }

        private TestConfigurationListViewModel _viewModel;

        public TestConfigListView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Unhooking the previous view model first keeps its later changes from updating this
            // view after the context has moved on.
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            }

            _viewModel = BindingContext as TestConfigurationListViewModel;
            // Recomputing before subscribing resets IsEditing at once, to false when the new
            // context is null.
            RefreshIsEditingValue();

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            }
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TestConfigurationFilteredListViewModel.IsEditingPropertyName)
            {
                RefreshIsEditingValue();
            }
        }

        private void RefreshIsEditingValue()
        {
            // Only the filtered list view model has an editing flag, so any other context gives
            // false.
            var filteredListViewModel = _viewModel as TestConfigurationFilteredListViewModel;
            IsEditing = filteredListViewModel != null && filteredListViewModel.IsEditing;
        }

        private void ListViewOnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }

            // A tapped item that is not a TestConfigViewModel2 reaches the view model as null.
            _viewModel.ChangeSelectedTestConfig(e.Item as TestConfigViewModel2);
        }
    }

    internal class HighlightedToBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameters, CultureInfo cultureInfo)
        {
            // The value must be a boxed bool: true gives HighlightColor, and null or a non-bool
            // throws when unboxed.
            return (bool)value ? Styles.HighlightColor : Styles.UnHighlightedColor;
        }

        public object ConvertBack(object value, Type type, object parameters, CultureInfo cultureInfo)
        {
            throw new NotSupportedException();
        }
    }
}
