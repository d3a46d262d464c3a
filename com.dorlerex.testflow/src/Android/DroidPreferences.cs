/*
 * Stores bool and string preferences through Xamarin.Essentials.Preferences, with each key built
 * from a scope and a name.
 */
using Ralsanex.TestFlowNGMobile.App.Interface;

namespace Ralsanex.TestFlowNGMobile.App.Android
{
    /// <summary>
    /// Preferences kept by the device; a scope other than "" prefixes the key.
    /// </summary>
    public class DroidPreferences : IPreferences
    {
        public bool Read(string scope, string key, bool defaultValue)
        {
            return Xamarin.Essentials.Preferences.Get(Key(scope, key), defaultValue);
        }

        public string Read(string scope, string key, string defaultValue)
        {
            return Xamarin.Essentials.Preferences.Get(Key(scope, key), defaultValue);
        }

        public void Write(string scope, string key, bool value)
        {
            Xamarin.Essentials.Preferences.Set(Key(scope, key), value);
        }

        public void Write(string scope, string key, string value)
        {
            Xamarin.Essentials.Preferences.Set(Key(scope, key), value);
        }

        private static string Key(string scope, string key)
        {
            // A null or empty scope leaves the key as it is, and scope Login with key User gives
            // Login.User. Scope a with key b.c and scope a.b with key c therefore share one entry.
            return string.IsNullOrEmpty(scope) ? key : scope + "." + key;
        }
    }
}
