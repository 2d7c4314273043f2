/*
 * Drives the app against a started test environment and checks what its server stores: an
 * attendance booked and closed on the time account page, the logbook refusal that returns to the
 * time sheets, and a mileage reading saved on the vehicle page. The first two tests send text
 * commands to the running app and wait for its output. The third builds the vehicle page
 * in-process by reflection, so it loads the data itself and closes the database afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DevExpress.XamarinForms.Editors;
using IXRITRA.XF.Controls;
using JallaTia.Data;
using JallaTia.Data.TIM.Zeitkonto;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>Employee time account and vehicle logbook behind its licence check (issue 13).</summary>
    public class ZeitkontoFahrtenbuchTests
    {
        [Fact]
        public async Task MitarbeiterBuchtAnwesendUndAbwesend()
        {
            var daten = JsonNode.Parse(File.ReadAllText(Umgebung.Beispieldaten));
            // Emptying today's attendance list makes the page open with only the start button. Any
            // single entry found later must then be the one this test booked.
            daten["AnwesenheitenHeute"] = new JsonArray();
            await using var u = await Umgebung.StartenAsync(daten.ToJsonString());
            using var app = u.AppStarten();
            app.Befehl("go //Zeitkonto");
            app.ZeigenBis(s => s.Contains("#btnStart: ANWESEND") && !s.Contains("#btnEnde"));

            Assert.Contains("[2] Julia Kraus", app.Befehl("tap cmbMitarbeiter"));
            app.Befehl("Julia Kraus");
            app.ZeigenBis("#cmbMitarbeiter: \"Julia Kraus\"", "#btnStart: ANWESEND");

            app.Befehl("tap ANWESEND");
            app.ZeigenBis("#btnEnde: ABWESEND", "#lblDauer: 00:00:", "0 Minuten Pause");
            // The server already holds the entry right after the start tap, and it is still open.
            var offen = u.Server.Speicher.GetAnwesenheit(2, DateTime.Now).Single();
            Assert.Null(offen.Ende);

            app.Befehl("tap ABWESEND");
            // The booked entry, listed with its start time once the page has loaded it again.
            app.ZeigenBis(s => s.Contains("#btnStart: ANWESEND") && !s.Contains("#btnEnde") && s.Contains("GsLabel: Anwesend") && s.Contains("GsLabel: " + offen.Start.ToString("HH:mm")));
            var eintrag = u.Server.Speicher.GetAnwesenheit(2, DateTime.Now).Single();
            Assert.Equal(eZeitArt.Anwesendheit, eintrag.Tätigkeit);
            Assert.NotNull(eintrag.Ende);
            // Employee 1 has nothing, so the booking went only to the picked employee.
            Assert.Empty(u.Server.Speicher.GetAnwesenheit(1, DateTime.Now));
        }

        [Fact]
        public async Task FahrtenbuchOhneLizenzMeldetDasUndZeigtStundenzettel()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten();
            app.Befehl("tap Fahrtenbuch");
            app.WarteAuf("Fahrtenbuch nicht lizensiert");
            app.Befehl("OK");
            // The message must appear exactly once. OK dismisses it before the shell with the time
            // sheets is expected.
            Assert.Single(app.Ausgabe.Split('\n'), z => z.Contains("Fahrtenbuch nicht lizensiert"));
            app.ZeigenBis("[frmStechuhrShell]", "Zeiten*");
        }

        /// <summary>
        /// The licence check always refuses, so this begins behind it, in-process, at the page's own step that follows
        /// it (fahrzeugAuswählenAsync), then enters a reading and saves as the page's buttons do.
        /// </summary>
        [Fact]
        public async Task HinterDerLizenzprüfungSpeichertNeuenKmStand()
        {
            await using var u = await Umgebung.StartenAsync();
            // Forms must be initialised before page controls can be created outside a running app.
            // The guard skips this when an earlier test in the same process has already done it.
            if (!Xamarin.Forms.Forms.IsInitialized)
                Xamarin.Forms.Forms.Init(null, null);
            // The page reads through DATEN, so the environment's data is loaded into it directly.
            // The finally block closes that database again.
            DATEN.Datenladen(u.Datenpfad);
            try
            {
                var typ = typeof(Konstanten).Assembly.GetType("JallaTia.Forms.Fahrzeugverwaltung.frmFahrzeugverwaltung");
                object seite = Activator.CreateInstance(typ, true);
                const BindingFlags privat = BindingFlags.NonPublic | BindingFlags.Instance;
                // These helpers reach the page's private fields and its save click handler, which
                // is called with a null sender.
                T Feld<T>(string name) => (T)typ.GetField(name, privat).GetValue(seite);
                void Speichern() => typ.GetMethod("BtnSpeichern_Clicked", privat).Invoke(seite, new object[] { null, EventArgs.Empty });
                var cmbFahrzeuge = Feld<Xamarin.Forms.Picker>("cmbFahrzeuge");
                var txtKmStand = Feld<NumericEdit>("txtaktuellerKmStand");
                var lblDifferenz = Feld<GsLabel>("lblKmDifferenz");
                var btnSpeichern = Feld<Xamarin.Forms.Button>("btnSpeichern");

                await (Task)typ.GetMethod("fahrzeugAuswählenAsync", privat).Invoke(seite, null);
                Assert.Equal(3, cmbFahrzeuge.ItemsSource.Count);
                // Three vehicles are listed and the first is preselected, so index 0 on the server
                // is the vehicle under test.
                Assert.Equal(0, cmbFahrzeuge.SelectedIndex);

                // A reading below the last one is shown and sent, but not added as an entry.
                txtKmStand.Value = 85000;
                // The difference is taken against the last stored reading: 85000 − 85977 gives
                // −977.
                Assert.Equal("-977 km", lblDifferenz.Text);
                Assert.True(btnSpeichern.IsEnabled);
                Speichern();
                await Umgebung.WartenAsync(() => !btnSpeichern.IsEnabled);
                // Two entries remain, so the lower reading added none.
                Assert.Equal(2, u.Server.Speicher.GetFahrzeuge()[0].KmEinträge.Count);

                txtKmStand.Value = 86500;
                // 86500 − 85977 = 523, shown with a plus sign.
                Assert.Equal("+523 km", lblDifferenz.Text);
                Speichern();
                // Saving ends by turning the button off again, after it wrote the vehicle's name.
                await Umgebung.WartenAsync(() => !btnSpeichern.IsEnabled);
                Assert.Equal(86500, u.Server.Speicher.GetFahrzeuge()[0].KmStand);
                var eintrag = u.Server.Speicher.GetFahrzeuge()[0].KmEinträge.OrderBy(x => x.Datum).Last();
                Assert.Equal(86500, eintrag.KmStand);
                Assert.Equal(DateTime.Today, eintrag.Datum.Date);
                Assert.Equal("VW Caddy L-VB 101", DATEN.FreieParameter.Fahrzeug);
            }
            finally
            {
                // This clears the loaded state so it does not reach later tests in the same
                // process.
                DATEN.Datenbank.Close();
                DATEN.Programmparameter = null;
            }
        }
    }
}
