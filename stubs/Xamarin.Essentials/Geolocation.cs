// Stand-in for Xamarin.Essentials.Geolocation (Android build: the phone's GPS through LocationManager). The GPS
// fix of this device is the file Gerätespeicher.Ordner("GPS")/Position.txt: its first line holds latitude and
// longitude in WGS84 (invariant numbers, separated by a blank or semicolon).
// Without that file the device has no fix, and both calls answer null.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Best
    }

    /// <summary>The file's fix answers at once, whatever accuracy and time-out are asked for.</summary>
    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(PositionLesen());

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(PositionLesen());

        static Location PositionLesen()
        {
            string datei = Path.Combine(Gerätespeicher.Ordner("GPS"), "Position.txt");
            if (!File.Exists(datei))
                return null;
            string[] teile = (File.ReadLines(datei).FirstOrDefault() ?? string.Empty)
                .Split(new[] { ' ', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (teile.Length < 2
                || !double.TryParse(teile[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double breite)
                || !double.TryParse(teile[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double länge))
                return null;
            return new Location(breite, länge);
        }
    }
}
