/*
 * Stores string settings in the device preferences through Xamarin.Essentials, and a key with no
 * stored value reads as an empty string unless a default is given.
 */
using Xamarin.Essentials;
using Ralsanex.TestFlowNG.ViewModels.Services;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
    class XamarinRegistry : IPlatformRegistry
    {
        public string GetValue(string key)
        {
            return GetValue(key, string.Empty);
        }

        public string GetValue(string key, string defaultValue)
        {
            return Preferences.Get(key, defaultValue);
        }
        public void SetValue(string key, string value)
        {
            Preferences.Set(key, value);
        }
    }
}
