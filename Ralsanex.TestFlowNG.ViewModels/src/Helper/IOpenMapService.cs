/*
 * Opens a map at the given latitude and longitude.
 */
using Android.Content;

namespace Ralsanex.TestFlowNG.ViewModels.Helper
{
    public interface IOpenMapService
    {
        void OpenMapUrl(double latitude, double longitude);
    }
}
