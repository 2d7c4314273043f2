// Stand-in for the maker's IXRITRA.XF.Funktionen.Anwendung and Betriebssystem (IXRITRA.XF library): the app
// itself (installation id, toast, closing) and the operating system (tablet, dark mode, other apps). Apps
// "installed" on the stand-in device are the entries of the folder Apps/ in the device storage; starting one
// is a device action printed as one line, and brings that app to the front (see Android.App.Aktivitäten).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IXRITRA.XF.Funktionen
{
    public static class Anwendung
    {
        private const string SchlüsselInstallationsID = "IXRITRA.InstallationsID";

        /// <summary>Kennung dieser Installation: beim ersten Aufruf erzeugt, dann in den Einstellungen behalten.</summary>
        public static string InstallationsID()
        {
            string id = Preferences.Get(SchlüsselInstallationsID, (string)null);
            if (string.IsNullOrWhiteSpace(id))
            {
                id = Guid.NewGuid().ToString("N");
                Preferences.Set(SchlüsselInstallationsID, id);
            }
            return id;
        }

        /// <summary>true, wenn die App in einem Emulator läuft.</summary>
        public static bool IstVirtuell()
        {
            return DeviceInfo.DeviceType == DeviceType.Virtual;
        }

        /// <summary>Kurze Meldung am unteren Bildschirmrand.</summary>
        public static void Toast(string text)
        {
            Console.WriteLine("[Gerät] Toast: " + text);
        }

        /// <summary>Beendet die App.</summary>
        public static void Close()
        {
            Device.PlatformServices.QuitApplication();
        }
    }

    public static class Betriebssystem
    {
        /// <summary>true auf einem Tablet.</summary>
        public static bool IstTablet()
        {
            return Device.Idiom == TargetIdiom.Tablet;
        }

        /// <summary>true, wenn das System das dunkle Design verwendet.</summary>
        public static bool IstDarkMode()
        {
            return Application.Current != null && Application.Current.RequestedTheme == OSAppTheme.Dark;
        }

        /// <summary>true, wenn die App mit diesem Paketnamen auf dem Gerät installiert ist.</summary>
        public static bool IstAnwendungInstalliert(string paketName)
        {
            if (string.IsNullOrWhiteSpace(paketName))
                return false;
            string ordner = Gerätespeicher.Ordner("Apps");
            return File.Exists(Path.Combine(ordner, paketName)) || Directory.Exists(Path.Combine(ordner, paketName));
        }

        /// <summary>Startet eine andere App.</summary>
        public static void AnwendungStarten(string paketName)
        {
            AnwendungStarten(paketName, null);
        }

        /// <summary>Startet eine andere App und gibt ihr die Parameter als Extras mit.</summary>
        public static void AnwendungStarten(string paketName, Dictionary<string, string> parameter)
        {
            if (!IstAnwendungInstalliert(paketName))
                throw new InvalidOperationException($"Die Anwendung {paketName} ist nicht installiert.");
            string extras = parameter == null || parameter.Count == 0
                ? string.Empty
                : " " + string.Join(" ", parameter.Select(p => $"--extra {p.Key}={p.Value}"));
            Console.WriteLine($"[Gerät] App starten: {paketName}{extras}");
            Android.App.Aktivitäten.AndereAppStarten();
        }
    }
}
