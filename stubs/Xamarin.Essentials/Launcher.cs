// Stand-in for Xamarin.Essentials Launcher, Browser, Map, Email and PhoneDialer: a console has no
// other app to hand these to, so each request is printed on the standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[Launcher] open {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[Browser] open {uri}");
            return Task.CompletedTask;
        }
    }

    public enum NavigationMode
    {
        None = 0
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        /// <summary>
        /// This only prints the place: unlike Xamarin.Essentials, no map app opens, and the options
        /// do nothing beyond the printed navigation mode.
        /// </summary>
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[Map] open {0},{1} (navigation {2})",
                location.Latitude, location.Longitude, options?.NavigationMode ?? NavigationMode.None));
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"[Email] compose to {string.Join(", ", message.To ?? new List<string>())}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            Console.WriteLine($"[PhoneDialer] dial {number}");
        }
    }
}
