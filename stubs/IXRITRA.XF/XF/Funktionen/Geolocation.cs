// Stand-in for the maker's IXRITRA.XF.Funktionen.Geolocation (IXRITRA.XF library): the device position
// (GPS), read through Xamarin.Essentials Geolocation, and GsPosition, the maker's position record.
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace IXRITRA.XF.Funktionen.Geolocation
{
    /// <summary>Eine Position in WGS84.</summary>
    public class GsPosition
    {
        public GsPosition(Location location)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));
            Latitude = location.Latitude;
            Longitude = location.Longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class GPS
    {
        private static readonly TimeSpan Wartezeit = TimeSpan.FromSeconds(10);

        /// <summary>true, wenn das Gerät eine Position liefern kann.</summary>
        public static bool IstGPSAktiv()
        {
            try
            {
                return Task.Run(() => Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync()).Result != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Die beste Position, die das Gerät in kurzer Zeit liefert; null, wenn keine zu bekommen ist.</summary>
        public static async Task<GsPosition> TryGetBestGPSLocation(GeolocationAccuracy genauigkeit)
        {
            try
            {
                Location ort = await Xamarin.Essentials.Geolocation.GetLocationAsync(new GeolocationRequest(genauigkeit, Wartezeit));
                if (ort == null)
                    ort = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
                return ort == null ? null : new GsPosition(ort);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
