// Stand-in for the maker's IXRITRA.XF.Klassen.Updater (IXRITRA.XF library): the app's update feed. The feed
// is the folder Updates/ of the device storage: an update is offered when it holds "update.json"
// ({"versionName": "1.2.3", "apk": "file name in the folder"}) naming a version newer than the running app.
// Installing copies the package into the cache and hands it to the installer (a device action, printed).
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace IXRITRA.XF.Klassen.Updater
{
    /// <summary>Wie ein heruntergeladenes Update installiert wird.</summary>
    public enum InstallationsModus
    {
        /// <summary>Über den Paket-Installer des Systems (Intent).</summary>
        PER_INTENT,
    }

    /// <summary>Eine Version im Update-Verzeichnis.</summary>
    public class ApkVersion
    {
        public string versionName { get; set; }

        public string apk { get; set; }
    }

    /// <summary>Ergebnis der Update-Prüfung.</summary>
    public class ApkUpdateInfo
    {
        public bool UpdateVerfügbar { get; set; }

        public ApkVersion neueVersion { get; set; }
    }

    public class ApkUpdater
    {
        private const string DateiName = "update.json";
        private const string SchlüsselLetztePrüfung = "IXRITRA.Updater.LetztePrüfung";

        /// <summary>Wie Updates installiert werden (für alle Updater).</summary>
        public static InstallationsModus InstallationsModus { get; set; } = InstallationsModus.PER_INTENT;

        // Das Update-Verzeichnis auf dem Gerät.
        private static string UpdateOrdner => Gerätespeicher.Ordner("Updates");

        private ApkUpdateInfo _geprüft;

        /// <summary>
        /// true, wenn heute noch nicht automatisch nach Updates gesucht wurde. Auf false gesetzt, gilt die
        /// automatische Prüfung für heute als erledigt.
        /// </summary>
        public bool AutomatischUpdatePrüfung
        {
            get => Preferences.Get(SchlüsselLetztePrüfung, DateTime.MinValue).Date < DateTime.Today;
            set => Preferences.Set(SchlüsselLetztePrüfung, value ? DateTime.MinValue : DateTime.Today);
        }

        /// <summary>Liest das Update-Verzeichnis und vergleicht dessen Version mit der laufenden App.</summary>
        public Task<ApkUpdateInfo> IstUpdateVerfügbar()
        {
            return Task.Run(() =>
            {
                ApkUpdateInfo info = new ApkUpdateInfo();
                string datei = Path.Combine(UpdateOrdner, DateiName);
                if (File.Exists(datei))
                {
                    ApkVersion version = JsonConvert.DeserializeObject<ApkVersion>(File.ReadAllText(datei));
                    if (version != null && Version.TryParse(version.versionName, out Version neu)
                        && Version.TryParse(AppInfo.VersionString, out Version laufend) && Normalisieren(neu) > Normalisieren(laufend))
                    {
                        info.UpdateVerfügbar = true;
                        info.neueVersion = version;
                    }
                }
                _geprüft = info;
                return info;
            });
        }

        /// <summary>Lädt das gefundene Update herunter und übergibt es dem Installer.</summary>
        public async Task UpdateInstallierenAsync()
        {
            ApkUpdateInfo info = _geprüft;
            if (info == null)
                info = await IstUpdateVerfügbar();
            if (!info.UpdateVerfügbar)
                throw new InvalidOperationException("Es ist kein Update verfügbar.");
            string quelle = Path.Combine(UpdateOrdner, info.neueVersion.apk ?? string.Empty);
            if (string.IsNullOrWhiteSpace(info.neueVersion.apk) || !File.Exists(quelle))
                throw new FileNotFoundException("Das Update-Paket wurde nicht gefunden.", quelle);
            string ziel = Path.Combine(FileSystem.CacheDirectory, Path.GetFileName(quelle));
            await Task.Run(() => File.Copy(quelle, ziel, true));
            Console.WriteLine($"[Gerät] Installieren: {ziel}");
        }

        private static Version Normalisieren(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }
    }
}
