/*
 * Drives the time clock on the Stundenzettel page. Aktion opens the action menu and picks an
 * entry, and ManuellerAuftrag opens the manual order form. QR pictures from
 * EinrichtungTests.QrBild supply orders, point lists and settings codes. Checks read the page
 * dump, where each clock entry shows as "- <icon>.png | <label>" with its times in #dtStart and
 * #dtStop fields, and regular expressions pull these out in display order. Two tests work directly
 * on Stechuhr or on a Stechuhr.json written before the app starts, to check duration sums and an
 * entry whose order cannot be recreated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JallaTia.Klassen.Stechuhr;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>Time clock and new orders on the Stundenzettel page (issue 7).</summary>
    public class StechuhrTests
    {
        static void Aktion(AppTreiber app, string aktion)
        {
            app.Befehl("tap Aktion");
            // Some menu entries carry the running order's number, e.g. "Auftrag 250112 stoppen".
            app.Befehl("tap " + aktion);
        }

        static void ManuellerAuftrag(AppTreiber app)
        {
            Aktion(app, "Neuen Auftrag starten");
            app.Befehl("tap Eingabe");
            app.ZeigenBis("[frmManuellerNeuerAuftrag]");
        }

        [Fact]
        public async Task TagMitZweiAufträgenUndPause()
        {
            await using var u = await Umgebung.StartenAsync();
            // The picture is written before the app starts, so it is there when QR-Code is tapped.
            EinrichtungTests.QrBild(u.Home, "auftrag", "DORRENIX\n4\n101\n\n250112");
            using var app = u.AppStarten();

            Aktion(app, "Außendienst starten");
            Aktion(app, "Neuen Auftrag starten");
            app.Befehl("tap QR-Code");
            app.ZeigenBis("[frmZeiten]");
            // Back from frmZeiten to the list, where the scanned order is now running.
            app.Befehl("back");
            Aktion(app, "Auftrag 250112 stoppen");
            Aktion(app, "Pause starten");
            Aktion(app, "Pause beenden");

            ManuellerAuftrag(app);
            app.Befehl("type txtAuftragsnummer 250207");
            app.Befehl("type cmbTätigkeit Vermessung");
            app.Befehl("tap Auftrag starten");
            app.ZeigenBis("250207 | Gebäudeeinmessung");
            Aktion(app, "Auftrag 250207 stoppen");
            Aktion(app, "Außendienst stoppen");

            string seite = app.Befehl("show");
            // (\S+) takes the label up to its first space, so "250207 | Gebäudeeinmessung" yields
            // 250207.
            var zeilen = Regex.Matches(seite, @"- \w+\.png \| (\S+)").Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "Start", "250112", "Pause", "250207", "Ende" }, zeilen);
            // Every entry has its times: the day start its start, orders and pause start and stop, the day end its stop.
            var zeiten = Regex.Matches(seite, @"#dt(Start|Stop): ""(\d\d:\d\d)""").Select(m => m.Groups[2].Value).ToList();
            // 8 = day start 1 + two orders 2 each + pause 2 + day end 1.
            Assert.Equal(8, zeiten.Count);
            // "00:00" would show an entry whose time was never set.
            Assert.DoesNotContain("00:00", zeiten);
        }

        [Fact]
        public async Task LeereAuftragsnummerWirdAbgelehnt()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten();

            ManuellerAuftrag(app);
            app.Befehl("type cmbTätigkeit Vermessung");
            app.Befehl("tap Auftrag starten");

            app.WarteAuf("Bitte geben Sie eine Auftragsnummer ein.");
            app.Befehl("OK");
            // The form stays open after the message, so the number can still be entered.
            Assert.Contains("[frmManuellerNeuerAuftrag]", app.Befehl("show"));
        }

        [Fact]
        public async Task AuftragAusQrCodeVersion1UndAusEinstellungsQrCode()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten();

            // Version 1: the job line holds year and running number.
            EinrichtungTests.QrBild(u.Home, "v1", "DORRENIX\n1\n1\n250112\nVermessungsbüro\nGebäudeeinmessung\n0\n\nInfo 2\nInfo 1");
            Aktion(app, "Neuen Auftrag starten");
            app.Befehl("tap QR-Code");
            app.ZeigenBis("[frmZeiten]");
            app.Befehl("back");
            // The list shows the short number 250112.
            app.ZeigenBis("png | 250112");
            Aktion(app, "Auftrag 250112 stoppen");

            // A version 1 settings code carrying an order from line 6 starts that order.
            EinrichtungTests.QrBild(u.Home, "einstellung", $"GTGE\n1\n\ntok-mlindner-7f3a9c\n{u.Server.HttpAdresse}\n\nDORRENIX\n4\n101\n\n250207");
            Aktion(app, "Neuen Auftrag starten");
            app.Befehl("tap QR-Code");
            app.ZeigenBis("[frmZeiten]");
            app.Befehl("back");
            app.ZeigenBis("png | 250207");
        }

        [Fact]
        public async Task PunktlisteAusQrCodeMitDezimalpunkt()
        {
            await using var u = await Umgebung.StartenAsync();
            // The coordinates use decimal points. The list shows them with decimal commas and
            // latitude first, so "P1;7.25;51.5" appears as "51,5;7,25;Geogr".
            EinrichtungTests.QrBild(u.Home, "punkte", "GEOPKTLST\n1\nP1;7.25;51.5|P2;7.5;51.75");
            using var app = u.AppStarten();

            Aktion(app, "Navigation starten");
            app.ZeigenBis("P1", "51,5;7,25;Geogr", "P2", "51,75;7,5;Geogr");
        }

        [Fact]
        public async Task EinstellungsQrCodeOhneAntwortBehältDieEinstellungen()
        {
            await using var u = await Umgebung.StartenAsync();
            // Port 1 on loopback answers nothing, so the configuration named in the code cannot be
            // fetched.
            EinrichtungTests.QrBild(u.Home, "einstellung", "GTGE\n2\n\ntok-mlindner-7f3a9c\nmlindner\nMartin Lindner\nhttp://127.0.0.1:1/\n");
            using var app = u.AppStarten();

            Aktion(app, "Neuen Auftrag starten");
            app.Befehl("tap QR-Code");
            // The dialog names the unreachable URL.
            app.WarteAuf("URL: http://127.0.0.1:1/");
            app.Befehl("OK");
            // The settings the app had still hold: a new order can be entered by hand.
            ManuellerAuftrag(app);
        }

        [Fact]
        public async Task PauseLöschenEntferntDiePauseUndNichtDasEnde()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten();

            Aktion(app, "Außendienst starten");
            Aktion(app, "Pause starten");
            Aktion(app, "Pause beenden");
            Aktion(app, "Außendienst stoppen");
            app.Befehl("tap Pause > Eintrag löschen");
            // Confirms the delete question.
            app.Befehl("Ja");

            // The predicate overload waits until no pause row remains in the dump.
            string seite = app.ZeigenBis(s => !s.Contains("png | Pause"), "ohne Pause");
            Assert.Equal(new[] { "Start", "Ende" }, Regex.Matches(seite, @"- \w+\.png \| (\S+)").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void AuftragsDauerZähltNurBeendeteAbschnitte()
        {
            var stechuhr = new Stechuhr();
            stechuhr.StechuhrEinträge.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.Auftrag) { AuftragsnummerIntern = "20250112", StartZeit = TimeSpan.Parse("08:00"), StopZeit = TimeSpan.Parse("10:00") });
            stechuhr.StechuhrEinträge.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.Auftrag) { AuftragsnummerIntern = "20250112", StartZeit = TimeSpan.Parse("11:00") });
            // The 08:00 to 10:00 section counts 2 h, and the 11:00 section has no StopZeit and
            // adds nothing, so the total is 2 h.
            Assert.Equal(TimeSpan.FromHours(2), stechuhr.GetAuftragsDauer("20250112"));
        }

        [Fact]
        public async Task EintragEinesNichtWiederherstellbarenAuftragsBleibt()
        {
            var daten = JsonNode.Parse(File.ReadAllText(Umgebung.Beispieldaten));
            // With no order types configured, the app has nothing to recreate the missing order
            // with.
            daten["Konfiguration"]["Grundeinstellungen"]["Auftragsarten"] = new JsonArray();
            await using var u = await Umgebung.StartenAsync(daten.ToJsonString());
            // The order of the day's entry is not on the device, and no order type is configured to recreate it with.
            var zeitstrahl = new List<ZeitstrahlItem>
            {
                new ZeitstrahlItem(ZeitstrahlItem.eTyp.TagesStartStop) { Text = Stechuhr.constStartBezeichnung, StartZeit = TimeSpan.Parse("07:00") },
                new ZeitstrahlItem(ZeitstrahlItem.eTyp.Auftrag) { AuftragsnummerIntern = "20250112", Text = "250112", StartZeit = TimeSpan.Parse("08:00"), StopZeit = TimeSpan.Parse("10:00") },
                new ZeitstrahlItem(ZeitstrahlItem.eTyp.TagesStartStop) { Text = Stechuhr.constEndeBezeichnung, StopZeit = TimeSpan.Parse("16:00") },
            };
            // The entries are stored in the app's own JSON storage format before the app starts
            // and reads them.
            File.WriteAllBytes(Path.Combine(u.Datenpfad, "Stechuhr.json"), JallaTia.Data.Datenhaltung.JsonDB.JsonDatenSpeicherung.AsByte(zeitstrahl));

            // Starting on the Stundenzettel page, the wait for the Start row shows the stored
            // entries were loaded.
            using var app = u.AppStarten("go //Stundenzettel", "png | Start");
            string seite = app.ZeigenBis("png | Ende");
            // The order's entry stays between start and end instead of being dropped.
            Assert.Equal(new[] { "Start", "250112", "Ende" }, Regex.Matches(seite, @"- \w+\.png \| (\S+)").Select(m => m.Groups[1].Value));
        }
    }
}
