using System;
using System.IO;
using System.Linq;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Filter;
using JallaTia.Data.Datenhaltung.DORRENIX_Freieparameter;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenhaltung.JsonDB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JallaTia.Tests
{
    /// <summary>The data library: orders, parameters and coordinates (issue 2).</summary>
    public class DatenTests : IDisposable
    {
        readonly string pfad = Directory.CreateTempSubdirectory("jallatia-daten").FullName;

        public void Dispose()
        {
            DATEN.Datenbank?.Close();
            Directory.Delete(pfad, true);
        }

        [Fact]
        public void GespeicherterAuftragWirdVonDatenladenGeladen()
        {
            DATEN.Datenladen(pfad);
            var auftrag = new DORRENIX_Auftrag(false, " 2024-0815 ", new DORRENIX_Programmparameter_Auftragsart { Bezeichnung = "Grenzfeststellung" });
            auftrag.Notizen = "Grenzstein suchen";
            Assert.True(auftrag.Speichern());

            DATEN.Datenbank.Close();
            DATEN.Datenladen(pfad);

            var geladen = Assert.Single(DATEN.alleAufträge);
            Assert.Equal("2024-0815", geladen.AuftragsnummerIntern);
            Assert.Equal("Grenzstein suchen", geladen.Notizen);
            Assert.Equal("Grenzfeststellung", geladen.Auftragsarten.First().Bezeichnung);
            Assert.Same(geladen, DATEN.AktiverAuftrag);
        }

        [Fact]
        public void ProgrammparameterUndFreieParameterBleibenInDerDatenbank()
        {
            DATEN.Datenladen(pfad);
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

            var utm = gk.ConvertKoordinate(Koordinate.KoordSystem.ETRS);
            Assert.Equal(32479933.582, utm.Y, 0.05);
            Assert.Equal(5618191.986, utm.X, 0.05);

            var geo = utm.ConvertKoordinate(Koordinate.KoordSystem.Geogr);
            Assert.Equal(8.71576611, geo.Y, 0.000001);
            Assert.Equal(50.71518770, geo.X, 0.000001);
        }

        [Fact]
        public void NamenOhneVornameOderAnredezeile()
        {
            byte[] json = System.Text.Encoding.UTF8.GetBytes("{\"AdressArt\":0,\"natürlichePerson1\":{\"Nachname\":\"Becker\",\"Vorname\":null}}");
            var adresse = JsonDatenSpeicherung.FromByte<JallaTia.Data.Datenhaltung.DORRENIX_Adresse.DORRENIX_Adresse>(ref json);
            Assert.Equal("Becker", adresse.ToString());
            Assert.Equal("Becker", adresse.natürlichePerson1.EinzeiligeSchreibweise2);
            Assert.Contains("Becker", adresse.getAdressKopfAlsString);

            Assert.Equal("Stadt Lindenau", new DORRENIX_Adressat { Zeile1 = "Stadt Lindenau" }.Name);
            Assert.Equal("Klaus Vogt", new DORRENIX_Adressat { Zeile0 = "Herr", Zeile1 = "Klaus Vogt" }.Name);
        }

        [Fact]
        public void FilterergebnisOhneErsteAuftragsartIstWeiß()
        {
            DATEN.Datenladen(pfad);
            DATEN.Programmparameter = new DORRENIX_Programmparameter();
            Assert.Equal(System.Drawing.Color.White, new DORRENIX_Filter_Ergebnis { Auftragsart = " " }.Farbe);
            Assert.Equal(System.Drawing.Color.White, new DORRENIX_Filter_Ergebnis { Auftragsart = ", Teilungsvermessung" }.Farbe);
        }

        [Fact]
        public void KoordinatenMehrererPunkteOhneZoneUndSüdlicheBreiten()
        {
            // Same reference point as above: GK strip 3 (5620000, 3480000) is UTM 32 479933.582 / 5618191.986.
            var trafo = new NTv2Trafo("") { GKStreifen = 3, UTMZone = 32 };
            var punkte = new[] { new GEO8_Koordinate { Y = 3480000, X = 5620000 }, new GEO8_Koordinate { Y = 3480000, X = 5620000 } };
            trafo.TransformGKToUTM(punkte);
            Assert.All(punkte, p => { Assert.Equal(479933.582, p.Y, 0.05); Assert.Equal(5618191.986, p.X, 0.05); });

            double länge = 0, breite = 0;
            trafo.KoorTrafoPririlorNet(3480000, 5620000, NTv2Trafo.Koordinatensystem.GaußKrüger, NTv2Trafo.Koordinatensystem.Geogr, ref länge, ref breite);
            Assert.Equal(8.71576611, länge, 0.000001);
            Assert.Equal(50.71518770, breite, 0.000001);

            var geo = new GEO8_Koordinate { Y = 50.71518770, X = 8.71576611 };
            new NTv2Trafo("") { UTMZone = 0 }.TransformGEOgrafToUTM(geo);
            Assert.Equal(479933.582, geo.Y, 0.05);

            // UTM back to degrees: a zone taken from the easting's prefix, northings under 5,000,000 and the south.
            var umrechner = new UTMUmrechner();
            umrechner.WGS84();
            double lat = 0, lon = 0, latZone = 0, lonZone = 0;
            umrechner.UTMXYToLatLon(600000, 5550000, 32, false, ref latZone, ref lonZone);
            umrechner.UTMXYToLatLon(32600000, 5550000, 0, false, ref lat, ref lon);
            Assert.Equal(lonZone, lon, 1e-9);
            foreach (var (b, l, zone) in new[] { (44.0, 9.0, 32), (-33.9, 18.4, 34) })
            {
                double x = 0, y = 0;
                umrechner.LatLonToUTMXY(b, l, zone, ref x, ref y);
                umrechner.UTMXYToLatLon(x, y, zone, b < 0, ref lat, ref lon);
                Assert.Equal(b, lat * 180 / Math.PI, 0.000001);
                Assert.Equal(l, lon * 180 / Math.PI, 0.000001);
            }
        }
    }
}
