/*
 * Drives the address part of the app end to end: each test starts an environment, opens the app at
 * //Adressverwaltung, types into the search field and taps entries, buttons and symbols by their
 * text or name. ZeigenBis is given lines the page must show and returns the page text, Befehl
 * returns what one command printed, and Ausgabe holds everything printed during the run. Device
 * actions are checked through the lines the Xamarin.Essentials stub prints, such as "[Gerät]
 * Telefon: …". One test stops the server to reach the app's error message, and the last starts
 * from changed sample data.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>Addresses: search, grouped institution, address with phone, SMS, mail and map (issue 12).</summary>
    public class AdressTests
    {
        [Fact]
        public async Task SucheListetTrefferUndAdresseZeigtNummernMailsUndWählt()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten("go //Adressverwaltung", "[frmAdressverwaltungShell]");
            app.Befehl("type Suche Lindenau");

            // The search term can match the town in an address. A hit shows "name | address", two
            // persons can share one entry joined by a semicolon, and an institution is listed by
            // its name.
            string liste = app.ZeigenBis("- Dr. Becker, Thomas | Lindenstraße 14 04177 Lindenau", "- Schulze, Anna; Schulze, Jonas", "- Stadt Lindenau, Bauordnungsamt");
            // Keller's entry must be left out of the hits for this term.
            Assert.DoesNotContain("Keller", liste);

            app.Befehl("tap Dr. Becker, Thomas");
            // The heading on the detail page gives title, first name and last name, while the list
            // shows "last name, first name".
            app.ZeigenBis("[frmAdresse]", "#lblBezeichnung1: Dr. Thomas Becker", "- Lage | Lindenstraße 14 04177 Lindenau",
                "- Telefon | privat: 0341 2233445", "- Telefon | mobil: 0171 5566778", "- E-Mail | t.becker@example.de");

            // Tapping the phone symbol dials the private number with its spaces removed, and the
            // incognito symbol dials the same digits with a prefix.
            Assert.Contains("[Gerät] Telefon: 03412233445", app.Befehl("tap telefon_farbig.png"));
            Assert.Contains("[Gerät] Telefon: #31#03412233445", app.Befehl("tap incognito_farbig.png"));
            // With one mobile number the SMS goes straight to it, spaces kept, without asking for
            // a choice.
            Assert.Contains("[Gerät] SMS: 0171 5566778", app.Befehl("tap fabSMS"));
            Assert.Contains("[Gerät] E-Mail: t.becker@example.de", app.Befehl("tap fabMail"));
            // This matches the placemark form of the map stub, which joins street and locality
            // with a comma.
            Assert.Contains("[Gerät] Karte: Lindenstraße 14, 04177 Lindenau", app.Befehl("tap lage_farbig.png"));
            // The call button lists the numbers as numbered choices, with the mobile number as
            // choice 2, and answering "2" dials it with its spaces.
            Assert.Contains("[2] 0171 5566778", app.Befehl("tap fabCall"));
            Assert.Contains("[Gerät] Telefon: 0171 5566778", app.Befehl("2"));
        }

        [Fact]
        public async Task InstitutionÖffnetIhreAnsprechpartner()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten("go //Adressverwaltung", "[frmAdressverwaltungShell]");
            app.Befehl("type Suche Bauordnungsamt");
            app.ZeigenBis("- Stadt Lindenau, Bauordnungsamt");

            app.Befehl("tap Stadt Lindenau, Bauordnungsamt");
            // An institution's page is headed by its name and lists its contact persons with their
            // roles.
            app.ZeigenBis("Seite: Stadt Lindenau, Bauordnungsamt", "- Herr Klaus Vogt | Sachgebietsleiter", "- Frau Petra Hahn | Sachbearbeiterin", "- Herr Stefan Ruhl | Planer");

            // A contact person's page is headed by the contact's name.
            app.Befehl("tap Petra Hahn");
            app.ZeigenBis("[frmAdresse]", "#lblBezeichnung1: Frau Petra Hahn", "- Telefon | Büro: 0341 1230-219");
        }

        [Fact]
        public async Task SucheOhneTrefferZeigtLeereListeUndOhneServerDessenMeldung()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten("go //Adressverwaltung", "[frmAdressverwaltungShell]");
            app.Befehl("type Suche Xyzzy");
            string seite = app.ZeigenBis("#lstErgebnis");
            // List entries start with "  - ", so their absence means the list is empty.
            Assert.DoesNotContain("  - ", seite);

            // Stopping the server's application after the first search makes the next search fail
            // and show the app's message.
            await u.Server.Anwendung.StopAsync();
            app.Befehl("type Suche Becker");
            app.WarteAuf("Der GEORG-Server ist nicht erreichbar.");
        }

        [Fact]
        public async Task AbbruchDerAuswahlWähltUndSchreibtNichts()
        {
            // Adds a second number with Art 1 and a second mail address to Becker (AdressId 1), so
            // that each of the three buttons asks for a choice, as the loop below expects.
            var daten = JsonNode.Parse(File.ReadAllText(Umgebung.Beispieldaten));
            var becker = daten["Adressen"].AsArray().First(a => (int)a["AdressId"] == 1);
            becker["Telekommunikation"].AsArray().Add(new JsonObject { ["Art"] = 1, ["Nummer"] = "0160 1112223", ["Beschreibung"] = "dienstlich" });
            becker["EmailAdresse"].AsArray().Add(new JsonObject { ["EMailAdresse"] = "becker@buero.example", ["Beschreibung"] = "" });
            await using var u = await Umgebung.StartenAsync(daten.ToJsonString());
            using var app = u.AppStarten("go //Adressverwaltung", "[frmAdressverwaltungShell]");
            app.Befehl("type Suche Lindenau");
            app.ZeigenBis("- Dr. Becker, Thomas");
            app.Befehl("tap Dr. Becker, Thomas");
            app.ZeigenBis("[frmAdresse]", "- E-Mail | becker@buero.example");

            // Each button must offer a choice with Abbrechen, and answering Abbrechen must close
            // it without acting.
            foreach (string knopf in new[] { "fabCall", "fabSMS", "fabMail" })
            {
                Assert.Contains("Abbrechen", app.Befehl("tap " + knopf));
                app.Befehl("Abbrechen");
            }
            // The mail line may follow only once the address is chosen, so both commands' outputs
            // are searched together.
            Assert.Contains("[Gerät] E-Mail: becker@buero.example", app.Befehl("tap fabMail") + app.Befehl("becker@buero.example"));
            // Ausgabe spans the whole run, so these checks also cover the cancelled choices: no
            // call, no SMS, and exactly one mail.
            Assert.DoesNotContain("[Gerät] Telefon", app.Ausgabe);
            Assert.DoesNotContain("[Gerät] SMS", app.Ausgabe);
            Assert.Single(app.Ausgabe.Split('\n'), z => z.Contains("[Gerät] E-Mail"));
        }
    }
}
