// Stand-in for the maker's IXRITRA.XF.Klassen.Diagnosedaten (IXRITRA.XF library): collects files of the app
// into a zip package and mails it, with system information, to the maker's support. The mail goes through
// the MailClient stand-in, so the package lands in the folder Postausgang/ of the device storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using IXRITRA.Funktionen.WebApi;
using Xamarin.Essentials;

namespace IXRITRA.XF.Klassen
{
    public class Diagnosedaten : IDisposable
    {
        public enum Status
        {
            DatenWerdenVorbereitet,
            DatenKomprimiert,
            ErstelleEmailNachricht,
            SendeDatenAnIXRITRA,
            FehlerBeimVersenden,
        }

        public event EventHandler<Status> StatusMeldung;

        private readonly string _basisPfad;
        private readonly string _arbeitsOrdner;
        private readonly string _paketDatei;
        private ZipArchive _paket;

        /// <param name="basisPfad">Dateien unterhalb dieses Ordners kommen mit ihrem Pfad relativ zu ihm ins Paket.</param>
        public Diagnosedaten(string basisPfad)
        {
            _basisPfad = basisPfad;
            _arbeitsOrdner = Path.Combine(FileSystem.CacheDirectory, "Diagnosedaten_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_arbeitsOrdner);
            _paketDatei = Path.Combine(_arbeitsOrdner, $"Diagnosedaten_{DateTime.Now:yyyyMMdd_HHmmss}.zip");
            _paket = ZipFile.Open(_paketDatei, ZipArchiveMode.Create);
        }

        /// <summary>Der Empfänger der Mail.</summary>
        public MailClient.MailAddress Empfänger { get; set; }

        /// <summary>Zeilen, die zusätzlich zu den Systeminformationen in die Mail kommen.</summary>
        public List<string> AdditionalSystemInformationText { get; } = new List<string>();

        /// <summary>Nimmt eine Datei ins Paket auf (gelesen wird sie sofort, auch wenn sie gerade geöffnet ist).</summary>
        /// <param name="komprimieren">true: gepackt, false: unverändert gespeichert.</param>
        public Task AddFileAsync(string datei, bool komprimieren)
        {
            return Task.Run(() => DateiAufnehmen(datei, komprimieren));
        }

        /// <summary>Nimmt einen Ordner mit allen Unterordnern ins Paket auf.</summary>
        public Task AddDirectoryAsync(string ordner, bool komprimieren)
        {
            return Task.Run(() =>
            {
                if (!Directory.Exists(ordner))
                    return;
                foreach (string datei in Directory.EnumerateFiles(ordner, "*", SearchOption.AllDirectories))
                    DateiAufnehmen(datei, komprimieren);
            });
        }

        /// <summary>Schließt das Paket und sendet es mit diesem Betreff.</summary>
        public async Task DiagnosedatenSenden(string betreff)
        {
            try
            {
                Melden(Status.DatenWerdenVorbereitet);
                string systemInfo = SystemInformationen();
                lock (this)
                {
                    ZipArchiveEntry eintrag = _paket.CreateEntry("Systeminformationen.txt");
                    using (StreamWriter schreiber = new StreamWriter(eintrag.Open(), Encoding.UTF8))
                        schreiber.Write(systemInfo);
                    _paket.Dispose();
                    _paket = null;
                }
                Melden(Status.DatenKomprimiert);

                Melden(Status.ErstelleEmailNachricht);
                if (Empfänger == null)
                    throw new InvalidOperationException("Es ist kein Empfänger angegeben.");

                Melden(Status.SendeDatenAnIXRITRA);
                await new MailClient().SendenAsync(Empfänger, betreff, systemInfo, new[] { _paketDatei });
            }
            catch (Exception)
            {
                Melden(Status.FehlerBeimVersenden);
                throw;
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                _paket?.Dispose();
                _paket = null;
            }
            try
            {
                Directory.Delete(_arbeitsOrdner, true);
            }
            catch (IOException)
            {
            }
        }

        private void DateiAufnehmen(string datei, bool komprimieren)
        {
            if (!File.Exists(datei))
                throw new FileNotFoundException("Die Datei wurde nicht gefunden.", datei);
            string name = Path.GetFileName(datei);
            if (!string.IsNullOrEmpty(_basisPfad))
            {
                string relativ = Path.GetRelativePath(_basisPfad, datei);
                if (!relativ.StartsWith("..") && !Path.IsPathRooted(relativ))
                    name = relativ;
            }
            name = name.Replace(Path.DirectorySeparatorChar, '/');
            using (FileStream lesen = new FileStream(datei, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            lock (this)
            {
                if (_paket == null)
                    throw new InvalidOperationException("Das Paket ist schon gesendet.");
                ZipArchiveEntry eintrag = _paket.CreateEntry(name, komprimieren ? CompressionLevel.Optimal : CompressionLevel.NoCompression);
                using (Stream schreiben = eintrag.Open())
                    lesen.CopyTo(schreiben);
            }
        }

        private string SystemInformationen()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine($"Datum: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            text.AppendLine($"App: {AppInfo.PackageName} {AppInfo.VersionString} ({AppInfo.BuildString})");
            text.AppendLine($"System: {Environment.OSVersion}, .NET {Environment.Version}");
            text.AppendLine($"Gerät: {DeviceInfo.Idiom}");
            foreach (string zeile in AdditionalSystemInformationText)
                text.AppendLine(zeile);
            return text.ToString();
        }

        private void Melden(Status status)
        {
            StatusMeldung?.Invoke(this, status);
        }
    }
}
