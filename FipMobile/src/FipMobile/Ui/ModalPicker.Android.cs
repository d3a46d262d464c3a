/*
 * Shows a tappable row with an uppercased title, the current selection as text and an arrow. On
 * tap it pushes a modal page whose content is a list of the choices. ItemsSource values are each
 * wrapped in a ModalPickerItemViewModel that feeds the list, and tapping a row writes that
 * wrapper's Content back to SelectedItem. The field _listViewSelectedItem remembers which wrapper
 * carries the IsSelected flag: OnPropertyChanging clears it before ItemsSource or SelectedItem
 * change, and OnPropertyChanged finds and flags the matching wrapper afterwards.
 */
using FipMobile.Commands;
using FipMobile.Ui.Converters;
using FipMobile.Ui.Pages;
using FipMobile.Ui.Utilities;
using FipMobile.ViewModels.Ui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FipMobile.Ui
{
    internal class ModalPicker : StackLayout
    {
        #region Constants

        // Strings

        private static readonly string ArrowFile = "ic_menu_next_medium_dorlerex_light_blue";

        // Bindable properties

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(ModalPicker), null, BindingMode.OneWay);
        /// <summary>
        /// The ItemTemplate property below does not go through this bindable property; it reads and
        /// writes the list view's template directly, so _listView must exist before it is used.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = ItemsView<Cell>.ItemTemplateProperty;
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(ModalPicker), null, BindingMode.TwoWay);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(string), typeof(ModalPicker), null, BindingMode.OneWay);

        #endregion

        #region Fields

        // Controls

        private Label _title;
        /// <summary>
        /// Created once in the constructor and placed into every modal page built by CreatePage.
        /// </summary>
        private ListView _listView;

        // Attributes

        private ModalPickerItemViewModel _listViewSelectedItem;

        #endregion

        #region Properties

        // Bindable properties

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        /// <summary>
        /// Setting this replaces the default ModalPickerItemView template installed by
        /// CreateItemTemplate.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return _listView.ItemTemplate; }
            set { _listView.ItemTemplate = value; }
        }
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// InitTitle must run before InitLayout, which adds _title to the row, and InitListView
        /// creates the list that ItemTemplate and the item-source handlers use.
        /// </summary>
        public ModalPicker() : base()
        {
            InitTitle();
            InitListView();
            InitLayout();
            InitGestureRecognizers();
        }

        #endregion

        #region Init

        private void InitTitle()
        {
            _title = new Label()
            {
                BindingContext = this,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Styles.DORLEREXLightBlue,
            };
            // The title label binds to this control and shows Title through a StringValueConverter
            // in its ToUpper mode.
            _title.SetBinding(Label.TextProperty, nameof(Title), BindingMode.OneWay, new StringValueConverter(StringValueConverter.ConversionType.ToUpper));
        }

        private void InitListView()
        {
            _listView = new ListView()
            {
                HasUnevenRows = true,
                ItemTemplate = CreateItemTemplate(),
                SeparatorVisibility = SeparatorVisibility.None,
            };
            _listView.ItemSelected += OnListViewItemSelected;
            _listView.ItemTapped += OnListViewItemTapped;
        }

        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                return new ModalPickerItemView();
            });
        }

        /// <summary>
        /// Clears the list's own selection right after it is set, so no native selected row stays
        /// highlighted; the chosen row is marked by its IsSelected check image.
        /// </summary>
        private void OnListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }

        /// <summary>
        /// Rows are the wrappers built in SetListViewItemsSource, so the cast yields the wrapper;
        /// assigning its Content to SelectedItem runs the property-change overrides that move the
        /// IsSelected flag.
        /// </summary>
        private void OnListViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            ModalPickerItemViewModel item = e.Item as ModalPickerItemViewModel;

            this.SelectedItem = item.Content;
        }

        private void InitLayout()
        {
            Label value = new Label()
            {
                BindingContext = this,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Styles.DORLEREXDarkBlue,
            };
            // Shows the selected value as text via ObjectToStringConverter, updating whenever
            // SelectedItem changes.
            value.SetBinding(Label.TextProperty, nameof(SelectedItem), BindingMode.OneWay, new ObjectToStringConverter());

            StackLayout titleLayout = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };
            titleLayout.Children.Add(_title);
            titleLayout.Children.Add(value);

            Image arrow = new Image()
            {
                Aspect = Aspect.AspectFit,
                BindingContext = this,
                HorizontalOptions = LayoutOptions.End,
                Source = ArrowFile,
                VerticalOptions = LayoutOptions.Center,
            };
            // The arrow is visible only while the picker is enabled.
            arrow.SetBinding(VisualElement.IsVisibleProperty, nameof(IsEnabled));

            StackLayout wholelayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
            wholelayout.Children.Add(titleLayout);
            wholelayout.Children.Add(arrow);

            Children.Add(wholelayout);
        }

        private void InitGestureRecognizers()
        {
            TapGestureRecognizer recognizer = new TapGestureRecognizer();

            recognizer.Command = new Command(OpenPage);
            GestureRecognizers.Add(recognizer);
        }

        #endregion

        #region Gestures event handlers

        /// <summary>
        /// The background turns medium blue as tap feedback and returns to transparent once the
        /// modal push has completed.
        /// </summary>
        private async void OpenPage()
        {
            BackgroundColor = Styles.DORLEREXMediumBlue;

            await Navigation.PushModalAsync(CreatePage());

            BackgroundColor = Color.Transparent;
        }

        #endregion

        #region Page

        /// <summary>
        /// Each call makes a new modal page but reuses the single _listView as its content, titled
        /// with the current Title.
        /// </summary>
        private Page CreatePage()
        {
            return new SimpleModalPage(new ContentPage()
            {
                Content = _listView,
                Title = this.Title,
            });
        }

        #endregion

        #region Bindable properties callback

        /// <summary>
        /// Runs before the new value is stored, so the wrapper flagged for the old selection or old
        /// source is unflagged first.
        /// </summary>
        protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);

            if ((propertyName == ItemsSourceProperty.PropertyName) || (propertyName == SelectedItemProperty.PropertyName))
            {
                ClearListViewSelectedItem();
            }
        }

        private void ClearListViewSelectedItem()
        {
            if (_listViewSelectedItem != null)
            {
                _listViewSelectedItem.IsSelected = false;
            }
            _listViewSelectedItem = null;
        }

        /// <summary>
        /// After an ItemsSource change the wrappers are rebuilt and the selection is searched
        /// again; after a SelectedItem change only the search runs.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == ItemsSourceProperty.PropertyName)
            {
                OnItemsSourceChanged();
            }
            else if (propertyName == SelectedItemProperty.PropertyName)
            {
                SetListViewSelectedItem();
            }
        }

        private void OnItemsSourceChanged()
        {
            SetListViewItemsSource();
            SetListViewSelectedItem();
        }

        /// <summary>
        /// A null ItemsSource yields an empty list; each item, including null or duplicate ones,
        /// gets its own wrapper in source order.
        /// </summary>
        private void SetListViewItemsSource()
        {
            List<ModalPickerItemViewModel> source = new List<ModalPickerItemViewModel>();

            if (ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                {
                    source.Add(new ModalPickerItemViewModel() { Content = item });
                }
            }

            _listView.ItemsSource = source;
        }

        /// <summary>
        /// Equals(object, object) compares each Content with SelectedItem, so a null SelectedItem
        /// matches the first null item and duplicates resolve to the first match. For ItemsSource
        /// {"A", "B"} and SelectedItem "B", the second wrapper gets IsSelected = true; a value not
        /// in the list flags none.
        /// </summary>
        private void SetListViewSelectedItem()
        {
            List<ModalPickerItemViewModel> itemsSource = _listView.ItemsSource as List<ModalPickerItemViewModel>;

            if (itemsSource != null)
            {
                _listViewSelectedItem = itemsSource.FirstOrDefault(x => Equals(x.Content, SelectedItem));
            }

            if (_listViewSelectedItem != null)
            {
                _listViewSelectedItem.IsSelected = true;
            }
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// Pairs the given page with a SimpleCloseCmd built from that same page and hands both to
        /// ModalPage.
        /// </summary>
        private class SimpleModalPage : ModalPage
        {
            #region Constructors

            public SimpleModalPage(Page page) : base(new SimpleCloseCmd(page), page)
            { }

            #endregion
        }

        #endregion
    }
}
