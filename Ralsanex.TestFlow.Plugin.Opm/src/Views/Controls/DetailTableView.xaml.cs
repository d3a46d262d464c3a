/*
 * Shows a collection of detail rows in a list sized to fit them: assigning DetailPerRow, directly
 * or through a one-way binding, raises OnPropertyChanged, which hands the collection to
 * listDetails and sets its height.
 */
using Ralsanex.TestFlow.Plugin.Opm.Model;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailTableView : ContentView
    {
        public DetailTableView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to null, so the list starts empty.
        /// </summary>
        public static readonly BindableProperty DetailPerRowProperty = BindableProperty.Create(
            nameof(DetailPerRow),
            typeof(ObservableCollection<DetailTableModel>),
            typeof(DetailTableView),
            default(ObservableCollection<DetailTableModel>),
            BindingMode.OneWay);

        public ObservableCollection<DetailTableModel> DetailPerRow
        {
            set
            {
                SetValue(DetailPerRowProperty, value);
            }

            get
            {
                return (ObservableCollection<DetailTableModel>)GetValue(DetailPerRowProperty);
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Runs only when the property itself is reassigned; adding items to the same
            // collection later does not resize the list.
            if (propertyName == nameof(DetailPerRow))
            {
                listDetails.ItemsSource = DetailPerRow;
                // Allots 28 units per row.
                if(DetailPerRow!=null)
                    listDetails.HeightRequest = 28 * DetailPerRow.Count;
                // Adds 10 units of padding, e.g. 3 rows give 28 * 3 + 10 = 94.
                listDetails.HeightRequest = listDetails.HeightRequest + 10;
            }
        }
    }
}
