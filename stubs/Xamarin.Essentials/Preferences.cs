// Stand-in for Xamarin.Essentials Preferences: key/value settings kept in a JSON file under
// FileSystem.AppDataDirectory, read once and written back on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only the string and bool Get and Set overloads exist here, with no shared-name variants.
    /// Xamarin.Essentials also has int, long, double, float and DateTime overloads, shared-name
    /// forms, and ContainsKey, Remove and Clear.
    /// </summary>
    public static class Preferences
    {
        private const string FileName = "preferences.json";
        private static readonly object Sync = new object();
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        public static string Get(string key, string defaultValue)
        {
            return TryRead(key, out string value) ? value : defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            return TryRead(key, out string value) && bool.TryParse(value, out bool result) ? result : defaultValue;
        }

        /// <summary>A null value removes the key, so the next Get gives the default.</summary>
        public static void Set(string key, string value)
        {
            Write(key, value);
        }

        public static void Set(string key, bool value)
        {
            Write(key, value.ToString(CultureInfo.InvariantCulture));
        }

        private static bool TryRead(string key, out string value)
        {
            lock (Sync)
            {
                return Load().TryGetValue(key, out value);
            }
        }

        private static void Write(string key, string value)
        {
            lock (Sync)
            {
                Dictionary<string, string> current = Load();
                if (value == null)
                {
                    current.Remove(key);
                }
                else
                {
                    current[key] = value;
                }
                string path = FilePath;
                string temp = path + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(current, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temp, path, true);
            }
        }

        private static string FilePath => Path.Combine(FileSystem.AppDataDirectory, FileName);

        /// <summary>Reloads when the data folder has moved since the last read.</summary>
        private static Dictionary<string, string> Load()
        {
            string path = FilePath;
            if (values == null || loadedFrom != path)
            {
                values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                loadedFrom = path;
            }
            return values;
        }
    }
}
