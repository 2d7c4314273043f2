/*
 * Tests the data library without the app. Most tests open the static DATEN store in a fresh
 * temporary folder, save objects, close the database and load it again to check what survives.
 * Others cover coordinate conversions, time-sheet parsing, the time account against a fake
 * connection, address names, lock-info serialization and QR parsing. DATEN, its Programmparameter
 * and the current culture are shared static state, so the assembly-wide attribute turns off
 * parallel test runs, and Dispose closes the database and deletes the folder after each test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Filter;
using JallaTia.Data.Datenhaltung.DORRENIX_Freieparameter;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenhaltung.DORRENIX_TIM_Stundenzettel;
using JallaTia.Data.Datenhaltung.JsonDB;
using JallaTia.Data.TIM.Zeitkonto;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JallaTia.Tests
{
    /// <summary>The data library: orders, parameters and coordinates (issue 2).</summary>
    public class DatenTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own empty folder.
        /// </summary>
        readonly string pfad = Directory.CreateTempSubdirectory("jallatia-daten").FullName;

        public void Dispose()
        {
            // The null check covers tests that never opened the database; deleting with true
            // removes the folder and everything in it.
            DATEN.Datenbank?.Close();
            Directory.Delete(pfad, true);
        }

        [Fact]
        public void GespeicherterAuftragWirdVonDatenladenGeladen()
        {
            DATEN.Datenladen(pfad);
            // The order number is passed with spaces around it, and the loaded order must show it
            // trimmed.
            var auftrag = new DORRENIX_Auftrag(false, " 2024-0815 ", new DORRENIX_Programmparameter_Auftragsart { Bezeichnung = "Grenzfeststellung" });
            auftrag.Notizen = "Grenzstein suchen";
            Assert.True(auftrag.Speichern());

            DATEN.Datenbank.Close();
            // Closing and loading again means the asserts see only what reached the database, not
            // objects held in memory.
            DATEN.Datenladen(pfad);

            var geladen = Assert.Single(DATEN.alleAufträge);
            Assert.Equal("2024-0815", geladen.AuftragsnummerIntern);
            Assert.Equal("Grenzstein suchen", geladen.Notizen);
            Assert.Equal("Grenzfeststellung", geladen.Auftragsarten.First().Bezeichnung);
            // After loading, the only order is also the active order.
            Assert.Same(geladen, DATEN.AktiverAuftrag);
        }

        [Fact]
        public void ProgrammparameterUndFreieParameterBleibenInDerDatenbank()
        {
            DATEN.Datenladen(pfad);
            // A fresh folder holds no program parameters yet.
            Assert.Null(DATEN.Programmparameter);
            var parameter = new DORRENIX_Programmparameter { GeorgEchtername = "Erika Muster", GeorgOnlineUserToken = "abc" };
            parameter.Lizenz.Lizenznehmer = "Vermessung Muster";
            Assert.True(parameter.Speichern());
            DATEN.FreieParameter.SetWert(eSchalter.AußendienstTrupp_Mitarbeiter5, "Max");
            DATEN.FreieParameter.SetWert(eSchalter.GefahreneStreckenBerechnen, true);

            DATEN.Datenbank.Close();
            DATEN.Datenladen(pfad);

            Assert.Equal("Erika Muster", DATEN.Programmparameter.GeorgEchtername);
            Assert.Equal("Vermessung Muster", DATEN.Programmparameter.Lizenz.Lizenznehmer);
            Assert.Equal("Max", DATEN.FreieParameter.GetWert(eSchalter.AußendienstTrupp_Mitarbeiter5, ""));
            Assert.True(DATEN.FreieParameter.GetWert(eSchalter.GefahreneStreckenBerechnen, false));
        }

        [Fact]
        public void GaußKrügerNachUtmUndGeografischMitBeta2007()
        {
            // Reference: PROJ (cct) with BETA2007.gsb: tmerc(Bessel, zone 3) -> hgridshift -> UTM 32 / geographic.
            var gk = new Koordinate(Koordinate.KoordSystem.GaußKrüger, 5620000, 3480000);

            // The converted easting carries the zone prefix 32 in front of 479933.582.
            var utm = gk.ConvertKoordinate(Koordinate.KoordSystem.ETRS);
            Assert.Equal(32479933.582, utm.Y, 0.05);
            Assert.Equal(5618191.986, utm.X, 0.05);

            var geo = utm.ConvertKoordinate(Koordinate.KoordSystem.Geogr);
            Assert.Equal(8.71576611, geo.Y, 0.000001);
            Assert.Equal(50.71518770, geo.X, 0.000001);
        }

        [Fact]
        public void StundenzettelÜbernimmtEingetrageneWerte()
        {
            var zettel = new DORRENIX_TIM_Stundenzettel { StundenInterpretiert = "2", MinutenInterpretiert = "45" };
            // The values come in as display texts: currency formatted with the current culture,
            // and a mileage with group separators and a " km" suffix.
            zettel.WertInterpteriert = 250000m.ToString("C0");
            zettel.Fahrstrecke.Tachostand1Interpretiert = 86500.ToString("N0") + " km";
            zettel.Fahrstrecke.Tachostand2Interpretiert = "86523";

            Assert.Equal(new TimeSpan(2, 45, 0), zettel.getZeitAlsZeitSpanne());
            Assert.Equal(250000m, zettel.Wert);
            // Strecke is the difference of the two odometer readings: 86523 - 86500 = 23.
            Assert.Equal(23, zettel.Fahrstrecke.Strecke);
            zettel.Fahrstrecke.KMInterpteriert = zettel.Fahrstrecke.Tachostand1Interpretiert;
            // Once KMInterpteriert is set, Strecke follows that value (86500) instead of the
            // odometer difference.
            Assert.Equal(86500, zettel.Fahrstrecke.Strecke);
        }

        [Fact]
        public void StundenzettelDauerOhneUhrzeitenUndSchichtÜberMitternacht()
        {
            var dauer = new DORRENIX_TIM_Stundenzettel { Stunden = 1, Minuten = 30 };
            // With hours and minutes but no start or end time, the sheet counts as duration only
            // and keeps 1:30.
            dauer.BerechneDauerAusUhrzeiten();
            Assert.True(dauer.hatNurDauerDefiniert);
            Assert.Equal(new TimeSpan(1, 30, 0), dauer.getZeitAlsZeitSpanne());

            // The shift from 22:00 to 01:30 crosses midnight: 2 h before and 1.5 h after give 3 h
            // 30 min in the summary.
            var nacht = new DORRENIX_TIM_Stundenzettel { Datum = new DateTime(2024, 4, 3), StartZeit = new TimeSpan(22, 0, 0), EndZeit = new TimeSpan(1, 30, 0) };
            Assert.Equal("03.04.24 3 Std. 30 Min.", nacht.ZeitFuerUebersicht);
        }

        [Fact]
        public async Task ZeitkontoZiehtGebuchtePausenNichtAbUndBehältEinträgeBeiLadefehler()
        {
            // Attendance from 8 to 12 and from 12:30 to 16 gives 4 h + 3.5 h = 7.5 h; the booked
            // half-hour pause lies between them and is not subtracted a second time.
            var tag = DateTime.Today;
            var db = new ZeitkontoDb
            {
                Einträge =
                {
                    new ZeitkontoEintrag { Start = tag.AddHours(8), Ende = tag.AddHours(12), Tätigkeit = eZeitArt.Anwesendheit },
                    new ZeitkontoEintrag { Start = tag.AddHours(12), Ende = tag.AddHours(12.5), Tätigkeit = eZeitArt.Pause },
                    new ZeitkontoEintrag { Start = tag.AddHours(12.5), Ende = tag.AddHours(16), Tätigkeit = eZeitArt.Anwesendheit },
                }
            };
            var terminal = new ZeitkontoTerminal(1, tag, db);
            await terminal.RefreshAsync();
            Assert.Equal(TimeSpan.FromHours(7.5), terminal.IstZeit);

            // With Ausfall set the fake throws, and the refresh must keep the three entries
            // already loaded along with the status they give.
            db.Ausfall = true;
            await terminal.RefreshAsync();
            Assert.Equal(3, terminal.DbEinträge.Count);
            Assert.Equal(eAktuellerStatus.Ende, terminal.AktuellerStatus);
        }

        /// <summary>
        /// Fake connection: it returns a copy of Einträge, or throws an IOException when Ausfall is
        /// set, and accepts every write.
        /// </summary>
        class ZeitkontoDb : iGEORGRsVerbindung
        {
            public List<ZeitkontoEintrag> Einträge { get; } = new();
            public bool Ausfall;
            public Task<List<ZeitkontoEintrag>> GetGeorgBenutzerAnwesenheitAsync(int MitarbeiterId, DateTime Datum) => Ausfall ? throw new IOException("keine Verbindung") : Task.FromResult(Einträge.ToList());
            public Task<int> AddOrUpdateBenutzerAnwesenheitAsync(ZeitkontoEintrag Eintrag) => Task.FromResult(0);
        }

        [Fact]
        public void DatenladenOhneLizenzMigriertAlteParameterdatei()
        {
            DATEN.Datenladen(pfad);
            // The parameters are first stored in the database without a license.
            Assert.True(new DORRENIX_Programmparameter { GeorgEchtername = "Erika Muster", Lizenz = null }.Speichern());
            Directory.CreateDirectory(Path.Combine(pfad, "Parameter"));
            // An older parameter file is then written into the Parameter folder beside the
            // database entry.
            File.WriteAllBytes(DATEN.GetProgrammparameterPfad(), JsonDatenSpeicherung.AsByte(new DORRENIX_Programmparameter { GeorgEchtername = "Max Muster" }));

            DATEN.Datenbank.Close();
            DATEN.Datenladen(pfad);

            // On loading, the file's values replace the database entry, and the file is then
            // removed.
            Assert.Equal("Max Muster", DATEN.Programmparameter.GeorgEchtername);
            Assert.False(File.Exists(DATEN.GetProgrammparameterPfad()));
        }

        [Fact]
        public void AuftragMitWenigerFeldbeschriftungenWirdGeladen()
        {
            DATEN.Datenladen(pfad);
            var art = new DORRENIX_Programmparameter_Auftragsart("Absteckung");
            art.Feldbeschriftungen.AddRange(new[] { new DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung("Objekt"), new DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung("Hinweis"), new DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung("Land") });
            // The order type has to be in the saved program parameters so the loaded order can
            // find its field labels.
            DATEN.Programmparameter = new DORRENIX_Programmparameter();
            DATEN.Programmparameter.Grundeinstellungen.Auftragsarten.Add(art);
            Assert.True(DATEN.Programmparameter.Speichern());
            Assert.True(new DORRENIX_Auftrag(false, "2024-0816", art).Speichern());

            DATEN.Datenbank.Close();
            DATEN.Datenladen(pfad);

            var geladen = Assert.Single(DATEN.alleAufträge);
            // With three labels on the type, the loaded order's first master-data field carries
            // the label Land.
            Assert.Equal("Land", geladen.Stammdatenfelder[0].FeldBeschriftung.Bezeichnung);
        }

        [Fact]
        public void FlurstückAusIndexOhneZerlegung()
        {
            // Index 03503-001-00103 gives Gemarkung 503 and Flurstück 00103, and with no further
            // part Zerlegung is empty.
            var flurstück = new DORRENIX_Auftrag_Flurstueck("03503-001-00103");
            Assert.Equal("503", flurstück.Gemarkung);
            Assert.Equal("00103", flurstück.Flurstück);
            Assert.Equal("", flurstück.Zerlegung);
        }

        [Fact]
        public void AktuellerBenutzerAußerhalbDerBenutzerliste()
        {
            DATEN.Programmparameter = new DORRENIX_Programmparameter { GeorgBenutzername = "mlindner", GeorgEchtername = "Martin Lindner" };
            try
            {
                // The current user's real name comes from the parameters even though the user list
                // is empty.
                Assert.Equal("Martin Lindner", DATEN.Programmparameter.AktuellerBenutzer.Echtername);
            }
            finally
            {
                // Resetting the static parameters keeps this value from reaching later tests.
                DATEN.Programmparameter = null;
            }
        }

        [Fact]
        public void SperrinformationBehältRechnerImDataContract()
        {
            var info = new DORRENIX_Auftrag_Sperrinformation { GesperrtVon = 3 };
            // The computer name is stored in lower case and must survive a DataContract round
            // trip.
            info.SetGesperrtRechner("PC-Innendienst");
            var serializer = new DataContractSerializer(typeof(DORRENIX_Auftrag_Sperrinformation));
            using var ms = new MemoryStream();
            serializer.WriteObject(ms, info);
            ms.Position = 0;

            var gelesen = (DORRENIX_Auftrag_Sperrinformation)serializer.ReadObject(ms);
            Assert.Equal("pc-innendienst", gelesen.GesperrtRechner);
        }

        [Fact]
        public void NamenOhneVornameOderAnredezeile()
        {
            // A person with a null first name must still render as the last name alone, both in
            // one-line form and in the address head.
            byte[] json = System.Text.Encoding.UTF8.GetBytes("{\"AdressArt\":0,\"natürlichePerson1\":{\"Nachname\":\"Becker\",\"Vorname\":null}}");
            var adresse = JsonDatenSpeicherung.FromByte<JallaTia.Data.Datenhaltung.DORRENIX_Adresse.DORRENIX_Adresse>(ref json);
            Assert.Equal("Becker", adresse.ToString());
            Assert.Equal("Becker", adresse.natürlichePerson1.EinzeiligeSchreibweise2);
            Assert.Contains("Becker", adresse.getAdressKopfAlsString);

            // Name uses Zeile1; a salutation in Zeile0 is not part of it.
            Assert.Equal("Stadt Lindenau", new DORRENIX_Adressat { Zeile1 = "Stadt Lindenau" }.Name);
            Assert.Equal("Klaus Vogt", new DORRENIX_Adressat { Zeile0 = "Herr", Zeile1 = "Klaus Vogt" }.Name);
        }

        [Fact]
        public void FilterergebnisOhneErsteAuftragsartIstWeiß()
        {
            DATEN.Datenladen(pfad);
            DATEN.Programmparameter = new DORRENIX_Programmparameter();
            // A blank first order type, or an empty one before the comma, gives white instead of a
            // colour looked up by type.
            Assert.Equal(System.Drawing.Color.White, new DORRENIX_Filter_Ergebnis { Auftragsart = " " }.Farbe);
            Assert.Equal(System.Drawing.Color.White, new DORRENIX_Filter_Ergebnis { Auftragsart = ", Teilungsvermessung" }.Farbe);
        }

        [Fact]
        public void KoordinatenMehrererPunkteOhneZoneUndSüdlicheBreiten()
        {
            // Same reference point as above: GK strip 3 (5620000, 3480000) is UTM 32 479933.582 / 5618191.986.
            var trafo = new NTv2Trafo("") { GKStreifen = 3, UTMZone = 32 };
            // Two identical points make sure that every element of the array is converted, not
            // only the first.
            var punkte = new[] { new GEO8_Koordinate { Y = 3480000, X = 5620000 }, new GEO8_Koordinate { Y = 3480000, X = 5620000 } };
            trafo.TransformGKToUTM(punkte);
            Assert.All(punkte, p => { Assert.Equal(479933.582, p.Y, 0.05); Assert.Equal(5618191.986, p.X, 0.05); });

            double länge = 0, breite = 0;
            trafo.KoorTrafoPririlorNet(3480000, 5620000, NTv2Trafo.Koordinatensystem.GaußKrüger, NTv2Trafo.Koordinatensystem.Geogr, ref länge, ref breite);
            Assert.Equal(8.71576611, länge, 0.000001);
            Assert.Equal(50.71518770, breite, 0.000001);

            var geo = new GEO8_Koordinate { Y = 50.71518770, X = 8.71576611 };
            // With UTMZone 0 the conversion still gives the zone-32 easting for this point.
            new NTv2Trafo("") { UTMZone = 0 }.TransformGEOgrafToUTM(geo);
            Assert.Equal(479933.582, geo.Y, 0.05);

            // UTM back to degrees: a zone taken from the easting's prefix, northings under 5,000,000 and the south.
            var umrechner = new UTMUmrechner();
            // The results come back in radians, which is why the loop below multiplies by 180/π.
            umrechner.WGS84();
            double lat = 0, lon = 0, latZone = 0, lonZone = 0;
            umrechner.UTMXYToLatLon(600000, 5550000, 32, false, ref latZone, ref lonZone);
            // Zone 0 with easting 32600000 must give the same position as easting 600000 with zone
            // 32.
            umrechner.UTMXYToLatLon(32600000, 5550000, 0, false, ref lat, ref lon);
            Assert.Equal(lonZone, lon, 1e-9);
            // The second point lies in the south (-33.9, zone 34), so the reverse conversion is
            // told b < 0.
            foreach (var (b, l, zone) in new[] { (44.0, 9.0, 32), (-33.9, 18.4, 34) })
            {
                double x = 0, y = 0;
                umrechner.LatLonToUTMXY(b, l, zone, ref x, ref y);
                umrechner.UTMXYToLatLon(x, y, zone, b < 0, ref lat, ref lon);
                Assert.Equal(b, lat * 180 / Math.PI, 0.000001);
                Assert.Equal(l, lon * 180 / Math.PI, 0.000001);
            }
        }

        [Fact]
        public void AuftragsQrCodeKoordinateUnterEnglischerKultur()
        {
            var kultur = CultureInfo.CurrentCulture;
            // en-US uses '.' as its decimal separator, yet the coordinate field mixes '.' and ',';
            // both numbers must parse to their full values.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var auftrag = JallaTia.Klassen.QRCode.JallaTia_Qr_Code_Auftrag.FromQrCodeData(new[] { "DORRENIX", "7", "5", "", "20250112", "1", "Gebäudeeinmessung", "5655123.45;32412345,67", "", "" });
                Assert.Equal(5655123.45, auftrag.Koordinate.X, 0.001);
                Assert.Equal(32412345.67, auftrag.Koordinate.Y, 0.001);
            }
            finally
            {
                // Restores the culture so that later tests run under the original setting.
                CultureInfo.CurrentCulture = kultur;
            }
        }
    }
}
