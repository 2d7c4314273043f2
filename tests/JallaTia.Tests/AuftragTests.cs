/*
 * Drives the app's orders tab end to end against a started test server. Each test builds sample
 * data, usually cut down to the first two orders and sometimes extended with cloned orders. It
 * starts an Umgebung, optionally with document folders, and records a day in the time clock
 * through AuftragsdetailTests.TagAnlegenAsync so that an order is active. It then starts the app
 * on the orders route and sends text commands (go, type, tap, swipe, back) while waiting on the
 * printed page and the device lines. Assertions read both the app output and the server store
 * (u.Server.Speicher), and the two UmgebungAsync overloads share the step that trims the orders to
 * two.
 */
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>
    /// The orders tab (issues 10 and 11): the order picked in the time clock, search, filter list, next/previous,
    /// Stamm, Beteiligte, PostIt, DokEx, Emails, point list, Ablauf and notes with editing. Server: the sample data
    /// with its first two orders, 20250112 (AufId 101) and 20250207 (102, locked by another user); 20250112 gets
    /// two folders, files, an e-mail and a point list among its documents.
    /// </summary>
    public class AuftragTests
    {
        /// <summary>
        /// Builds the common environment: only orders 101 and 102 remain, so the default filter,
        /// the search and swiping see exactly these two, and order 20250112 gets a small document
        /// tree.
        /// </summary>
        static async Task<Umgebung> UmgebungAsync()
        {
            var daten = JObject.Parse(File.ReadAllText(Umgebung.Beispieldaten));
            var aufträge = (JArray)daten["Aufträge"];
            // Removing index 2 over and over drops every order after the second; with two or fewer
            // orders the loop does nothing.
            while (aufträge.Count > 2)
                aufträge.RemoveAt(2);
            // The dokumente callback writes files under the documents folder given to it, in a
            // subfolder named after the first order's number; DokEx, Emails and the point list
            // show what is written here.
            var u = await Umgebung.StartenAsync(daten.ToString(), dokumente: ordner =>
            {
                string nr = Path.Combine(ordner, "20250112");
                Directory.CreateDirectory(Path.Combine(nr, "Pläne"));
                Directory.CreateDirectory(Path.Combine(nr, "Schriftverkehr"));
                File.WriteAllText(Path.Combine(nr, "Pläne", "Skizze.txt"), "Skizze");
                File.WriteAllText(Path.Combine(nr, "Schriftverkehr", "Anschreiben.txt"), "Sehr geehrter Herr Becker,");
                File.WriteAllText(Path.Combine(nr, "Vermessungsantrag.pdf"), "%PDF-1.4 Antrag");
                // The .eml file is the one entry that Emails must list and DokEx must hide.
                File.WriteAllText(Path.Combine(nr, "Rückfrage Becker.eml"), "Subject: Rückfrage\n\nWann kommen Sie?");
                // The first CSV line names the point-list format, and each row is
                // number;longitude;latitude, so row 7 later opens the map at 51.3327, 12.3758,
                // latitude first.
                File.WriteAllText(Path.Combine(nr, "Punkte.csv"), "Geo8PktList\n7;12.3758;51.3327\n8;12.3761;51.3329\n");
            });

            // Order 20250112 picked in the time clock: saved in its folder and running on the timeline.
            await AuftragsdetailTests.TagAnlegenAsync(u, ("20250112", "08:00", null));
            return u;
        }

        [Fact]
        public async Task ReiterZeigtGewähltenAuftragUndNummernsucheLädtDenAnderen()
        {
            // await using disposes the environment when the test ends, after the app, which is
            // declared later and so disposed first.
            await using var u = await UmgebungAsync();
            // Starts the app with a command and waits until the header shows the order that is
            // running in the time clock.
            using var app = u.AppStarten("go //Aufträge", "#lblGEORGAuftragsnummer: 250112");

            // ZeigenBis waits until the printed page holds all the given texts and returns that
            // page.
            app.ZeigenBis("#lblAuftragsarten: Teilungsvermessung", "Schlüssel für das Tor beim Nachbarn");
            app.Befehl("go //Aufträge/Beteiligte");
            app.ZeigenBis("- Dr. Becker, Thomas", "- Stadt Lindenau - Bauordnungsamt");

            // A full order number in the search bar loads order 102 directly, without a result
            // dialog, and the Beteiligte page then lists that order's participants.
            app.Befehl("type Suche 20250207");
            app.ZeigenBis("- Schulze, Anna; Schulze, Jonas");
            app.Befehl("tap Schulze");
            // Tapping a participant opens the address form; back returns to the tab with order 102
            // still loaded.
            app.ZeigenBis("[frmAdresse]");
            app.Befehl("back");
            app.Befehl("go //Aufträge/PostIt");
            app.ZeigenBis("Bauherr ist tagsüber nicht zu Hause");

            // The toolbar: an order's code from the camera loads that order; Navigation shows it on the map.
            EinrichtungTests.QrBild(u.Home, "auftrag", "DORRENIX\n4\n101\n\n250112");
            app.Befehl("tap QR-Code scannen");
            app.ZeigenBis("#lblGEORGAuftragsnummer: 250112");
            app.Befehl("tap Navigation");
            // Only the device line's prefix is awaited; the coordinate itself is not checked here.
            app.WarteAuf("[Gerät] Karte: ");
        }

        [Fact]
        public async Task VolltextsucheFilterlisteUndWischen()
        {
            await using var u = await UmgebungAsync();
            using var app = u.AppStarten("go //Aufträge", "#lblGEORGAuftragsnummer: 250112");

            // A leading # makes the search a full-text one, and more than one hit opens a result
            // dialog; the chosen entry is then sent as a plain command.
            app.Befehl("type Suche #Lindenau");
            app.WarteAuf("Dialog: " + Konstanten.Texte.Dialoge_Titel_Ergebnis);
            app.WarteAuf("250112 - Teilungsvermessung");
            app.Befehl("250207 - Gebäudeeinmessung");
            app.ZeigenBis("#lblGEORGAuftragsnummer: 250207");

            // A number that matches no order shows a message and leaves the order on screen
            // unchanged, as the show check after OK proves.
            app.Befehl("type Suche 99999999");
            app.WarteAuf(Konstanten.Texte.Dialoge_Nachricht_KeinAuftragZuSuchbegriff);
            app.Befehl("OK");
            Assert.Contains("#lblGEORGAuftragsnummer: 250207", app.Befehl("show"));

            // The filter list runs the full-text filter on the search bar's text; its row opens that order.
            app.Befehl("type Suche Lindenau");
            app.WarteAuf(Konstanten.Texte.Dialoge_Nachricht_KeinAuftragZuSuchbegriff);
            app.Befehl("OK");
            app.Befehl("tap Filterliste");
            // Tapping the filter list raises the same message once more before the list opens with
            // the full-text hits.
            app.WarteAuf(Konstanten.Texte.Dialoge_Nachricht_KeinAuftragZuSuchbegriff);
            app.Befehl("OK");
            app.ZeigenBis("[frmAuftragsfilterListe]", "- 250112 | Teilungsvermessung | Dr. Becker, Thomas");
            app.Befehl("tap 250112");
            app.ZeigenBis("#lblGEORGAuftragsnummer: 250112");

            // Swiping the header moves through the default filter (open orders: 101, 102).
            app.Befehl("swipe lblGEORGAuftragsnummer links");
            app.ZeigenBis("#lblGEORGAuftragsnummer: 250207");
            app.Befehl("swipe lblGEORGAuftragsnummer links");
            app.WarteAuf("[Gerät] Toast: Ende des aktuellen Auftragsfilters erreicht.");
            app.Befehl("swipe lblGEORGAuftragsnummer rechts");
            app.ZeigenBis("#lblGEORGAuftragsnummer: 250112");
        }

        [Fact]
        public async Task OhneExternenZugriffSperrtDieRouteDenReiter()
        {
            var daten = JObject.Parse(File.ReadAllText(Umgebung.Beispieldaten));
            // With external access switched off in the configuration, the orders route is refused
            // with a message and the app stays on the time-clock shell.
            daten["Konfiguration"]["JallaTiaServerExtern"] = false;
            await using var u = await Umgebung.StartenAsync(daten.ToString());
            using var app = u.AppStarten();

            app.Befehl("go //Aufträge");
            app.WarteAuf("nicht für den Externen-Zugriff");
            app.Befehl("OK");
            Assert.Contains("[frmStechuhrShell]", app.Befehl("show"));
        }

        [Fact]
        public async Task DokExEmailsPunktlisteUndAblauf()
        {
            await using var u = await UmgebungAsync();
            using var app = u.AppStarten("go //Aufträge", "#lblGEORGAuftragsnummer: 250112");

            // DokEx lists the order folder's subfolders and files but leaves out e-mails.
            app.Befehl("go //Aufträge/DokEx");
            string dokex = app.ZeigenBis("- Pläne", "- Schriftverkehr", "- Vermessungsantrag.pdf");
            Assert.DoesNotContain(".eml", dokex);

            app.Befehl("tap Schriftverkehr");
            app.ZeigenBis("- Anschreiben.txt");
            app.Befehl("tap Anschreiben.txt");
            // The device line ends with the path of the opened file; reading that file must give
            // the text written during setup.
            string pfad = app.WarteAuf("[Gerät] Datei öffnen: ").Substring("[Gerät] Datei öffnen: ".Length);
            Assert.Equal("Sehr geehrter Herr Becker,", File.ReadAllText(pfad));
            app.Befehl("back");

            // After back, DokEx shows the order's root again, where the CSV opens the point-list
            // form instead of the device.
            app.Befehl("tap Punkte.csv");
            app.ZeigenBis("[frmGEO8PktLst]", "- 8 |");
            // Point 7 goes to the map as latitude, longitude, the reverse of the CSV order.
            app.Befehl("tap 7");
            app.WarteAuf("[Gerät] Karte: 51.3327, 12.3758");
            app.Befehl("back");

            // Emails lists only the .eml file, with neither the PDF nor the folders.
            app.Befehl("go //Aufträge/Emails");
            string mails = app.ZeigenBis("- Rückfrage Becker.eml");
            Assert.DoesNotContain("Vermessungsantrag.pdf", mails);
            Assert.DoesNotContain("Schriftverkehr", mails);

            app.Befehl("go //Aufträge/Ablauf");
            app.ZeigenBis("Unterlagen angefordert");
        }

        [Fact]
        public async Task NotizBearbeitenSpeichertAufDemServerGesperrterAuftragZeigtSperre()
        {
            await using var u = await UmgebungAsync();
            using var app = u.AppStarten("go //Aufträge", "#lblGEORGAuftragsnummer: 250112");

            app.Befehl("go //Aufträge/Notiz");
            app.ZeigenBis("Hund auf dem Grundstück!");
            app.Befehl("tap bearbeiten");
            app.ZeigenBis("[frmAuftragsnotizenBearbeiten]");
            app.Befehl("type txtNotizen Grenzsteine gefunden.");
            app.Befehl("tap speichern");
            // Saving runs without blocking the app, so WartenAsync polls the server store until
            // order 101 holds the new note.
            await Umgebung.WartenAsync(() => u.Server.Speicher.GetGeorgAuftrag(101).Notizen == "Grenzsteine gefunden.");
            Assert.Equal("Grenzsteine gefunden.", u.Server.Speicher.GetGeorgAuftrag(101).Notizen);

            // 20250207 is locked by Julia Kraus: the lock message, and the server's note stays.
            string notizAlt = u.Server.Speicher.GetGeorgAuftrag(102).Notizen;
            app.Befehl("type Suche 20250207");
            app.Befehl("go //Aufträge/Notiz");
            app.ZeigenBis(notizAlt);
            app.Befehl("tap bearbeiten");
            // The lock dialog names the user who holds the lock, and the editor page must never
            // open.
            app.WarteAuf("Dialog: Auftrag gesperrt");
            app.WarteAuf("Julia Kraus");
            app.Befehl("OK");
            Assert.DoesNotContain("[frmAuftragsnotizenBearbeiten]", app.Befehl("show"));
            Assert.Equal(notizAlt, u.Server.Speicher.GetGeorgAuftrag(102).Notizen);
        }

        /// <summary>
        /// Unlike UmgebungAsync, this keeps all sample orders and writes documents only for the
        /// first order, three folder levels deep.
        /// </summary>
        [Fact]
        public async Task DokExOrdnerZeigtNachDemZurückSeineEinträge()
        {
            // Folders three deep: a folder page shown again after a deeper one lists its own entries.
            await using var u = await Umgebung.StartenAsync(File.ReadAllText(Umgebung.Beispieldaten), dokumente: ordner =>
            {
                string pläne = Path.Combine(ordner, "20250112", "Pläne");
                Directory.CreateDirectory(Path.Combine(pläne, "Archiv", "Entwürfe"));
                File.WriteAllText(Path.Combine(ordner, "20250112", "Vermessungsantrag.pdf"), "%PDF-1.4 Antrag");
                File.WriteAllText(Path.Combine(pläne, "Skizze.txt"), "Skizze");
                File.WriteAllText(Path.Combine(pläne, "Archiv", "Skizze 2019.txt"), "Skizze");
                File.WriteAllText(Path.Combine(pläne, "Archiv", "Entwürfe", "Lageplan.pdf"), "%PDF-1.4 Lageplan");
            });
            await AuftragsdetailTests.TagAnlegenAsync(u, ("20250112", "08:00", null));
            using var app = u.AppStarten("go //Aufträge", "#lblGEORGAuftragsnummer: 250112");

            app.Befehl("go //Aufträge/DokEx");
            app.ZeigenBis("- Pläne", "- Vermessungsantrag.pdf");
            app.Befehl("tap Pläne");
            app.ZeigenBis("- Archiv", "- Skizze.txt");
            app.Befehl("tap Archiv");
            app.ZeigenBis("- Entwürfe", "- Skizze 2019.txt");
            app.Befehl("tap Entwürfe");
            app.ZeigenBis("- Lageplan.pdf");
            // Each back must restore that folder's own listing; a page that showed the root's
            // entries again would list Vermessungsantrag.pdf.
            app.Befehl("back");
            Assert.DoesNotContain("Vermessungsantrag.pdf", app.ZeigenBis("- Entwürfe", "- Skizze 2019.txt"));
            app.Befehl("back");
            Assert.DoesNotContain("Vermessungsantrag.pdf", app.ZeigenBis("- Archiv", "- Skizze.txt"));
        }

        [Fact]
        public void PapierHintergrundEinerGeschlossenenSeiteWirdFreigegeben()
        {
            // The pages' background subscribes to the display's static event; a dropped one is collected.
            var hintergrund = PapierHintergrundErstellen();
            // Collecting, waiting for finalizers and collecting again gives the object every
            // chance to be freed before the weak reference is checked.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            Assert.False(hintergrund.TryGetTarget(out _));
        }

        /// <summary>
        /// NoInlining keeps the creation out of the test's own frame, so the JIT holds no hidden
        /// reference there until the test returns.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static System.WeakReference<Forms.Controls.GsDORRENIXPapierHintergrund> PapierHintergrundErstellen()
            => new System.WeakReference<Forms.Controls.GsDORRENIXPapierHintergrund>(Forms.Controls.GsDORRENIXPapierHintergrund.Erstellen(new Xamarin.Forms.StackLayout(), true));

        /// <summary>The sample data with its first two orders, changed by the test, and 20250112 running in the time clock.</summary>
        static async Task<Umgebung> UmgebungAsync(System.Action<JObject> ändern)
        {
            var daten = JObject.Parse(File.ReadAllText(Umgebung.Beispieldaten));
            var aufträge = (JArray)daten["Aufträge"];
            while (aufträge.Count > 2)
                aufträge.RemoveAt(2);
            // The change runs after trimming, so it can index orders 0 and 1 or add orders behind
            // them; no documents are written here.
            ändern(daten);
            var u = await Umgebung.StartenAsync(daten.ToString());
            await AuftragsdetailTests.TagAnlegenAsync(u, ("20250112", "08:00", null));
            return u;
        }

        /// <summary>Adds copies of the first order, 260001 and on.</summary>
        static void AufträgeKopieren(JObject daten, int anzahl)
        {
            var aufträge = (JArray)daten["Aufträge"];
            // Copy i gets AufId 200 + i and internal number 2026 plus i in four digits, for
            // example i = 29 gives AufId 229 and 20260029. All other fields are the first order's,
            // so the copies match the same searches.
            for (int i = 1; i <= anzahl; i++)
            {
                // DeepClone gives each copy its own tokens, so changing one copy leaves the first
                // order and the other copies as they were.
                var kopie = (JObject)aufträge[0].DeepClone();
                kopie["Auftrag"]["AufId"] = 200 + i;
                kopie["Auftrag"]["AuftragsnummerIntern"] = "2026" + i.ToString("0000");
                aufträge.Add(kopie);
            }
        }

        [Fact]
        public async Task QrCodeEinesAuftragsOhneKoordinateLädtIhnUndOhneFilterBleibtWischenOhneFehler()
        {
            // 20250207 has no coordinate on the server, and no order filters are defined.
            await using var u = await UmgebungAsync(d =>
            {
                // Order 102 loses its coordinate and the filters become an empty array, so the
                // scan must load an order without a position and swiping has no filter to walk.
                d["Aufträge"][1]["Auftrag"]["Koordinate"] = null;
                d["Filter"] = new JArray();
            });
            using var app = u.AppStarten("go //Aufträge", "#lblGEORGAuftragsnummer: 250112");

            app.Befehl("swipe lblGEORGAuftragsnummer links");
            // With no filter defined, swiping must leave the first order in place instead of
            // failing.
            Assert.Contains("#lblGEORGAuftragsnummer: 250112", app.Befehl("show"));

            EinrichtungTests.QrBild(u.Home, "auftrag", "DORRENIX\n4\n102\n\n250207");
            app.Befehl("tap QR-Code scannen");
            app.ZeigenBis("#lblGEORGAuftragsnummer: 250207");
            // Ausgabe is the app's whole output, so no error line may have appeared at any point.
            Assert.DoesNotContain("[Fehler]", app.Ausgabe);
        }

        [Fact]
        public async Task FilterlisteLädtDieAufträgeOberhalbDesFenstersNach()
        {
            // 35 hits for "Lindenau": 250112, 250207, then 260001 to 260033.
            await using var u = await UmgebungAsync(d => AufträgeKopieren(d, 33));
            using var app = u.AppStarten("go //Aufträge", "#lblGEORGAuftragsnummer: 250112");
            app.Befehl("type Suche 20260029");
            app.ZeigenBis("#lblGEORGAuftragsnummer: 260029");

            // The list opens around 260029 (hit 31): from hit 6 (260004) on.
            app.Befehl("type Suche Lindenau");
            app.WarteAuf(Konstanten.Texte.Dialoge_Nachricht_KeinAuftragZuSuchbegriff);
            app.Befehl("OK");
            app.Befehl("tap Filterliste");
            app.WarteAuf(Konstanten.Texte.Dialoge_Nachricht_KeinAuftragZuSuchbegriff);
            app.Befehl("OK");
            // The window opened around hit 31 starts 25 hits earlier at hit 6 (260004) and runs to
            // hit 35, so 260003 is not loaded yet.
            string liste = app.ZeigenBis("[frmAuftragsfilterListe]", "- 260004 |", "- 260033 |");
            Assert.DoesNotContain("- 260003 |", liste);
            // 260006 is hit 8, near the top of that window, so opening the list again has to load
            // the hits above it, down to 250112.
            app.Befehl("tap 260006");
            app.ZeigenBis("#lblGEORGAuftragsnummer: 260006");

            // Opened again near the window's top, the list loads the hits above it.
            app.Befehl("tap Filterliste");
            app.ZeigenBis("[frmAuftragsfilterListe]", "- 250112 |", "- 260003 |", "- 260033 |");
        }

        [Fact]
        public async Task AbgebrochenesWartenAufDieVorschauBleibtBeimAuftragUndWischenGehtDieReiheWeiter()
        {
            // The default filter (open orders): 250112, 250207, then 260001 to 260012.
            await using var u = await UmgebungAsync(d => AufträgeKopieren(d, 12));
            // The app talks to the server over its channels (rpc://).
            u.ServerAdresseSetzen(u.Server.RpcAdresse);
            using var app = u.AppStarten("go //Aufträge", "#lblGEORGAuftragsnummer: 250112");
            // The sleep gives the previews of the next five orders time to load before the server
            // is blocked.
            System.Threading.Thread.Sleep(3000);   // the previews of the next five orders load

            // A slow server: the previews asked for now do not arrive until it answers again.
            object sperre = typeof(GeorgServer.GeorgSpeicher).GetField("_sperre", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(u.Server.Speicher);
            System.Threading.Monitor.Enter(sperre);
            try
            {
                // These five swipes succeed only on the previews loaded beforehand; the sixth has
                // no preview and shows the wait page.
                foreach (string nr in new[] { "250207", "260001", "260002", "260003", "260004" })
                {
                    app.Befehl("swipe lblGEORGAuftragsnummer links");
                    app.ZeigenBis("#lblGEORGAuftragsnummer: " + nr);
                }
                app.Befehl("swipe lblGEORGAuftragsnummer links");
                app.ZeigenBis("Warte auf Vorschau.");
                // Cancelling the wait keeps the tab on 260004 instead of moving on.
                app.Befehl("tap Abbrechen");
                app.ZeigenBis("#lblGEORGAuftragsnummer: 260004");
            }
            finally
            {
                // Releasing the lock in finally lets the server answer again even when an
                // assertion failed, so later calls and disposal do not hang.
                System.Threading.Monitor.Exit(sperre);
            }

            // Once the server answers again, swiping carries on from 260004 through 260010,
            // showing that the cancelled wait did not break the order of the sequence.
            foreach (string nr in new[] { "260005", "260006", "260007", "260008", "260009", "260010" })
            {
                app.Befehl("swipe lblGEORGAuftragsnummer links");
                app.ZeigenBis("#lblGEORGAuftragsnummer: " + nr);
            }
            Assert.DoesNotContain("[Fehler]", app.Ausgabe);
        }
    }
}
