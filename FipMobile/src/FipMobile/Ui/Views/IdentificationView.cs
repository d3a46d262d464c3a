/*
 * Builds a data table that lists an item's read-only identification fields and connects the view
 * model's open-map request to an external maps app. The constructor filters and sorts the fields
 * into cells, and every cell shares the view model's geolocation command. It then registers a
 * callback with the view model. When the view model calls it with a geolocation field, the
 * location is opened outside the app on the main thread, with an Android web-map fallback.
 */
using System;
using System.Linq;
using FipMobile.Pages;
using FipMobile.ViewModels;
using Ralsanex.Catalog.Fip.ViewModels.Identification;
using Ralsanex.Fip.Models.Identifications;
using Ralsanex.Fip.Resources.Properties;
using Ralsanex.Fip.ViewModels.ViewModels.Identifications;
using Xamarin.Essentials;
using Xamarin.Forms;
using FipMobile.Ui.Controls.Identification;

namespace FipMobile.Ui.Views
{
    internal class IdentificationView : TableView
    {
        public IdentificationView(IdentificationViewModel viewModel, Page identificationPage)
        {
            Intent = TableIntent.Data;
            HasUnevenRows = true;
            VerticalOptions = LayoutOptions.Fill;

            var Root = new TableRoot();
            var IdentificationSection = new TableSection(Ralsanex.Fip.Resources.Properties.Fip.FipResources.Get("CheckBoxReportIdentifiers").ToUpper());

            // Editable fields are left out, and the remaining ones appear in ascending Order, so
            // fields with orders 3, 1 and 2 are shown as 1, 2 and 3.
            var tableViewCells = viewModel.Fields.Where(x => x.IsReadOnly)
                .OrderBy(x => x.Order).Select(x => IdentificationBaseCell.Create(x, viewModel.MapAdressCommand.GeoLocationCommand))
                .ToList();

            IdentificationSection.Add(tableViewCells);


            Root.Add(IdentificationSection);
            this.Root = Root;

            // The view model stores this action and decides when to call it; the hosting page is
            // captured so that it can be passed along.
            viewModel.SetOpenMapAction(geoLocationModel =>
            {
                OpenMapAction(geoLocationModel, identificationPage);
            });

        }

        private void OpenMapAction(GeolocationIdentificationField geolocationIdentificationField, Page identificationPage)
        {
            var mapViewModel = new IdentificationMapViewModel(geolocationIdentificationField.Geolocation, "");

            var location = new Location(mapViewModel.Location.Latitude, mapViewModel.Location.Longitude);

            // NavigationMode.None shows the location without starting directions.
            var options = new MapLaunchOptions { NavigationMode = NavigationMode.None };

            // Launching the map runs on the main thread. Any failure other than a missing map app
            // is swallowed, and the page stays as it was.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Map.OpenAsync(location, options);
                }
                catch (Android.Content.ActivityNotFoundException)
                {
                    // If no app handles the map request, the coordinates go into a web map URL.
                    // The invariant culture keeps a dot as the decimal separator, so a comma
                    // locale cannot turn 45.5 into 45,5 and break the comma that separates
                    // latitude from longitude.
                    var uri = Android.Net.Uri.Parse("https://www.google.com/maps?q=" + location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
                    // Starting an activity from the application context rather than from an
                    // Activity requires the NewTask flag.
                    intent.AddFlags(Android.Content.ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(intent);
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
