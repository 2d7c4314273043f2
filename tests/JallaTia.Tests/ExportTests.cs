/*
 * Tests the export of the day's clock entries to the server. TagAnlegenAsync creates the orders
 * and their entries, and ExportSeite opens the export settings from the Stundenzettel page and
 * fills in crew and vehicle. Each test then taps btnExport and inspects what the server stored in
 * Speicher. With km transfer on, the app asks the routing service, which RoutenplanerAufServer
 * points at the test server, and shows frmStreckeVerteilen before sending. The version in the
 * sample data chooses between the current and the older export path. Checks cover times, km
 * shares, travel time, photo upload and the local clean-up afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JallaTia.Data;
using JallaTia.Klassen.Stechuhr;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>Export of the day's time sheets to the server, with the km split (issue 9).</summary>
    public class ExportTests
    {
        /// <summary>The app's routing service setting pointed at the server stand-in's routing route.</summary>
        static void RoutenplanerAufServer(Umgebung u)
        {
            Directory.CreateDirectory(Path.Combine(u.Home, "shared_prefs"));
            // The route path is appended directly, which relies on HttpAdresse ending in a slash.
            // The file must exist before AppStarten, which is why callers run this before
            // ExportSeite.
            File.WriteAllText(Path.Combine(u.Home, "shared_prefs", "preferences.json"), "{\"RoutenplanerAdresse\":\"" + u.Server.HttpAdresse + "maps/api/directions/\"}");
        }

        static AppTreiber ExportSeite(Umgebung u, bool kmVerteilen)
        {
            var app = u.AppStarten();
            app.Befehl("go //Stundenzettel");
            // The page marker is searched for in the tap output and in a following show together,
            // since it may appear in either.
            Assert.Contains("[frmExportEinstellungen]", app.Befehl("tap Export") + app.Befehl("show"));
            app.Befehl("type cmbMitarbeiter1 Martin Lindner");
            app.Befehl("type cmbMitarbeiter2 Julia Kraus");
            app.Befehl("type cmbFahrzeuge L-VB 101");
            // A single tap turns km transfer off, so with kmVerteilen false no split page appears.
            if (!kmVerteilen)
                app.Befehl("tap checkFahrtenÜbertragen");
            return app;
        }

        [Fact]
        public async Task ZweiAufträgeGehenMitTruppFahrzeugZeitenUndKmAnDenServer()
        {
            await using var u = await Umgebung.StartenAsync();
            // Each tuple is order number, start and stop time: 08:00 to 10:00 and 10:30 to 12:15.
            await AuftragsdetailTests.TagAnlegenAsync(u, ("20250112", "08:00", "10:00"), ("20250207", "10:30", "12:15"));
            RoutenplanerAufServer(u);
            Directory.CreateDirectory(Path.Combine(u.Datenpfad, "20250112", "Fotos"));
            // A minimal photo file in the first order's Fotos folder, whose upload the server
            // confirms in Rückmeldungen.
            File.WriteAllBytes(Path.Combine(u.Datenpfad, "20250112", "Fotos", "DORRENIX-250112.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

            using (var app = ExportSeite(u, true))
            {
                app.Befehl("tap btnExport");
                // The split page offers the routed total of 2 km for the user to distribute.
                app.ZeigenBis("[frmStreckeVerteilen]", "#txtKmVerteilen: \"2\"");
                app.Befehl("tap btnSpeichern");
                // The wait allows 60 seconds for all uploads.
                app.WarteAuf("2 Aufträge wurden exportiert.", 60000);
                app.Befehl("OK");
            }

            var zettel = u.Server.Speicher.Stundenzettel;
            Assert.Equal(new[] { "20250112", "20250207" }, zettel.Select(z => z.Nr));
            Assert.All(zettel, z => Assert.Equal(("mlindner", "jkraus", "L-VB 101"), (z.Parameter["AußendienstTrupp_Mitarbeiter1"], z.Parameter["AußendienstTrupp_Mitarbeiter2"], z.Parameter["AußendienstTrupp_Fahrzeug"])));
            // 08:00 to 10:00 gives 2 h 0 min; the second order, 10:30 to 12:15, gives 1 h 45 min.
            Assert.Equal((TimeSpan.Parse("08:00"), TimeSpan.Parse("10:00"), 2, 0), (zettel[0].Stundenzettel.StartZeit, zettel[0].Stundenzettel.EndZeit, zettel[0].Stundenzettel.Stunden, zettel[0].Stundenzettel.Minuten));
            Assert.Equal((1, 45), (zettel[1].Stundenzettel.Stunden, zettel[1].Stundenzettel.Minuten));
            // 2 km office -> orders -> office, split over both; the travel time (315 min) in shares with the clock times.
            Assert.Equal(new[] { 1, 1 }, zettel.Select(z => z.Stundenzettel.Fahrstrecke.Strecke));
            // 315 minutes / 60 = 5.25 hours, summed over both orders.
            Assert.Equal(5.25m, zettel.Sum(z => z.Stundenzettel.ZusätzlicheFahrzeit));
            Assert.Contains(u.Server.Speicher.Rückmeldungen, r => r.Contains("Foto 20250112/DORRENIX-250112.jpg"));

            // Cleaned up as the code says: orders into the recycle bin, the time clock emptied.
            DATEN.Datenladen(u.Datenpfad);
            try
            {
                Assert.Empty(DATEN.alleAufträge);
                Assert.Empty(DATEN.Datenbank.GetCollection<ZeitstrahlItem>().FindAll());
                // The exported order's file now lies in Papierkorb under its own number.
                Assert.True(File.Exists(Path.Combine(u.Datenpfad, "Papierkorb", "20250207", "20250207.dorrenix")));
            }
            finally { DATEN.Datenbank.Close(); }
        }

        [Fact]
        public async Task AlterServerBekommtDieAufträgeEinzelnAlsStundensummeMitTruppSchablone()
        {
            string daten = File.ReadAllText(Umgebung.Beispieldaten).Replace("\"Version\": \"26.1.1.1\"", "\"Version\": \"21.1.1.1\"");
            await using var u = await Umgebung.StartenAsync(daten);
            await AuftragsdetailTests.TagAnlegenAsync(u, ("20250112", "08:00", "10:00"), ("20250207", "10:30", "12:15"));

            using (var app = ExportSeite(u, false))
            {
                app.Befehl("tap Mitarbeiterschablone");
                // After the template tap, cmbMitarbeiter1 takes a template name, which overrides
                // the crew and vehicle typed by ExportSeite.
                app.Befehl("type cmbMitarbeiter1 Messtrupp 2");   // the crew template fills crew and vehicle
                app.Befehl("tap checkZeitenAlsStundensumme");
                app.Befehl("tap btnExport");
                app.WarteAuf("2 Aufträge wurden exportiert.", 60000);
            }

            // Each line is number, hours:minutes, km, both logins and vehicle. Km is 0 because
            // transfer is off, and all crew values come from the template.
            Assert.Equal(new[] { "20250112 2:0 0 pweber jkraus L-VB 303", "20250207 1:45 0 pweber jkraus L-VB 303" }, u.Server.Speicher.Stundenzettel.Select(z =>
                $"{z.Nr} {z.Stundenzettel.Stunden}:{z.Stundenzettel.Minuten} {z.Stundenzettel.Fahrstrecke.Strecke} {z.Parameter["AußendienstTrupp_Mitarbeiter1"]} {z.Parameter["AußendienstTrupp_Mitarbeiter2"]} {z.Parameter["AußendienstTrupp_Fahrzeug"]}"));
        }

        [Fact]
        public async Task ErledigterAuftragWirdNichtExportiert()
        {
            await using var u = await Umgebung.StartenAsync();
            await AuftragsdetailTests.TagAnlegenAsync(u, ("20250319", "08:00", "10:00"));

            using (var app = ExportSeite(u, false))
            {
                app.Befehl("tap btnExport");
                // The message lists the order by its short number, 250319 for 20250319. Nothing is
                // sent to the server.
                app.WarteAuf("Folgende Aufträge sind im GEORG bereits erledigt: 250319", 60000);
            }
            Assert.Empty(u.Server.Speicher.Stundenzettel);
        }

        [Fact]
        public async Task OhneAufträgeZeigtDieSeiteIhreMeldung()
        {
            await using var u = await Umgebung.StartenAsync();
            // An order with no times gives the export nothing to send.
            await AuftragsdetailTests.TagAnlegenAsync(u, ("20250112", null, null));

            using var app = ExportSeite(u, false);
            app.Befehl("tap btnExport");
            app.WarteAuf("Es sind keine Aufträge vorhanden.");
        }

        /// <summary>Clock times without travel: no job gets travel time, on the current and on the older server path.</summary>
        [Theory]
        [InlineData("26.1.1.1")]
        [InlineData("21.1.1.1")]
        public async Task UhrzeitenOhneFahrzeitGebenKeinemAuftragFahrzeit(string version)
        {
            string daten = File.ReadAllText(Umgebung.Beispieldaten).Replace("\"Version\": \"26.1.1.1\"", "\"Version\": \"" + version + "\"");
            await using var u = await Umgebung.StartenAsync(daten);
            await AuftragsdetailTests.TagAnlegenAsync(u, ("20250112", "08:00", "10:00"), ("20250207", "10:30", "12:15"));

            using (var app = ExportSeite(u, false))
            {
                app.Befehl("tap btnExport");
                app.WarteAuf("2 Aufträge wurden exportiert.", 60000);
            }

            // Without travel the export adds no travel time to either order, on both version
            // paths.
            Assert.Equal(new[] { 0m, 0m }, u.Server.Speicher.Stundenzettel.Select(z => z.Stundenzettel.ZusätzlicheFahrzeit));
        }

        /// <summary>Two jobs set by hand to the whole km leave the third 0 km, so the export asks to check them.</summary>
        [Fact]
        public async Task VonHandVerteilteKmÜberDemGesamtwertLassenKeineNegativenKm()
        {
            await using var u = await Umgebung.StartenAsync();
            await AuftragsdetailTests.TagAnlegenAsync(u, ("20250112", "08:00", "10:00"), ("20250207", "10:30", "12:15"), ("20250402", "13:00", "14:00"));
            RoutenplanerAufServer(u);

            using (var app = ExportSeite(u, true))
            {
                app.Befehl("tap btnExport");
                // The total is read from the page before any share is typed.
                string gesamt = Regex.Match(app.ZeigenBis("[frmStreckeVerteilen]", "#cmbAuswahl"), "#txtKmVerteilen: \"(\\d+)\"").Groups[1].Value;
                // Both hand-set shares equal the whole total, which leaves the third order at 0
                // km.
                app.Befehl($"type \"250112 > cmbAuswahl\" {gesamt} km");
                app.Befehl($"type \"250207 > cmbAuswahl\" {gesamt} km");
                app.Befehl("tap btnSpeichern");
                // The export stops with this request instead of sending negative km.
                app.WarteAuf("Bitte prüfen Sie die Kilometer.", 60000);
            }
            Assert.Empty(u.Server.Speicher.Stundenzettel);
        }
    }
}
