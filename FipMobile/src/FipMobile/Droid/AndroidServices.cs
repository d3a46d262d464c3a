using System;
using System.Globalization;
using FipMobile.Utilities;
using Ralsanex.Fip.Models.UserPreferences;
using Xamarin.Essentials;

namespace FipMobile.Droid
{
    /// <summary>
    /// The settings service of the Android application; the test flow reads no setting from it.
    /// </summary>
    public class ApplicationSettingsService
    {
    }
}

namespace FipMobile.Droid.Repositories
{
    /// <summary>
    /// The preferences kept in the device's preferences, one key per preference name and field.
    /// </summary>
    public class PreferencesRepositoryAndroid : IPreferencesRepository
    {
        public T ReadPreference<T>(string preferenceName, string fieldName, T defaultValue)
        {
            var value = Preferences.Get(GetKey(preferenceName, fieldName), (string)null);
            if (value == null)
                return defaultValue;

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        public void WritePreference<T>(string preferenceName, string fieldName, T value)
        {
            // A null value removes the field, so it reads back as its default.
            Preferences.Set(GetKey(preferenceName, fieldName), value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The device keeps each value as it is written.
        /// </summary>
        public void SaveSettings()
        {
        }

        private static string GetKey(string preferenceName, string fieldName)
        {
            return preferenceName + "." + fieldName;
        }
    }
}

namespace FipMobile.Droid.Utilities
{
    public class DeviceInfoAndroid : IDeviceInfo
    {
        /// <summary>
        /// The language and region of the device, e.g. "fr-CA".
        /// </summary>
        public string Locale()
        {
            return CultureInfo.CurrentUICulture.Name;
        }
    }
}
