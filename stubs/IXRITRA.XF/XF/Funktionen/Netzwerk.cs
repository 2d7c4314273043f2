// Stand-in for the maker's IXRITRA.XF.Funktionen.Netzwerk (IXRITRA.XF library): whether the device is online
// (Xamarin.Essentials Connectivity), an HTTP handler that accepts every server certificate, and the Wi-Fi
// switch (WIFI: the stand-in device's switch, on at start; switching it is a device action, printed).
using System;
using Xamarin.Essentials;

namespace IXRITRA.XF.Funktionen
{
    public static class Netzwerk
    {
        /// <summary>true, wenn eine Netzwerkverbindung mit Zugang besteht.</summary>
        public static bool IsNetworkConnectionAvailable
        {
            get
            {
                NetworkAccess zugang = Connectivity.NetworkAccess;
                return zugang == NetworkAccess.Internet || zugang == NetworkAccess.ConstrainedInternet || zugang == NetworkAccess.Local;
            }
        }

        /// <summary>Das WLAN des Geräts.</summary>
        public static class WIFI
        {
            private static bool _eingeschaltet = true;

            public static bool IsWifiEnabled => _eingeschaltet;

            /// <summary>Schaltet das WLAN ein oder aus.</summary>
            public static void SetWifiEnabled(bool eingeschaltet)
            {
                if (_eingeschaltet == eingeschaltet)
                    return;
                _eingeschaltet = eingeschaltet;
                Console.WriteLine("[Gerät] WLAN: " + (eingeschaltet ? "an" : "aus"));
            }
        }
    }
}
