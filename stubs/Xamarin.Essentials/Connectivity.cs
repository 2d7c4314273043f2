// Stand-in for Xamarin.Essentials.Connectivity (Android build: ConnectivityManager). The device is connected
// to a WLAN with internet access; the servers it talks to are reached through the host's network.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum ConnectionProfile
    {
        WiFi
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
    }
}
