// Stand-in for Xamarin.Essentials.Geocoding (Android build: the platform's Geocoder, a service on the internet). The
// places this device's geocoder knows are the file Gerätespeicher.Wurzel/Geocoding.txt, a line per place:
// "address;latitude;longitude" (WGS84, invariant numbers). An address is found where it equals a line's address, case
// and surrounding blanks aside; otherwise (or without that file) the result is empty, as the Geocoder answers for an
// unknown address.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geocoding
    {
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            var orte = new List<Location>();
            string datei = Path.Combine(Gerätespeicher.Wurzel, "Geocoding.txt");
            if (address != null && File.Exists(datei))
            {
                foreach (string zeile in File.ReadLines(datei))
                {
                    string[] teile = zeile.Split(';');
                    if (teile.Length == 3
                        && string.Equals(teile[0].Trim(), address.Trim(), StringComparison.OrdinalIgnoreCase)
                        && double.TryParse(teile[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double breite)
                        && double.TryParse(teile[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double länge))
                        orte.Add(new Location(breite, länge));
                }
            }
            return Task.FromResult<IEnumerable<Location>>(orte);
        }
    }
}
