using System;
using System.Globalization;
using System.IO;
using System.Linq;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Freieparameter;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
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
        public void AuftragsQrCodeKoordinateUnterEnglischerKultur()
        {
            var kultur = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var auftrag = JallaTia.Klassen.QRCode.JallaTia_Qr_Code_Auftrag.FromQrCodeData(new[] { "DORRENIX", "7", "5", "", "20250112", "1", "Gebäudeeinmessung", "5655123.45;32412345,67", "", "" });
                Assert.Equal(5655123.45, auftrag.Koordinate.X, 0.001);
                Assert.Equal(32412345.67, auftrag.Koordinate.Y, 0.001);
            }
            finally
            {
                CultureInfo.CurrentCulture = kultur;
            }
        }
    }
}
