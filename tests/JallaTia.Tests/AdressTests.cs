using System.Threading.Tasks;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>Addresses: search, grouped institution, address with phone, SMS, mail and map (issue 12).</summary>
    public class AdressTests
    {
        [Fact]
        public async Task SucheListetTrefferUndAdresseZeigtNummernMailsUndWaehlt()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten();
            app.Befehl("go //Adressverwaltung");
            app.Befehl("type Suche Lindenau");

            string liste = app.ZeigenBis("- Dr. Becker, Thomas | Lindenstraße 14 04177 Lindenau");
            Assert.Contains("- Schulze, Anna; Schulze, Jonas", liste);
            Assert.Contains("- Stadt Lindenau, Bauordnungsamt", liste);
            Assert.DoesNotContain("Keller", liste);

            app.Befehl("tap Dr. Becker, Thomas");
            string adresse = app.ZeigenBis("[frmAdresse]");
            Assert.Contains("#lblBezeichnung1: Dr. Thomas Becker", adresse);
            Assert.Contains("- Lage | Lindenstraße 14 04177 Lindenau", adresse);
            Assert.Contains("- Telefon | privat: 0341 2233445", adresse);
            Assert.Contains("- Telefon | mobil: 0171 5566778", adresse);
            Assert.Contains("- E-Mail | t.becker@example.de", adresse);

            Assert.Contains("[Gerät] Telefon: 03412233445", app.Befehl("tap telefon_farbig.png"));
            Assert.Contains("[Gerät] Telefon: #31#03412233445", app.Befehl("tap incognito_farbig.png"));
            Assert.Contains("[Gerät] SMS: 0171 5566778", app.Befehl("tap fabSMS"));
            Assert.Contains("[Gerät] E-Mail: t.becker@example.de", app.Befehl("tap fabMail"));
            Assert.Contains("[Gerät] Karte: Lindenstraße 14, 04177 Lindenau", app.Befehl("tap lage_farbig.png"));
            Assert.Contains("[2] 0171 5566778", app.Befehl("tap fabCall"));
            Assert.Contains("[Gerät] Telefon: 0171 5566778", app.Befehl("2"));
        }

        [Fact]
        public async Task InstitutionOeffnetIhreAnsprechpartner()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten();
            app.Befehl("go //Adressverwaltung");
            app.Befehl("type Suche Bauordnungsamt");
            app.ZeigenBis("- Stadt Lindenau, Bauordnungsamt");

            app.Befehl("tap Stadt Lindenau, Bauordnungsamt");
            string gruppe = app.ZeigenBis("Seite: Stadt Lindenau, Bauordnungsamt");
            Assert.Contains("- Herr Klaus Vogt | Sachgebietsleiter", gruppe);
            Assert.Contains("- Frau Petra Hahn | Sachbearbeiterin", gruppe);
            Assert.Contains("- Herr Stefan Ruhl | Planer", gruppe);

            app.Befehl("tap Petra Hahn");
            Assert.Contains("- Telefon | Büro: 0341 1230-219", app.ZeigenBis("[frmAdresse]"));
        }

        [Fact]
        public async Task SucheOhneTrefferZeigtLeereListeUndOhneServerDessenMeldung()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten();
            app.Befehl("go //Adressverwaltung");
            app.Befehl("type Suche Xyzzy");
            string seite = app.ZeigenBis("#lstErgebnis");
            Assert.DoesNotContain("  - ", seite);

            await u.Server.Anwendung.StopAsync();
            app.Befehl("type Suche Becker");
            app.WarteAuf("Der GEORG-Server ist nicht erreichbar.");
        }
    }
}
