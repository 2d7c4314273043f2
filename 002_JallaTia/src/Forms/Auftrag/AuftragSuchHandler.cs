/*
 * Runs the order search from a Shell search bar: a confirmed query, or a call from outside through
 * the awaitable entry point, goes to StarteSucheAsync. That method first checks the server
 * connection under a progress dialog. It then either runs a full-text filter and lets the user
 * pick from the hits in an action sheet, or runs an exact number lookup. A found order is loaded
 * by ID and assigned to the project manager singleton. Every other outcome ends in an alert on the
 * parent page, except a connection check that was cancelled.
 */
using Xamarin.Forms;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXRITRA.Logging;
using IXRITRA.XF.Forms.Progress;
using System.Threading;
using JallaTia.CompilerErweiterung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Manager;


namespace JallaTia.Forms.Auftrag
{
    public class AuftragSuchHandler : SearchHandler
    {
        /// <summary>
        /// Static reference to the most recently constructed handler; each new handler overwrites
        /// it, so it only ever points at the latest one.
        /// </summary>
        public static AuftragSuchHandler Instanz;


        /// <summary>
        /// Page that hosts the alerts and the action sheet shown during a search.
        /// </summary>
        ContentPage Parent;

        static readonly ILogger log = Log.ForContext<AuftragSuchHandler>();
        
        public AuftragSuchHandler(ContentPage frmAuftrag)
        {
            Instanz = this;
            Parent = frmAuftrag;

            SearchBoxVisibility = SearchBoxVisibility.Expanded;
            IsSearchEnabled = true;
            // No result list is shown under the box, so nothing happens while typing; a search
            // only starts when the query is confirmed.
            ShowsResults = false;
            Placeholder = Konstanten.Texte.SuchleistenPlatzhalter_Suchbegriff;
            FontFamily = IXRITRA.XF.Controls.GsControls.GetFontFamily(IXRITRA.XF.Controls.eFont.TitelSchrift);
            FontSize = IXRITRA.XF.Controls.GsControls.GetNamedSize(NamedSize.Medium, typeof(Entry));
            Keyboard = Keyboard.Default;
        }

        protected override void OnQueryConfirmed()
        {
            // The override returns void and cannot be awaited, so the async search is started
            // through the shared JoinableTaskFactory instead.
            Konstanten.JoinableTaskFactory.RunAsync
                (
                async delegate
                {
                    string Suchbegriff = Query;  // ich muss Query zuweisen, sonst kann er es nicht überschreiben ....                    
                    await StarteSucheAsync(Suchbegriff);
                    // Writing the captured term back after the await leaves the searched text in
                    // the box once the search has finished.
                    Query = Suchbegriff;
                }
                );

        }

        /// <summary>
        /// Does the same as OnQueryConfirmed, but returns the task so other code can start a search
        /// and await it.
        /// </summary>
        public async Task OnQueryConfirmedExernAsync()
        {
            string Suchbegriff = Query;  // ich muss Query zuweisen, sonst kann er es nicht überschreiben ....                    
            await StarteSucheAsync(Suchbegriff);
            Query = Suchbegriff;

        }


        /// <summary>
        /// Leading "#" means full-text search (max 50 hits), otherwise exact number lookup. A found
        /// order is handed to DORRENIXAuftragsprojektmanager; if none is found a message is shown.
        /// </summary>
        public async Task StarteSucheAsync(string Auftragsnummer)
        {
            log.TraceStart("StarteSucheAsync");
            log.Debug($"Suchbgeriff {Auftragsnummer}");

            // One token source serves the connection check, the full-text filter, the order load
            // and the progress dialog. The dialog is closed before each alert or action sheet and
            // disposed when the using block ends.
            using (CancellationTokenSource cts = new CancellationTokenSource())
            using (frmProgress ProgressAnzeige = new frmProgress(cts))
            {
                ProgressAnzeige.Titel = Konstanten.Texte.Dialoge_Fortschritt_WartenVerbinde;

                log.Debug("IstVerbundenAsync");
                if (await Konstanten.GeorgRS.IstVerbundenAsync(cts))
                {
                    log.Debug("IstVerbundenAsync TRUE");
                    log.Debug("Check IstAuthentifiziertAsync");
                    log.Debug("IstAuthentifiziertAsync= true");

                    // Defaults to the trimmed input for the exact lookup, e.g. " 4711 " becomes
                    // "4711". The "#" test below looks at the untrimmed input, so " #4711" is
                    // looked up exactly as "#4711".
                    string Hilfsstring = Auftragsnummer.Trim();
                    bool VolltextZwang = false;

                    if (!string.IsNullOrWhiteSpace(Auftragsnummer))
                    {
                        if(Auftragsnummer.IndexOf("#") == 0)
                        {
                            // Only the leading "#" is stripped, e.g. "#Meier" gives the full-text
                            // term "Meier"; the rest is not trimmed.
                            Hilfsstring = Auftragsnummer.Remove(0, 1);
                            VolltextZwang = true;
                            log.Debug("VolltextZwang= true");
                            log.Debug($"Suchbgeriff {Auftragsnummer}");                            
                        }

                    }
                    

                        // Zero means "no order". It stays zero when the hit list is null or empty,
                        // or when no entry is picked in the action sheet. Any value of zero or
                        // less leads to the not-found alert.
                        int AuftragID = 0;

                        // Volltextsuche
                        if (VolltextZwang)
                        {
                            var Ergebnisliste = await Konstanten.GeorgRS.Auftragsverwaltung.Filter.VolltextfilterAsync(Hilfsstring, cts, 50);

                            if (Ergebnisliste != null)
                            {
                                if (Ergebnisliste.Any())
                                {

                                    // With two or more hits the user chooses; a single hit is
                                    // taken directly without a dialog.
                                    if (Ergebnisliste.Count > 1)
                                    {
                                        // Liste der Aufträgsuchen
                                        var strErgebnis = new List<string>();

                                        foreach (var Ergebnis in Ergebnisliste)
                                        {
                                            // Labels are built in the same order as Ergebnisliste,
                                            // so a label's index is also the index of its hit. If
                                            // two hits give the same label, IndexOf finds the
                                            // first one and that hit's ID is used.
                                            strErgebnis.Add(Ergebnis.Auftragsnummer + " - " + Ergebnis.Auftragsart);
                                        }

                                        ProgressAnzeige.Close();  // in JEDEM Fall den Dialog schliessen

                                        // Dialog für Auwahl des Auftrages anzeigen
                                        string Auswahl = await Parent.DisplayActionSheet
                                            (
                                            Konstanten.Texte.Dialoge_Titel_Ergebnis,
                                            Konstanten.Texte.Dialoge_Abbruch,
                                            null,
                                            strErgebnis.ToArray()
                                            );

                                        // Alles OK
                                        if (Auswahl != null && strErgebnis.Contains(Auswahl))
                                        {
                                            // Choosing Cancel returns the cancel text or null,
                                            // which is not in the list. AuftragID then stays zero
                                            // and the not-found alert follows.
                                            int Index = strErgebnis.IndexOf(Auswahl);

                                            if (Index >= 0)
                                            {
                                                // Reopens the progress dialog for the order load
                                                // that follows the choice.
                                                ProgressAnzeige.Show();

                                                // Die ID des gewählten
                                                AuftragID = Ergebnisliste[Index].ID;
                                            }



                                        }


                                        // übergebe gewähltes Ergebnis
                                        strErgebnis = null;  // Strings freigeben
                                        
                                        // jetzt unten nach very last gib den Auftrag aus

                                    }
                                    else // nur eins in der Liste
                                    {
                                        AuftragID = Ergebnisliste[0].ID;
                                    }
                                }
                            }

                        }
                        else
                        {
                            // normale Exakte Suche
                            AuftragID = await Konstanten.GeorgRS.Auftragsverwaltung.AuftragSuchenAsync(Hilfsstring);
                        }

                        // VERY LAST suche nach auftrag und anzeige ein probs VERY LAST suche nach auftrag und anzeige ein probs
                        // jetzt anzeige nach suche

                        if (AuftragID <= 0)
                        {
                            // Closed before the alert is awaited.
                            ProgressAnzeige.Close();
                            // Keinen Auftrag gefunden                                        
                            await Parent.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeinAuftragZuSuchbegriff, Konstanten.Texte.Dialoge_OK);

                        }
                        else
                        {

                            {                                
                                // diplayen

                                DORRENIX_Auftrag Auftrag = await Konstanten.GeorgRS.Auftragsverwaltung.GetGeorgAuftragAsync(AuftragID, cts);

                                // The loaded order is the search's only output; it is assigned
                                // here, and the method returns nothing.
                                DORRENIXAuftragsprojektmanager.Instanz.Auftrag = Auftrag;
                            }

                        }
                    

                }
                else
                {
                    // When the connection check ended with cancellation requested, no message is
                    // shown and the search ends silently.
                    if (cts.Token.IsCancellationRequested == false)
                    {
                        ProgressAnzeige.Close();
                        log.Debug("Auftragsverwaltung; keine Verbindung zum GEORG-Server");
                        await Parent.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_ServerNichtErreichbar, Konstanten.Texte.Dialoge_OK);
                    }
                }


            }


        }

    }
}
