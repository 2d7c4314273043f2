/*
 * Exercises the settings page, which every test opens through Umgebung.AppStarten with a tap on
 * the user name label and the settings page marker. Each test taps one settings button and checks
 * either the dialog text in the app output or a file the app writes under the test home. These
 * files are the zip in Postausgang and the NFC tag text, and for a locked feature there is no file
 * at all. Umgebung supplies server and sample data. Tests that need another login or server
 * address change the data text or the address before the app starts.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>Settings page, opened by tapping the flyout header (issue 14).</summary>
    public class EinstellungenTests
    {
        [Fact]
        public async Task VerbindungstestMeldetErfolgUndOhneServerDenFehler()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten("tap lblGeorgBenutzername", "[frmEinstellungen]");

            app.Befehl("tap Verbindung testen");
            // The connection test first shows the resolved IP address(es) in a dialog, which must
            // be confirmed before the result appears.
            app.WarteAuf("IP-Adresse(n)");
            app.Befehl("OK");
            app.WarteAuf("Verbindung erfolgreich hergestellt");
            app.Befehl("OK");

            // Disposing the server mid-test makes the second connection test fail against the same
            // loopback address.
            await u.Server.DisposeAsync();
            app.Befehl("tap Verbindung testen");
            app.WarteAuf("IP-Adresse(n)");
            app.Befehl("OK");
            app.WarteAuf("Es konnte keine Verbdinung zum Host 127.0.0.1 aufgebaut werden.");
            app.Befehl("OK");
            // Counting matching lines over the whole output shows each outcome appeared exactly
            // once: one success while the server ran, one failure after it stopped.
            Assert.Single(app.Ausgabe.Split('\n'), z => z.Contains("Verbindung erfolgreich"));
            // A host that resolves gets no "no connection" message before the test itself.
            Assert.Single(app.Ausgabe.Split('\n'), z => z.Contains("Es konnte keine Verbdinung"));
        }

        [Fact]
        public async Task DiagnosedatenPaketEnthältDatenbankUndLog()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten("tap lblGeorgBenutzername", "[frmEinstellungen]");

            app.Befehl("tap Diagnosedaten senden (einfach)");
            app.WarteAuf("Die Diagnosedaten wurden versendet.");
            app.Befehl("OK");

            // Single() fails if no zip or more than one was written anywhere below Postausgang.
            string paket = Directory.GetFiles(Path.Combine(u.Home, "Postausgang"), "*.zip", SearchOption.AllDirectories).Single();
            using var zip = ZipFile.OpenRead(paket);
            // Sorted by name, the entries come as database, log and system information, which the
            // index checks below rely on.
            var namen = zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToList();
            Assert.Equal(3, namen.Count);
            Assert.Equal("Datenbank.liteDB", namen[0]);
            // The log name is matched only by its eight-digit pattern, so the test does not depend
            // on the current day.
            Assert.Matches(@"^Log/JallaTia-\d{8}\.log$", namen[1]);
            Assert.Equal("Systeminformationen.txt", namen[2]);
            using (var protokoll = new StreamReader(zip.GetEntry(namen[1]).Open()))
                Assert.Contains("[INF] Rufe frmEinstellungen auf.", protokoll.ReadToEnd());
            using var info = new StreamReader(zip.GetEntry("Systeminformationen.txt").Open());
            Assert.Contains("Nutzer: Martin Lindner", info.ReadToEnd());
        }

        [Fact]
        public async Task NfcTagEinesChefsEnthältDieBuchungsadresse()
        {
            // The user's login becomes "Chef" in the data, and the same login is passed to
            // Umgebung, so the app runs as a user allowed to write NFC tags.
            string daten = File.ReadAllText(Umgebung.Beispieldaten).Replace("\"Login\": \"jkraus\"", "\"Login\": \"Chef\"");
            await using var u = await Umgebung.StartenAsync(daten, "tok-jkraus-51be02", "Chef", "Julia Kraus");
            using var app = u.AppStarten("tap lblGeorgBenutzername", "[frmEinstellungen]");

            app.Befehl("tap NFC-Tag erstellen");
            app.WarteAuf("[Gerät] NFC-Tag: Schreiben erfolgreich");

            string tag = File.ReadAllText(Path.Combine(u.Home, "NFC", "Tag.txt"));
            // The tag holds one record: its type, an empty field and the booking URI with the
            // server address minus its trailing slash, ending in a newline.
            Assert.Equal($"Uri\t\thttps://nfc-booking.example/?cn={u.Server.HttpAdresse.TrimEnd('/')}&toggle=1\n", tag);
        }

        [Fact]
        public async Task NfcTagNurFürChefOderAdministrator()
        {
            // Null keeps the unchanged sample data, in which this login is not allowed to write
            // tags.
            await using var u = await Umgebung.StartenAsync(null, "tok-jkraus-51be02", "jkraus", "Julia Kraus");
            using var app = u.AppStarten("tap lblGeorgBenutzername", "[frmEinstellungen]");

            Assert.Contains("NFC-Tag erstellen = (gesperrt)", app.Befehl("show"));
            // A tap on the locked button is refused, so the tag file must not exist afterwards.
            Assert.Contains("[Bildschirm] gesperrt", app.Befehl("tap NFC-Tag erstellen"));
            Assert.False(File.Exists(Path.Combine(u.Home, "NFC", "Tag.txt")));
        }

        [Fact]
        public async Task UpdatePrüfungBietetDasUpdateAusDemUpdateOrdnerAn()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten("tap lblGeorgBenutzername", "[frmEinstellungen]");

            app.Befehl("tap Nach Updates suchen");
            // Without an Updates folder the check finds nothing newer.
            app.WarteAuf("Sie verwenden die neueste Version");
            app.Befehl("OK");

            Directory.CreateDirectory(Path.Combine(u.Home, "Updates"));
            // The manifest names version 2.0.0 and an apk, and that apk is written beside it so
            // the offer can lead to the install step.
            File.WriteAllText(Path.Combine(u.Home, "Updates", "update.json"), "{\"versionName\": \"2.0.0\", \"apk\": \"jallatia.apk\"}");
            File.WriteAllText(Path.Combine(u.Home, "Updates", "jallatia.apk"), "apk");
            app.Befehl("tap Nach Updates suchen");
            app.ZeigenBis("Update vorhanden", "Möchten Sie das Update auf Version 2.0.0 installieren?");
            app.Befehl("tap Update herunterladen und installieren");
            app.WarteAuf("[Gerät] Installieren:");
        }

        [Fact]
        public async Task FingerabdruckSperreBleibtOhneSensorAus()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten("tap lblGeorgBenutzername", "[frmEinstellungen]");

            app.Befehl("tap Fingerabdruck-Sperre");

            string seite = app.Befehl("show");
            // The expected text includes the page dump's line break and indentation between label
            // and switch.
            Assert.Contains("Fingerabdruck-Sperre\n      GsSwitch = aus", seite);
        }

        [Fact]
        public async Task VerbindungstestMeldetUnbekanntenHost()
        {
            await using var u = await Umgebung.StartenAsync();
            // A .invalid host name never resolves. It is set before the app starts, so the
            // settings page uses it from the start.
            u.ServerAdresseSetzen("http://georg.invalid:5080/");
            using var app = u.AppStarten("tap lblGeorgBenutzername", "[frmEinstellungen]");

            app.Befehl("tap Verbindung testen");
            app.WarteAuf("Es konnte keine Verbdinung zum Host georg.invalid aufgebaut werden.");
        }
    }
}
