using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenrücktransport;
using JallaTia.Klassen.Stechuhr;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>Order detail from the time clock: times, material, photos (Office Lens, delete), companion app (issues 8, 21).</summary>
    public class AuftragsdetailTests
    {
        [Fact]
        public async Task ZeitTätigkeitMaterialUndFotoWerdenMitDemAuftragGespeichert()
        {
            await using var u = await Umgebung.StartenAsync();
            await TagAnlegenAsync(u, ("20250112", "08:00", "10:00"));
            Directory.CreateDirectory(Path.Combine(u.Home, "Kamera"));
            File.WriteAllBytes(Path.Combine(u.Home, "Kamera", "IMG_1.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            Directory.CreateDirectory(Path.Combine(u.Home, "Apps"));
            File.WriteAllText(Path.Combine(u.Home, "Apps", "com.microsoft.office.officelens"), "");

            using (var app = u.AppStarten())
            {
                app.Befehl("go //Stundenzettel");
                app.Befehl("tap 250112");
                // The order card of the order read from its file, with its field captions.
                app.ZeigenBis("Seite: Auftragsdaten [frmStammdaten]", "ctrlTextEintrag: Land | Sachsen", "GsLabel: Gemarkung");
                app.Befehl("tap btnZeiten");
                app.Befehl("type dtStart 08:15");
                app.Befehl("type cmbTätigkeit Vermessung");
                app.Befehl("type txtBeschreibung Grenzsteine gesetzt");
                app.Befehl("back");
                app.Befehl("tap btnMaterial");
                // The page adds its first, empty row a moment after it appears.
                app.ZeigenBis("#cmbMaterialAuswahl");
                app.Befehl("type cmbMaterialAuswahl Grenzstein");
                app.Befehl("type 1 3");                       // the quantity picker of that row
                app.Befehl("tap Hinzufügen");
                app.Befehl("type \"\" Grenzbolzen");          // the new row's empty material picker
                app.Befehl("back");
                app.Befehl("tap btnPhoto");
                app.Befehl("tap Foto");
                app.Befehl("tap Foto");
                // Office Lens comes to the front; back closes it and the photo page is there again.
                Assert.Contains("[Gerät] App starten: com.microsoft.office.officelens", app.Befehl("tap Office Lens"));
                app.Befehl("back");
                Assert.Contains("Seite: Fotos [frmGalleryEssentials]", app.ZeigenBis("- DORRENIX-250112_2.jpg"));
                app.Befehl("tap DORRENIX-250112_2.jpg > Löschen");
                string fotos = app.ZeigenBis("- DORRENIX-250112.jpg");
                Assert.DoesNotContain("DORRENIX-250112_2.jpg", fotos);
                app.Befehl("back");
                app.ZeigenBis("#btnPhoto: Fotos (1)", "#btnMaterial: Material (4)");
                Assert.Contains("[Gerät] Karte: 51.33", app.Befehl("tap Navigation"));
            }

            DATEN.Datenladen(u.Datenpfad);
            try
            {
                var eintrag = DATEN.Datenbank.GetCollection<ZeitstrahlItem>().FindAll().Single(x => x.Typ == ZeitstrahlItem.eTyp.Auftrag);
                Assert.Equal((TimeSpan.Parse("08:15"), TimeSpan.Parse("10:00"), "Vermessung"), (eintrag.StartZeit, eintrag.StopZeit, eintrag.TIM_Tätigkeit));
                var auftrag = DATEN.alleAufträge.Single(x => x.AuftragsnummerIntern == "20250112");
                Assert.Equal("Grenzsteine gesetzt", auftrag.TIM_Stundenzettel.TIM_Tätigkeit_Bemerkung);
                Assert.Equal(new[] { "Grenzstein 3", "Grenzbolzen 1" }, auftrag.TIM_Stundenzettel.MaterialVerbrauche.MaterialVerbrauche.Select(m => m.MaterialSchlussel + " " + m.Anzahl));
                Assert.Single(Directory.GetFiles(auftrag.FotoPfad, "*.jpg"));
                Assert.Single(Directory.GetFiles(Path.Combine(auftrag.FotoPfad, "Papierkorb"), "DORRENIX-250112_2_*.jpg"));
            }
            finally { DATEN.Datenbank.Close(); }
        }

        [Fact]
        public async Task BegleitAppStartetMitDemAuftragNurWennInstalliert()
        {
            await using var u = await Umgebung.StartenAsync();
            await TagAnlegenAsync(u, ("20250112", "08:00", "10:00"));
            using var app = u.AppStarten();
            app.Befehl("go //Stundenzettel");
            app.Befehl("tap 250112");
            app.Befehl("tap Datenkarussell");
            Assert.Contains("GEOmobile ist nicht installiert.", app.Befehl("tap GEOmobile LT"));
            app.Befehl("OK");

            Directory.CreateDirectory(Path.Combine(u.Home, "Apps"));
            File.WriteAllText(Path.Combine(u.Home, "Apps", "de.geosoft.geomobilelt"), "");
            app.Befehl("tap Datenkarussell");
            string start = app.Befehl("tap GEOmobile LT");
            Assert.Contains("[Gerät] App starten: de.geosoft.geomobilelt --extra DORRENIX_Fremdprogramm_Command={\"PririlorBaseAdress\":\"" + u.Server.HttpAdresse + "\"", start);
            Assert.Contains("\"AuftragsnummerIntern\":\"20250112\"", start);
        }

        /// <summary>
        /// A day on the time clock as the program stores it: each order fetched from the server and saved in its folder
        /// (coordinate geographic, as the app keeps it), the timeline (day start, the orders with times, day end) in the
        /// time clock's file. An order without a stop time still runs and opens in the orders tab.
        /// </summary>
        internal static async Task TagAnlegenAsync(Umgebung u, params (string Nr, string Von, string Bis)[] aufträge)
        {
            DATEN.Datenladen(u.Datenpfad);
            var zeitstrahl = new List<ZeitstrahlItem>();
            zeitstrahl.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.TagesStartStop) { Text = Stechuhr.constStartBezeichnung, StartZeit = TimeSpan.Parse("07:00") });
            using var server = new GEORG_Connect(u.Server.HttpAdresse, new HttpClientHandler());
            server.SetUserToken(DATEN.Programmparameter.GeorgOnlineUserToken);
            foreach (var (nr, von, bis) in aufträge)
            {
                var a = await server.Auftragsverwaltung.GetKurzAuftragAsync(nr);
                a.Koordinate = a.Koordinate.ConvertKoordinate(Koordinate.KoordSystem.Geogr);
                await a.SpeichernAsync();
                if (von == null)
                    continue;
                zeitstrahl.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.Auftrag)
                {
                    AuftragsnummerIntern = a.AuftragsnummerIntern,
                    Text = a.Auftragsnummer,
                    Beschreibung = a.getPrimärAuftragsart().Bezeichnung,
                    StartZeit = TimeSpan.Parse(von),
                    StopZeit = bis == null ? TimeSpan.Zero : TimeSpan.Parse(bis),
                });
            }
            // The day ends unless its last order still runs (no stop).
            if (zeitstrahl.Last().Typ != ZeitstrahlItem.eTyp.Auftrag || zeitstrahl.Last().StopZeit != TimeSpan.Zero)
                zeitstrahl.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.TagesStartStop) { Text = Stechuhr.constEndeBezeichnung, StopZeit = TimeSpan.Parse("16:00") });
            // The time clock's file, which the app takes into its database at start (Stechuhr.Ersteinrichtung).
            File.WriteAllBytes(Path.Combine(u.Datenpfad, "Stechuhr.json"), JallaTia.Data.Datenhaltung.JsonDB.JsonDatenSpeicherung.AsByte(zeitstrahl));
            DATEN.Datenbank.Close();
            DATEN.Programmparameter = null;
        }
    }
}
