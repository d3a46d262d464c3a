/*
 * A reusable Xamarin.Forms view shows a header image, a header title and a list of per-wavelength
 * detail rows. Callers set or bind its bindable properties. Each change reaches OnPropertyChanged,
 * which copies the new value into the matching child control declared in the XAML. For the row
 * list, it also sizes the list to fit its rows.
 */
using Ralsanex.TestFlow.Plugin.OLX.Model;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailTableView : ContentView
    {
        public DetailTableView()
        {
            // Creates the named XAML children (imageHeader, labelHeader, listDetails), which
            // OnPropertyChanged writes into when a property changes.
            InitializeComponent();
        }

        /// <summary>
        /// Holds the rows shown in listDetails. A new value reaches OnPropertyChanged, which
        /// rebinds the list and recomputes its height.
        /// </summary>
        public static readonly BindableProperty DetailPerWavelengthProperty =
            BindableProperty.Create(nameof(DetailPerWavelength), typeof(IList), typeof(DetailTableView), default(IList), BindingMode.OneWay, propertyChanged: null);

        public List<DetailPerWavelengthModel> DetailPerWavelength
        {
            get { return (List<DetailPerWavelengthModel>)GetValue(DetailPerWavelengthProperty); }
            set { SetValue(DetailPerWavelengthProperty, value); }
        }

        public static readonly BindableProperty DetailsHeaderTitleProperty =
            BindableProperty.Create(nameof(DetailsHeaderTitle), typeof(string), typeof(DetailTableView), default(string), BindingMode.OneWay, propertyChanged: null);

        public string DetailsHeaderTitle
        {
            get { return (string)GetValue(DetailsHeaderTitleProperty); }
            set { SetValue(DetailsHeaderTitleProperty, value); }
        }

        public static readonly BindableProperty ImageNameForDetailsHeaderProperty =
            BindableProperty.Create(nameof(ImageNameForDetailsHeader), typeof(string), typeof(DetailTableView), default(string), BindingMode.OneWay, propertyChanged: null);

        public string ImageNameForDetailsHeader
        {
            get { return (string)GetValue(ImageNameForDetailsHeaderProperty); }
            set { SetValue(ImageNameForDetailsHeaderProperty, value); }
        }


        /// <summary>
        /// The switch in OnPropertyChanged has no case for this property, so setting it changes no
        /// child control from this class.
        /// </summary>
        public static readonly BindableProperty IsSupportAdvisoryModeProperty =
            BindableProperty.Create(nameof(IsSupportAdvisoryMode), typeof(bool), typeof(DetailTableView), null, BindingMode.OneWay, propertyChanged: null);

        public bool IsSupportAdvisoryMode
        {
            get { return (bool)GetValue(IsSupportAdvisoryModeProperty); }
            set { SetValue(IsSupportAdvisoryModeProperty, value); }
        }

        public static readonly BindableProperty IsStarImageVisibleProperty =
            BindableProperty.Create(nameof(IsStarImageVisible), typeof(bool), typeof(DetailTableView), null, BindingMode.OneWay, propertyChanged: null);

        public bool IsStarImageVisible
        {
            get { return (bool)GetValue(IsStarImageVisibleProperty); }
            set { SetValue(IsStarImageVisibleProperty, value); }
        }

        /// <summary>
        /// Nullable, so no rating can be told apart from a rating of zero. The switch below has no
        /// case for it.
        /// </summary>
        public static readonly BindableProperty AdvisorRatingProperty =
            BindableProperty.Create(nameof(AdvisorRating), typeof(double?), typeof(DetailTableView), default(double?), BindingMode.OneWay, propertyChanged: null);

        public double? AdvisorRating
        {
            get { return (double?)GetValue(AdvisorRatingProperty); }
            set { SetValue(AdvisorRatingProperty, value); }
        }

        /// <summary>
        /// Called with the member name after a value changes through SetValue, so the switch can
        /// route each property to its child control.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Runs first so the base class still raises PropertyChanged for any bindings on this
            // view.
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(ImageNameForDetailsHeader):
                    // The string is converted to an ImageSource by the Xamarin.Forms implicit
                    // conversion.
                    imageHeader.Source = ImageNameForDetailsHeader;
                    break;
                case nameof(DetailPerWavelength):

                    listDetails.ItemsSource = DetailPerWavelength;
                    if (DetailPerWavelength != null)
                    {
                        // Each row is given 55 units of height, so the list shows every row
                        // without scrolling.
                        listDetails.HeightRequest = 55 * DetailPerWavelength.Count;
                    }
                    // Adds 10 units of padding to the row total: for 3 rows, 55 × 3 = 165, plus 10
                    // = 175.
                    listDetails.HeightRequest += 10;

                    break;
                case nameof(DetailsHeaderTitle):
                    labelHeader.Text = DetailsHeaderTitle;
                    break;
                default:
                    break;
            }

        }
    }
}
