/*
 * Provides a header-plus-list view whose six bindable properties let a page bind a title, a header
 * image, per-wavelength rows and advisory values. Xamarin.Forms calls OnPropertyChanged with the
 * property's name whenever a bound value changes. That override copies the title, image and rows
 * into the XAML-named labelHeader, imageHeader and listDetails elements, and sizes the list to fit
 * its rows. Those elements exist only after the constructor's InitializeComponent call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailTableView : ContentView
    {
        /// <summary>
        /// Registered as IList, but the CLR getter casts to List&lt;DetailPerWavelengthModel&gt;,
        /// so a bound value must be that concrete list type for the getter to succeed.
        /// </summary>
        public static readonly BindableProperty DetailPerWavelengthProperty =
            BindableProperty.Create(nameof(DetailPerWavelength), typeof(IList),
                typeof(DetailTableView));

        public static readonly BindableProperty DetailsHeaderTitleProperty =
            BindableProperty.Create(nameof(DetailsHeaderTitle), typeof(string), typeof(DetailTableView));

        public static readonly BindableProperty ImageNameForDetailsHeaderProperty =
            BindableProperty.Create(nameof(ImageNameForDetailsHeader), typeof(string), typeof(DetailTableView));

        /// <summary>
        /// These three values are held only for bindings; OnPropertyChanged copies none of them to
        /// an element.
        /// </summary>
        public static readonly BindableProperty IsSupportAdvisoryModeProperty =
            BindableProperty.Create(nameof(IsSupportAdvisoryMode), typeof(bool), typeof(DetailTableView));

        public static readonly BindableProperty IsStarImageVisibleProperty =
            BindableProperty.Create(nameof(IsStarImageVisible), typeof(bool), typeof(DetailTableView));

        public static readonly BindableProperty AdvisorRatingProperty =
            BindableProperty.Create(nameof(AdvisorRating), typeof(double?), typeof(DetailTableView));

        public List<DetailPerWavelengthModel> DetailPerWavelength
        {
            get => (List<DetailPerWavelengthModel>)GetValue(DetailPerWavelengthProperty);
            set => SetValue(DetailPerWavelengthProperty, value);
        }

        public string DetailsHeaderTitle
        {
            get => (string)GetValue(DetailsHeaderTitleProperty);
            set => SetValue(DetailsHeaderTitleProperty, value);
        }

        public string ImageNameForDetailsHeader
        {
            get => (string)GetValue(ImageNameForDetailsHeaderProperty);
            set => SetValue(ImageNameForDetailsHeaderProperty, value);
        }

        public bool IsSupportAdvisoryMode
        {
            get => (bool)GetValue(IsSupportAdvisoryModeProperty);
            set => SetValue(IsSupportAdvisoryModeProperty, value);
        }

        public bool IsStarImageVisible
        {
            get => (bool)GetValue(IsStarImageVisibleProperty);
            set => SetValue(IsStarImageVisibleProperty, value);
        }

        public double? AdvisorRating
        {
            get => (double?)GetValue(AdvisorRatingProperty);
            set => SetValue(AdvisorRatingProperty, value);
        }

        public DetailTableView()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The case labels use nameof, so they equal the names the bindable properties were
            // registered with, and each SetValue lands in its case.
            switch (propertyName)
            {
                case nameof(DetailsHeaderTitle):
                    labelHeader.Text = DetailsHeaderTitle;
                    break;
                case nameof(ImageNameForDetailsHeader):
                    // The string becomes an ImageSource through the implicit conversion
                    // Xamarin.Forms defines from string.
                    imageHeader.Source = ImageNameForDetailsHeader;
                    break;
                case nameof(DetailPerWavelength):
                    listDetails.ItemsSource = DetailPerWavelength;
                    if (DetailPerWavelength != null)
                        listDetails.HeightRequest = 55 * DetailPerWavelength.Count;
                    // Ten units are added after the row total, so three rows end at 175.
                    listDetails.HeightRequest = listDetails.HeightRequest + 10;
                    break;
            }
        }
    }
}
