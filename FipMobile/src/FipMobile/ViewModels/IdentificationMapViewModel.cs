/*
 * Exposes a stored geolocation and a measure title for a map view. The map position and the
 * address are recomputed from Location on every read, and only the constructor sets Location.
 */
using FipMobile.Services.GeoLocation;
using Ralsanex.Fip.Models.GeoLocation;
using Ralsanex.Mvvm;
using Xamarin.Essentials;

namespace FipMobile.ViewModels
{
    class IdentificationMapViewModel : BaseViewModel
    {
        public GeoLocationModel Location { get; private set; }
        public Location MapsPosition => Location.ToMapsPosition();
        public string MeasureTitle { get; private set; }
        public string Address => Location.Address;

        public IdentificationMapViewModel(GeoLocationModel location, string measureTitle = "")
        {
            Location = location;
            MeasureTitle = measureTitle;
        }
    }
}
