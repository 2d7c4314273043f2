// Stand-in for the device actions of Xamarin.Essentials (Android build: intents to the phone, SMS, mail, maps and
// browser apps, the vibrator): PhoneDialer, Sms, Email, Map, Browser, Launcher, Vibration. Each action prints one
// line to standard output, e.g. "[Gerät] Telefon: 0123 456", as the other app would show it.
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    internal static class Geräteausgabe
    {
        static readonly object sperre = new object();

        internal static void Zeile(string art, string text)
        {
            lock (sperre)
                Console.WriteLine($"[Gerät] {art}: {text}");
        }

        internal static string Zahl(double wert) => wert.ToString(CultureInfo.InvariantCulture);
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// A null or blank number is just printed here, where Xamarin.Essentials throws
        /// ArgumentNullException.
        /// </summary>
        public static void Open(string number) => Geräteausgabe.Zeile("Telefon", number);
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string recipient)
        {
            Body = body;
            if (!string.IsNullOrWhiteSpace(recipient))
                Recipients = new[] { recipient };
        }

        public string Body { get; }

        public string[] Recipients { get; } = new string[0];
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            Geräteausgabe.Zeile("SMS", $"{string.Join(", ", message.Recipients)} \"{message.Body}\"");
            return Task.CompletedTask;
        }
    }

    public static class Email
    {
        public static Task ComposeAsync(string subject, string body, params string[] to)
        {
            Geräteausgabe.Zeile("E-Mail", $"{string.Join(", ", to)} \"{subject}\" \"{body}\"");
            return Task.CompletedTask;
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class Placemark
    {
        public string CountryName { get; set; }

        public string Thoroughfare { get; set; }

        public string Locality { get; set; }
    }

    /// <summary>
    /// Only two modes are here; Xamarin.Essentials also has Default, Bicycling, Transit and
    /// Walking.
    /// </summary>
    public enum NavigationMode
    {
        None,
        Driving
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }

        public NavigationMode NavigationMode { get; set; } = NavigationMode.None;
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Geräteausgabe.Zeile("Karte", $"{Geräteausgabe.Zahl(location.Latitude)}, {Geräteausgabe.Zahl(location.Longitude)}{Optionen(options)}");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Placemark placemark, MapLaunchOptions options)
        {
            string ort = string.Join(", ", new[] { placemark.Thoroughfare, placemark.Locality, placemark.CountryName }
                .Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
            Geräteausgabe.Zeile("Karte", ort + Optionen(options));
            return Task.CompletedTask;
        }

        static string Optionen(MapLaunchOptions options)
        {
            string text = string.IsNullOrEmpty(options.Name) ? string.Empty : $" \"{options.Name}\"";
            if (options.NavigationMode != NavigationMode.None)
                text += $" Navigation {options.NavigationMode}";
            return text;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            // Android hands a tel: address to the phone app.
            if (uri.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
                Geräteausgabe.Zeile("Telefon", Uri.UnescapeDataString(uri.Substring(4)));
            else
                Geräteausgabe.Zeile("Browser", uri);
            return Task.CompletedTask;
        }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(OpenFileRequest request)
        {
            Geräteausgabe.Zeile("Datei öffnen", request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        // Android vibrates 500 ms when no duration is given.
        public static void Vibrate() => Vibrate(500);

        public static void Vibrate(double duration) => Geräteausgabe.Zeile("Vibration", $"{Geräteausgabe.Zahl(duration)} ms");
    }
}
