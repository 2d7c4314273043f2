/*
 * Shows one user's time account for today: a user picker, a running work and pause time, a
 * four-column table of the day's entries, and buttons to clock in and out. When the page appears
 * or a different user is picked, StartAsync checks the connection and server version, builds a
 * ZeitkontoTerminal for the stored user id, refreshes it, fills the table and starts a one-second
 * timer. Each tick uses the current terminal, refreshes it at most once per fifteen seconds
 * through BedingteAktualisierungAsync, and sets button visibility and labels from the terminal's
 * status. The terminal field is shared by all handlers and is cleared when the page is left, which
 * ends the tick loop.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using static JallaTia.Data.DATEN;
using JallaTia.Data.TIM.Zeitkonto;
using JallaTia.Forms.Controls;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using static JallaTia.CompilerErweiterung.GEORG_Connect_Extensions;

namespace JallaTia.Forms.Mitarbeiterzeitkonto
{
    public class frmMitarbeiterzeitkonto : GsDORRENIXContentPage
    {
        private readonly ILogger log;
        /// <summary>
        /// Replaced by every successful StartAsync and set to null in OnDisappearing; the button
        /// handlers use it directly, so they rely on StartAsync having created one.
        /// </summary>
        private ZeitkontoTerminal terminal;

        private readonly GsDORRENIXPapierHintergrund ctrlPapierhintergrund;
        private readonly Grid ctrlMain;
        private readonly GsFloatingActionButtonExtended btnStart;
        private readonly GsFloatingActionButtonExtended btnEnde;
        private readonly StackLayout pnlButtons;
        private readonly StackLayout pnllabels;
        private readonly ScrollView grideinträgerScroller;
        private readonly Grid gridEinträge;
        private readonly GsComboxBox cmbMitarbeiter;
        private readonly GsLabel lblMitarbeitername;
        private readonly GsLabel lblDatum;
        private readonly GsLabel lblDauer;
        private readonly GsLabel lblPausenzeit;
        /// <summary>
        /// Interval of 1000 ms; System.Timers.Timer raises Elapsed on a pool thread, which is why
        /// the tick handler routes every control change through InvokeOnMainThreadAsync.
        /// </summary>
        private readonly System.Timers.Timer tmrSekündlich = new System.Timers.Timer(1000);
        /// <summary>
        /// Time of the last terminal refresh, used by BedingteAktualisierungAsync as a 15-second
        /// gate; its default value lets the first conditional refresh through.
        /// </summary>
        private DateTime lastRefresh;

        public frmMitarbeiterzeitkonto()
        {
            log = Serilog.Log.Logger.ForContext<frmMitarbeiterzeitkonto>();

            #region Instanzieren
            //Hintergrund
            ctrlPapierhintergrund = new GsDORRENIXPapierHintergrund();
            ctrlMain = new Grid();

            //Welcher Anwender
            cmbMitarbeiter = new GsComboxBox(NamedSize.Medium) { HorizontalTextAlignment = TextAlignment.Center };
            lblMitarbeitername = new GsLabel(NamedSize.Default) { Text = "Mitarbeiter", HorizontalTextAlignment = TextAlignment.Center };
            // Set once at construction and not updated afterwards.
            lblDatum = new GsLabel(NamedSize.Subtitle) { Text = DateTime.Now.ToString("dd. MMMM yyyy"), HorizontalTextAlignment = TextAlignment.Center };
            lblDauer = new GsLabel(NamedSize.Title) { HorizontalTextAlignment = TextAlignment.Center };
            lblPausenzeit = new GsLabel(NamedSize.Medium) { HorizontalTextAlignment = TextAlignment.Center };

            btnStart = new GsFloatingActionButtonExtended(Konstanten.Icons.Start.Farbig, Konstanten.Texte.Beschriftung_ExportStarten, Color.White, Konstanten.Farben.PrimaryColor, Konstanten.Farben.DetailColorDark)
            {
                Text = "ANWESEND",
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(8),
                Margin = new Thickness(0),
            };
            btnEnde = new GsFloatingActionButtonExtended(Konstanten.Icons.Stop.Farbig, Konstanten.Texte.Beschriftung_ExportStarten, Color.White, Konstanten.Farben.PrimaryColor, Konstanten.Farben.DetailColorDark)
            {
                Text = "ABWESEND",
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(8),
                Margin = new Thickness(0),
            };


            pnlButtons = new StackLayout() { Orientation = StackOrientation.Vertical, };
            pnllabels = new StackLayout() { Orientation = StackOrientation.Vertical };
            grideinträgerScroller = new ScrollView();



            // Row 0 holds the four column headers added below, entries start at row 1;
            // ÜbersichtAnzeigen depends on the headers being the first four children.
            gridEinträge = new Grid()
            {
                Padding = new Thickness(0, 20, 0, 0),
                BackgroundColor = Konstanten.Farben.ContentPageBackground02,
            };
            #endregion

            #region Events

            //Toolbaritem
            ToolbarItems.Add(new ToolbarItem("aktualisieren", Konstanten.Icons.Zeitkonto_Aktualisieren.Hell, async () =>
            {
                // Goes through the 15-second gate, so a second tap shortly after a refresh does
                // nothing.
                await BedingteAktualisierungAsync();
            }, ToolbarItemOrder.Primary));

            //Selected Mitarbeiter Changed
            cmbMitarbeiter.SelectedIndexChanged += CmbMitarbeiter_SelectedIndexChanged;
            #endregion

            #region Layout

            gridEinträge.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridEinträge.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridEinträge.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridEinträge.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // Added before any entry, so these are Children 0 to 3, exactly the ones
            // ÜbersichtAnzeigen skips when clearing.
            gridEinträge.Children.Add(new GsLabel(eFont.Bold, NamedSize.Default) { Text = "Tätigkeit", VerticalOptions = LayoutOptions.Start }, 0, 0);
            gridEinträge.Children.Add(new GsLabel(eFont.Bold, NamedSize.Default) { Text = "Dauer", VerticalOptions = LayoutOptions.Start }, 1, 0);
            gridEinträge.Children.Add(new GsLabel(eFont.Bold, NamedSize.Default) { Text = "Start", VerticalOptions = LayoutOptions.Start }, 2, 0);
            gridEinträge.Children.Add(new GsLabel(eFont.Bold, NamedSize.Default) { Text = "Ende", VerticalOptions = LayoutOptions.Start }, 3, 0);


            Title = "Zeitkonto";
            Content = ctrlPapierhintergrund;
            ctrlPapierhintergrund.Content = ctrlMain;

            // The selection handler is already attached here; if it runs now, StartAsync returns
            // at its IsAppeared check, so no terminal is built before the page appears.
            MitarbeiterAuswählen();
            pnllabels.Children.Add(lblMitarbeitername);
            pnllabels.Children.Add(cmbMitarbeiter);
            pnllabels.Children.Add(lblDatum);
            pnllabels.Children.Add(lblDauer);
            pnllabels.Children.Add(lblPausenzeit);

            lblDauer.FontSize = 65;
            lblDauer.Text = "00:00:00";
            lblPausenzeit.Text = "0 Minuten Pause";
            pnlButtons.Children.Add(btnStart);
            pnlButtons.Children.Add(btnEnde);




            // Heights 2:2:1, so the labels and the entry table each get two fifths of the page and
            // the buttons one fifth.
            ctrlMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
            ctrlMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
            ctrlMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });



            ctrlMain.Children.Add(pnllabels, 0, 0);
            pnllabels.VerticalOptions = LayoutOptions.StartAndExpand;

            grideinträgerScroller.Content = gridEinträge;

            ctrlMain.Children.Add(grideinträgerScroller, 0, 1);
            ctrlMain.Children.Add(pnlButtons, 0, 2);

            pnlButtons.VerticalOptions = LayoutOptions.EndAndExpand;

            //Events
            tmrSekündlich.Elapsed += TmrSekündlich_Elapsed;

            btnStart.Clicked += BtnStart_Clicked;
            btnEnde.Clicked += BtnEnde_Clicked;
            #endregion
        }

        /// <summary>
        /// Bezeichner für Zeitkonto-Anwender sind im Grunde die GEORG-Benutzernamen. 
        /// Also iterieren bzw. die ausgewählte Anwender alle verfügbare GEORG-Benutzer auf
        /// </summary>
        private void MitarbeiterAuswählen()
        {
            // The picker lists every entry of Programmparameter.GEORGBenutzer, and the selection
            // is matched by ID against these entries.
            List<DORRENIX_Programmparameter_GEORG_Benutzer> benutzerparameters = Programmparameter.GEORGBenutzer;
            cmbMitarbeiter.ItemsSource = benutzerparameters;

            // Chooses in order: the stored id if it is positive, else the ID of the entry whose
            // Login equals Programmparameter.GeorgBenutzername, else the first item. Example:
            // stored 0 and the login matches ID 7, so ID 7 is selected; with no match
            // FirstOrDefault yields 0 and the fallback below applies unless an entry has ID 0.
            int letztGewählterBenutzer = FreieParameter.ZuletztGewählterZeitkontoAnwender;
            if (letztGewählterBenutzer <= 0)
            {
                letztGewählterBenutzer = benutzerparameters.Where(x => x.Login == Programmparameter.GeorgBenutzername).Select(x => x.ID).FirstOrDefault();
            }

            var gewählt = benutzerparameters.Where(x => x.ID == letztGewählterBenutzer).FirstOrDefault();
            if (gewählt != null)
            {
                cmbMitarbeiter.SelectedItem = gewählt;
            }
            else
            {
                cmbMitarbeiter.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Only a real change to a different user with a positive ID is stored and restarts the
        /// terminal; null selections, non-positive IDs and re-picking the stored user return early.
        /// </summary>
        private async void CmbMitarbeiter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender == null) return;
            if (cmbMitarbeiter.SelectedItem == null) return;
            int id_anwender = ((DORRENIX_Programmparameter_GEORG_Benutzer)cmbMitarbeiter.SelectedItem).ID;

            if (id_anwender <= 0) { return; }
            if (FreieParameter.ZuletztGewählterZeitkontoAnwender == id_anwender) { return; }

            //zuletzt gewählter Benutzer speichern
            FreieParameter.ZuletztGewählterZeitkontoAnwender = id_anwender;

            // Builds a new terminal for the new user, replacing the old one in the shared field.
            await StartAsync();
        }

        /// <summary>
        /// Clocks out, then redraws the table; buttons and time labels follow on the next timer
        /// tick.
        /// </summary>
        private async void BtnEnde_Clicked(object sender, EventArgs e)
        {
            this.log.TraceStart("BtnEnde_Clicked");

            await terminal.AusstempelnAsync();
            ÜbersichtAnzeigen();
        }

        /// <summary>
        /// Checks the connection first; on failure both buttons are hidden and stay hidden until a
        /// later StartAsync calls FormResettenAsync.
        /// </summary>
        private async void BtnStart_Clicked(object sender, EventArgs e)
        {
            this.log.TraceStart("BtnStart_Clicked");
            this.log.Debug("AktuellerStatus {0}", terminal.AktuellerStatus);
            var cts = new CancellationTokenSource();

            // The progress dialog is disposed when the block is left, including the early return;
            // Close is called before the alert is shown.
            using (frmProgress frmp = new()) {
                frmp.Show(Konstanten.Texte.Dialoge_Fortschritt_WartenVerbinde);

                this.log.Information("Bitte warten, verbinde mit GEORG");
                if (!(await Konstanten.GeorgRS.IstVerbundenAsync(cts))) {
                    frmp.Close();
                    btnEnde.IsVisible = false;
                    btnStart.IsVisible = false;
                    this.log.Information(Konstanten.Texte.Dialoge_Nachricht_KeineServerVerbindungNetzwerkUndVersion);
                    await DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeineServerVerbindungNetzwerkUndVersion, Konstanten.Texte.Dialoge_OK);
                    return;
                }
                this.log.Debug("Verbindung erfolgreich");
                // Clocks in only when not already working, so tapping again while InArbeit changes
                // nothing; from InPause, where this button is visible, it clocks in again.
                if (terminal.AktuellerStatus != eAktuellerStatus.InArbeit) {
                    await terminal.EinstempelnAsync();
                    ÜbersichtAnzeigen();
                }
            }
        }

        protected override async void OnAppearing()
        {
            // Every appearance builds a fresh terminal and restarts the timer, mirroring
            // OnDisappearing, which stops the timer and clears the terminal.
            base.OnAppearing();

            await StartAsync(); //darf kein Thread sein
        }

        private void ÜbersichtAnzeigen()
        {
            try
            {
                this.log.TraceStart("ÜbersichtAnzeigen");

                // Each missing piece ends the method with a warning, leaving the table as it was.
                if (gridEinträge == null)
                {
                    this.log.Warning("Ausstieg; gridEinträge IS NULL");
                    return;
                }
                if (gridEinträge.Children == null)
                {
                    this.log.Warning("Ausstieg; gridEinträge.Children IS NULL");
                    return;
                }
                if (terminal == null)
                {
                    this.log.Warning("Ausstieg; terminal IS NULL");
                    return;
                }
                if (terminal.DbEinträge == null)
                {
                    this.log.Warning("Ausstieg; terminal.DbEinträge IS NULL");
                    return;
                }

                // ToList takes a snapshot so removing from the live Children collection does not
                // change the sequence being enumerated.
                foreach (View item in gridEinträge.Children.Skip(4).ToList()) //ohne ersten vier Zeilen (Spaltenüberschriften)
                {
                    gridEinträge.Children.Remove(item);
                }
                // Rows are rebuilt as: row 0 auto for the headers, one auto row per entry, and a
                // final star row taking the leftover height so entries stay at the top. Example:
                // three entries fill rows 1 to 3 and row 4 is the star row.
                gridEinträge.RowDefinitions.Clear();
                gridEinträge.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                int zeile = 1;
                foreach (ZeitkontoEintrag item in terminal.DbEinträge)
                {
                    gridEinträge.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                    gridEinträge.Children.Add(new GsLabel(NamedSize.Default) { Text = item.TätigkeitBezeichnung, VerticalOptions = LayoutOptions.Start }, 0, zeile);
                    gridEinträge.Children.Add(new GsLabel(NamedSize.Default) { Text = item.Dauer, VerticalOptions = LayoutOptions.Start }, 1, zeile);
                    gridEinträge.Children.Add(new GsLabel(NamedSize.Default) { Text = item.Start.ToString("HH:mm"), VerticalOptions = LayoutOptions.Start }, 2, zeile);
                    // An entry with no end time gets an empty label, so every row still has four
                    // cells.
                    if (item.Ende != null)
                    {
                        gridEinträge.Children.Add(new GsLabel(NamedSize.Default) { Text = ((DateTime)item.Ende).ToString("HH:mm"), VerticalOptions = LayoutOptions.Start }, 3, zeile);
                    }
                    else
                    {
                        gridEinträge.Children.Add(new GsLabel(NamedSize.Default) { Text = "", VerticalOptions = LayoutOptions.Start }, 3, zeile);
                    }

                    zeile++;
                }
                gridEinträge.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            }
            catch (Exception ex)
            {
                // Errors are only logged; the table may be left half rebuilt.
                this.log.Error(ex);
            }
        }

        private async Task StartAsync()
        {
            this.log.TraceStart("StartAsync");

            // Returns before any network call when the page is not shown, such as during
            // construction.
            if (!IsAppeared) { return; }

            var cts = new CancellationTokenSource();

            using (frmProgress frmp = new()) {
                frmp.Show(Konstanten.Texte.Dialoge_Fortschritt_WartenVerbinde);

                this.log.Information("Überprüfe GEORG RS Verbindung");
                // No connection: shows the message and switches to the "//Stundenzettel" tab
                // instead of staying on this page.
                if (!(await Konstanten.GeorgRS.IstVerbundenAsync(cts))) {
                    frmp.Close();
                    this.log.Information(Konstanten.Texte.Dialoge_Nachricht_KeineServerVerbindungNetzwerkUndVersion);
                    await DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeineServerVerbindungNetzwerkUndVersion, Konstanten.Texte.Dialoge_OK);
                    AppShell.Instanz.TabFensterZeigen("//Stundenzettel");
                    return;
                }
                this.log.Information("Überprüfe GEORG RS Version");
                var v = await Konstanten.GeorgRS.VersionAsync(cts);
                // A server version below this minimum is handled like a missing connection, with
                // the same message and the same tab switch.
                if (v < new System.Version(23, 1, 24, 1)) {
                    frmp.Close();
                    await DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeineServerVerbindungNetzwerkUndVersion, "OK");
                    AppShell.Instanz.TabFensterZeigen("//Stundenzettel");
                    return;
                }
                int id = FreieParameter.ZuletztGewählterZeitkontoAnwender;
                this.log.Information("Starte Zeitkonto-Terminal für Benutzer {0}", id);
                // With an id of 0 or below no terminal is built and the timer is not started.
                if (id > 0) {
                    terminal = new ZeitkontoTerminal(id, DateTime.Now, null);
                    await terminal.RefreshAsync();
                    // Stamped right after the refresh, so the immediate tick below and ticks in
                    // the next 15 seconds do not refresh again.
                    lastRefresh = DateTime.Now;
                    ÜbersichtAnzeigen();
                    await FormResettenAsync();
                    // Runs one tick at once so buttons and labels show the status without waiting
                    // a second; being async void, it is not awaited here.
                    TmrSekündlich_Elapsed(null, null);
                    tmrSekündlich.Start();
                }
            }




        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            tmrSekündlich.Stop();
            // Clearing the terminal makes a later timer tick end at its null check, and a tick that
            // is still running not start the timer again.
            terminal = null;
        }

        /// <summary>
        /// Shows only the start button and zero times; used after each start and for the
        /// NichtGestartet and Ende states.
        /// </summary>
        private async Task FormResettenAsync()
        {
            //Nur für UI Thread
            await InvokeOnMainThreadAsync(() =>
            {
                btnStart.IsVisible = true;
                btnEnde.IsVisible = false;
                lblDauer.Text = $"00:00:00";
                lblPausenzeit.Text = "0 Minuten Pause";
            });
        }

        private async Task BedingteAktualisierungAsync()
        {
            // Example: last refresh at 10:00:00, a call at 10:00:10 returns (10 < 15), one at
            // 10:00:15 continues. The stamp is set before the connection check, so a failed check
            // also waits 15 seconds before the next try.
            if (DateTime.Now.Subtract(lastRefresh).TotalSeconds < 15) return;
            lastRefresh = DateTime.Now;
            // The pattern captures the terminal into t, so clearing the field meanwhile does not
            // affect this refresh; with no terminal nothing is refreshed.
            if (await Konstanten.GeorgRS.IstVerbundenAsync() && terminal is ZeitkontoTerminal t)
            {
                await t.RefreshAsync();
                await InvokeOnMainThreadAsync(() =>
                {
                    ÜbersichtAnzeigen();
                });
            }
        }


        private async void TmrSekündlich_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The tick keeps the terminal it started with, since leaving the page clears the field
            // while the tick may still be awaiting.
            var terminal = this.terminal;
            if (terminal == null)
            {
                return;
            }
            // The timer is stopped while a tick runs because the awaited refresh and main-thread
            // updates can outlast one second; without this, ticks would overlap and run several
            // refreshes and UI updates at once. It is restarted at the end of the method unless the
            // page was left meanwhile.
            tmrSekündlich.Stop();
            await BedingteAktualisierungAsync();
            // InArbeit and undefiniert show the end button, InPause shows the start button, and
            // all three show times. "hh" prints the TimeSpan's Hours part, e.g. 1:05:09 gives
            // 01:05:09. The pause uses the absolute TotalMinutes with default formatting, e.g.
            // -12.5 gives "12.5 Minuten Pause" with the current culture's decimal sign.
            switch (terminal.AktuellerStatus)
            {
                case eAktuellerStatus.NichtGestartet:
                case eAktuellerStatus.Ende:
                    await FormResettenAsync();
                    break;
                case eAktuellerStatus.InArbeit:
                    await InvokeOnMainThreadAsync(() =>
                    {
                        btnStart.IsVisible = false;
                        btnEnde.IsVisible = true;
                        lblDauer.Text = $"{terminal.GetArbeitszeit().ToString("hh\\:mm\\:ss")}";
                        lblPausenzeit.Text = $"{Math.Abs(terminal.GetPausenzeit().TotalMinutes).ToString()} Minuten Pause";
                    });
                    break;
                case eAktuellerStatus.undefiniert:
                    await InvokeOnMainThreadAsync(() =>
                    {
                        btnStart.IsVisible = false;
                        btnEnde.IsVisible = true;
                        lblDauer.Text = $"{terminal.GetArbeitszeit().ToString("hh\\:mm\\:ss")}";
                        lblPausenzeit.Text = $"{Math.Abs(terminal.GetPausenzeit().TotalMinutes).ToString()} Minuten Pause";
                    });
                    break;
                case eAktuellerStatus.InPause:
                    await InvokeOnMainThreadAsync(() =>
                    {
                        btnStart.IsVisible = true;
                        btnEnde.IsVisible = false;
                        lblDauer.Text = $"{terminal.GetArbeitszeit().ToString("hh\\:mm\\:ss")}";
                        lblPausenzeit.Text = $"{Math.Abs(terminal.GetPausenzeit().TotalMinutes).ToString()} Minuten Pause";
                    });
                    break;
            }
            // Also skips the restart when a newer StartAsync has replaced the terminal, since that
            // call starts the timer itself.
            if (this.terminal == terminal) tmrSekündlich.Start();
        }


    }
}
