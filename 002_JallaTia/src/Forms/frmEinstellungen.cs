/*
 * Builds the settings page as a table of sections: connection data with test, update, reconnect
 * and NFC-tag buttons; photo size; location tracking and fingerprint privacy switches; support
 * tools for diagnostics, cache and data path; remote support; and, under an attached debugger, two
 * debug switches. Every button and switch is wired to a handler further down. Most handlers write
 * a setting in Klassen.Einstellungen and then start or stop the matching device feature. Several
 * handlers write back into the switch cells and labels kept as fields. The location switch also
 * follows changes to its setting made elsewhere through a settings event.
 */
#nullable enable

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.NFC;
using Xamarin.Essentials;
using Xamarin.Forms;
using Serilog;
using Plugin.Fingerprint;
using JallaTia.Data;
using IXRITRA.XF;
using IXRITRA.XF.Controls;
using System.Net;
using System.Linq;
using JallaTia.Forms.Mitarbeiterzeitkonto;
using JallaTia.Forms.Controls;
using IXRITRA.Logging;
using System.Diagnostics;
using Plugin.Fingerprint.Abstractions;
using JallaTia.Klassen.Stechuhr;
using IXRITRA.XF.Funktionen.Geolocation;
using JallaTia.Klassen;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Klassen;

namespace JallaTia.Forms
{
    /// <summary>
    /// Settings page; every cell is built once in the constructor, and later handlers only update
    /// the fields that refer to those cells.
    /// </summary>
    public class frmEinstellungen : GsDORRENIXContentPage
    {
        /// <summary>
        /// Logger bound to this page type, so entries from every handler carry the page as their
        /// source.
        /// </summary>
        private ILogger log { get; }
        /// <summary>
        /// The three connection labels are kept as fields because the reconnect handler refreshes
        /// their details after a new configuration has been scanned.
        /// </summary>
        private TextCell? lblServer;
        private TextCell? lblBenutzer;
        private TextCell? lblToken;
        /// <summary>
        /// Kept as fields so the handlers can set the switches back when permission or
        /// authentication is refused, or mirror an outside change.
        /// </summary>
        private GsSwitchCell? checkGPSTracker;
        private GsSwitchCell? checkFingerabdruck;
        private GsSwitchCell? FotosVerkleinern;
        private TableView? tbl;
        /// <summary>
        /// Counts taps on the version cell; it is reset to zero each time it reaches five.
        /// </summary>
        private int counter = 0;

        /// <summary>
        /// Builds the whole cell tree, subscribes every handler, and finally puts the table into
        /// the background control and that control into the page.
        /// </summary>
        public frmEinstellungen()
        {
            log = Log.ForContext<frmEinstellungen>();

            log.TraceStart("frmEinstellungen laden");

            GsDORRENIXPapierHintergrund grd = new();

            grd.TabletSinglePage = true;

            Visual = Xamarin.Forms.VisualMarker.Material;

            Title = Konstanten.Texte.Titel_Einstellungen;

            // Fixed row height with the settings look; the cells below set their own heights of
            // 45, 55, 65 or 70.
            tbl = new TableView();
            tbl.RowHeight = 70;
            tbl.Intent = TableIntent.Settings;
            tbl.Root = new TableRoot("DorreNix-Einstellungen");

            TableSection section = new TableSection(Konstanten.Texte.Einstellungen_Section_Anmeldeinformationen);

            tbl.Root.Add(section);


            #region Server

            // The server, user and token labels show the values stored at page creation; only the
            // reconnect handler refreshes them later.
            lblServer = new TextCell()
            {
                Height = 45,
                DetailColor = Konstanten.Farben.Text,
                TextColor = Konstanten.Farben.Text,
                Text = Konstanten.Texte.Einstellungen_ServerAdresse,
                Detail = Konstanten.Einstellung.JallaTiaServer
            };

            lblBenutzer = new TextCell()
            {
                Height = 45,
                DetailColor = Konstanten.Farben.Text,
                TextColor = Konstanten.Farben.Text,
                Text = Konstanten.Texte.Einstellungen_Benutzer,
                Detail = Konstanten.Einstellung.GeorgBenutzername
            };

            lblToken = new TextCell()
            {
                Height = 45,
                DetailColor = Konstanten.Farben.Text,
                TextColor = Konstanten.Farben.Text,
                Text = Konstanten.Texte.Einstellungen_TOKEN,
                Detail = Konstanten.Einstellung.GeorgOnlineUserToken
            };

            section.Add(lblServer);


            // The connection test button sits between the server label and the user and token
            // labels in the same section.
            GsDORRENIXButtonAlt btnTesten = new GsDORRENIXButtonAlt()
            {
                HeightRequest = 55,
                ImageSource = null,
                Text = Konstanten.Texte.Einstellungen_Button_Verbindungtesten,
                Margin = 5
            };
            btnTesten.Clicked += BtnTesten_Clicked;
            ViewCell c1 = new ViewCell()
            {
                View = btnTesten
            };
            section.Add(c1);

            section.Add(lblBenutzer);
            section.Add(lblToken);

            #endregion



            // The detail line combines the app version, the build string and the server version
            // from the program parameters, e.g. "V1.2 (34) | ... V5".
            TextCell appVersion = new TextCell()
            {
                Height = 45,
                DetailColor = Konstanten.Farben.Text,
                TextColor = Konstanten.Farben.Text,
                Text = Konstanten.Texte.Einstellungen_Version,
                Detail = $"DorreNix: V{AppInfo.VersionString} ({AppInfo.BuildString}) | GEORG RS: V{DATEN.Programmparameter.GEORGVersion.ToString()}"
            };
            section.Add(appVersion);
            // Tapping this cell counts toward the five taps that open the graphics page.
            appVersion.Tapped += FrmEinstellungen_Tapped;


            // The visible title is replaced by the installation source text; the detail with the
            // versions stays as built above.
            appVersion.Text = Konstanten.Texte.Einstellungen_Installationsquelle_IXRITRA;


            // Starts the update check with this page as owner.
            GsDORRENIXButtonAlt btnUpdateCheck = new()
            {
                HeightRequest = 55,
                ImageSource = null,
                Text = Konstanten.Texte.Einstellungen_Button_UpdateÜberprüfen,
                Margin = 5
            };
            btnUpdateCheck.Clicked += BtnAktualisieren_Clicked;
            ViewCell c2 = new ViewCell()
            {
                View = btnUpdateCheck
            };
            section.Add(c2);


            // Scans a QR code with new connection data and then refreshes the labels, the tracker
            // and the online settings.
            GsDORRENIXButtonAlt btnErneutVerbinden = new GsDORRENIXButtonAlt()
            {
                HeightRequest = 65,
                Text = Konstanten.Texte.Einstellungen_Button_ErneutVerbinden
            };
            btnErneutVerbinden.Margin = 5;
            btnErneutVerbinden.Clicked += BtnErneutVerbinden_Clicked;
            ViewCell c = new ViewCell()
            {
                View = btnErneutVerbinden
            };
            section.Add(c);


            GsDORRENIXButtonAlt btnNFC = new GsDORRENIXButtonAlt()
            {
                HeightRequest = 65,
                Text = Konstanten.Texte.Einstellungen_Button_NFC_TAG_ERSTELLEN
            };
            btnNFC.Margin = 5;
            // Decided once at construction: only a user who is chief or admin gets an active NFC
            // button; a role change afterwards does not update it.
            btnNFC.IsEnabled = Konstanten.Einstellung.AktuellerBenutzer.IstChefOrAdmin();
            btnNFC.Clicked += BtnNFC_Clicked;
            ViewCell c3 = new ViewCell()
            {
                View = btnNFC
            };
            section.Add(c3);


            // The variable is reused for each new section; the cells added next belong to the
            // section just added to the root.
            section = new TableSection(Konstanten.Texte.Einstellungen_Section_FotoAufnahmen);
            tbl.Root.Add(section);


            // Starts in the stored state; the toggle handler writes every change straight back to
            // the setting.
            FotosVerkleinern = new GsSwitchCell()
            {
                Height = 45,
                IsToggled = Klassen.Einstellungen.FotosVerkleinern,
                Text = Konstanten.Texte.Einstellungen_Button_Fotosverkleinern
            };
            FotosVerkleinern.Switch.Toggled += FotosVerkleinern_OnChanged;
            // Tapping anywhere on the cell flips the switch, so the toggle handler runs the same
            // way as when the switch itself is touched.
            FotosVerkleinern.Tapped += (s, e) => FotosVerkleinern.IsToggled = !FotosVerkleinern.IsToggled;

            section.Add(FotosVerkleinern);


            section = new TableSection(Konstanten.Texte.Einstellungen_Section_Datenschutz);
            tbl.Root.Add(section);

            // Subscribes to the static settings event so the switch follows the tracking setting
            // when code elsewhere changes it while the page exists.
            Klassen.Einstellungen.GPSTrackerVerwendenUpdatedEvent += Einstellungen_GPSTrackerVerwendenUpdatedEvent;

            // The toggle handler may refuse the change and set the switch back when the location
            // permission is missing.
            checkGPSTracker = new GsSwitchCell()
            {
                Height = 45,
                IsToggled = Klassen.Einstellungen.GPSTrackerVerwenden,
                Text = Konstanten.Texte.Einstellungen_Toggle_GPSTracker
            };
            checkGPSTracker.Switch.Toggled += CheckGPSTracker_OnChanged;
            checkGPSTracker.Tapped += (s, e) => checkGPSTracker.IsToggled = !checkGPSTracker.IsToggled;
            section.Add(checkGPSTracker);

            // Turning this switch on or off goes through a fingerprint check in its handler before
            // the setting is changed.
            checkFingerabdruck = new GsSwitchCell()
            {
                Height = 45,
                IsToggled = Klassen.Einstellungen.FingerabdruckScanner,
                Text = Konstanten.Texte.Einstellungen_Toggle_Fingerabdruck
            };
            checkFingerabdruck.Switch.Toggled += CheckFingerabdruck_OnChanged;
            checkFingerabdruck.Tapped += (s, e) => checkFingerabdruck.IsToggled = !checkFingerabdruck.IsToggled;
            section.Add(checkFingerabdruck);


            section = new TableSection(Konstanten.Texte.Einstellungen_Section_Support);
            tbl.Root.Add(section);

            // Sends the database file and the log folder; the button below sends the whole data
            // directory.
            GsDORRENIXButtonAlt btnDiagnoseDatenNachIXRITRA = new GsDORRENIXButtonAlt()
            {
                HeightRequest = 70,
                Text = Konstanten.Texte.Einstellungen_Button_DiagnosedatenEinfach,
                TextColor = Color.White,
                Margin = new Thickness(5,5,5,5)
            };
            btnDiagnoseDatenNachIXRITRA.Clicked += DiagnoseDatenNachIXRITRA_Clicked;
            ViewCell c4 = new ViewCell()
            {
                View = btnDiagnoseDatenNachIXRITRA
            };
            section.Add(c4);

            GsDORRENIXButtonAlt btnDiagnoseDatenKomplettNachIXRITRA = new GsDORRENIXButtonAlt()
            {
                HeightRequest = 70,
                Text = Konstanten.Texte.Einstellungen_Button_DiagnosedatenKomplett,
                TextColor = Color.White,
                Margin = new Thickness(5, 5, 5, 5)
            };
            btnDiagnoseDatenKomplettNachIXRITRA.Clicked += DiagnoseDatenKomplettNachIXRITRA_Clicked;
            ViewCell c5 = new ViewCell()
            {
                View = btnDiagnoseDatenKomplettNachIXRITRA
            };
            section.Add(c5);

            // Empties only the "tmp" subfolder of the app cache directory.
            GsDORRENIXButtonAlt btnCacheLeeren = new GsDORRENIXButtonAlt()
            {
                HeightRequest = 70,
                Text = Konstanten.Texte.Einstellungen_Button_CacheLeeren,
                TextColor = Color.White,
                Margin = new Thickness(5, 5, 5, 5)
            };
            btnCacheLeeren.Clicked += BtnCacheLeeren_Clicked;
            ViewCell c6 = new ViewCell()
            {
                View = btnCacheLeeren
            };
            section.Add(c6);

            // Shows the data directory; this is the same path that the full diagnostic send
            // attaches.
            TextCell pathCell = new TextCell()
            {
                Height = 45,
                DetailColor = Konstanten.Farben.Text,
                TextColor = Konstanten.Farben.Text,
                Text = Konstanten.Texte.Einstellungen_Datenpfad,
                Detail = DATEN.Datenpfad
            };
            section.Add(pathCell);

            // Remote support section: its button starts an installed support app or opens its
            // download page.
            section = new TableSection("Fernwartung");
            tbl.Root.Add(section);

            GsDORRENIXButtonAlt btnRustDesk = new ()
            {
                ImageSource = Konstanten.Icons.RustDeskLogo.Hell,
                HeightRequest = 55,
                Text = Konstanten.Texte.Einstellungen_RustDesk_Starten,
                Margin = 5
            };
            // The handler returns nothing to wait for, so the click handler is an async lambda
            // awaiting the task.
            btnRustDesk.Clicked += async(s, e) => await FernwartungClickedAsync();
            ViewCell c7 = new ViewCell()
            {
                View = btnRustDesk
            };
            section.Add(c7);


            // The debug section exists only when the page is built while a debugger is attached;
            // its switches change debug program parameters.
            if (Debugger.IsAttached)
            {
                var debugSection = new TableSection("Debug Einstellungen");
                tbl.Root.Add(debugSection);

                ViewCell c8 = new ViewCell();
                c8.View = new StackLayout()
                {
                    Children =
                    {
                        new Label()
                        {
                            Margin = new Thickness(5, 5, 5, 5),
                            TextColor = Konstanten.Farben.Text,
                            Text = Konstanten.Texte.Einstellungen_Debug_Informationen,
                            LineBreakMode = LineBreakMode.WordWrap
                        }
                    }
                };
                debugSection.Add(c8);

                // The switch starts from the effective external-server flag, but toggling writes
                // the debug force flag that overrides it.
                var ExterneServerKonfigVerwenden = new GsSwitchCell()
                {
                    Height = 45,
                    IsToggled = DATEN.Programmparameter.JallaTiaServerExtern,
                    Text = "Externe DORRENIX URL Modus",
                };
                ExterneServerKonfigVerwenden!.Switch.Toggled += (s, e) =>
                {
                    DATEN.Programmparameter.DEBUG.DebugForceJallaTiaServerExtern = e.Value;
                };
                ExterneServerKonfigVerwenden!.Tapped += (s, e) => 
                    ExterneServerKonfigVerwenden.IsToggled = !ExterneServerKonfigVerwenden.IsToggled;
                debugSection.Add(ExterneServerKonfigVerwenden);


                // When on, the job coordinates are always fetched again at export; the switch
                // reads and writes the same debug flag.
                var AuftragsKoordinatenVorExportLeeren = new GsSwitchCell()
                {
                    Height = 45,
                    IsToggled = DATEN.Programmparameter.DEBUG.DebugForceAuftragsKoordinateNachladen,
                    Text = $"Auf. koordinate immer beim Export nachladen",
                };
                AuftragsKoordinatenVorExportLeeren!.Switch.Toggled += (s, e) =>
                {
                    DATEN.Programmparameter.DEBUG.DebugForceAuftragsKoordinateNachladen = e.Value;
                };
                AuftragsKoordinatenVorExportLeeren!.Tapped += (s, e) =>
                    AuftragsKoordinatenVorExportLeeren.IsToggled = !AuftragsKoordinatenVorExportLeeren.IsToggled;
                debugSection.Add(AuftragsKoordinatenVorExportLeeren);
            }

            // The stack aligns the background control at the top; the table itself is set as the
            // background control's content just below.
            StackLayout stack = new StackLayout();
            stack.VerticalOptions = LayoutOptions.StartAndExpand;
            stack.Margin = new Thickness(0, 0, 0, 0);
            stack.Children.Add(grd);

            grd.Content = tbl;
            Content = stack;
        }

        /// <summary>
        /// Connection test: resolves the host, shows the addresses, then pings the server and
        /// checks authorization behind a cancellable progress dialog.
        /// </summary>
        private async void BtnTesten_Clicked(object sender, EventArgs e)
        {
            log.TraceStart("BtnTesten_Clicked");

            // The test runs as a detached joinable task, so the click handler returns at once and
            // the dialogs appear as the task goes on.
            _ = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // Host herausfiltern, um festzustellen ob die Serveradresse eingetragen ist

                string hostTest = Konstanten.GeorgRS.Host;

                // This DNS lookup of the configured server host only shows the resolved addresses
                // before the actual connection test; a host it cannot resolve gets no addresses.
                IPAddress[] ips = await Dns.GetHostAddressesAsync(hostTest).ContinueWith(t => t.IsFaulted ? new IPAddress[0] : t.Result);

                // An empty result means the lookup failed or found nothing; the ping below is
                // still attempted.
                if (ips.Any() == false)
                {
                    await DisplayAlert("keine Verbindung", $"Es konnte keine Verbdinung zum Host {hostTest} aufgebaut werden.\n\nDNS-Abfrage lieferte kein Ergebnis", "OK");
                }
                else
                {
                    // Each address gets two line breaks, e.g. two addresses give "a\n\nb\n\n" in
                    // the dialog.
                    string m = string.Concat(ips.Select(x => x.ToString() + "\n\n"));

                    await DisplayAlert("Verbindungstest", $"Host {hostTest}\n\n\nIP-Adresse(n)\n\n{m}", "OK");
                }

                // Without any network connection only a warning is logged and shown; no ping is
                // made.
                if (IXRITRA.XF.Funktionen.Netzwerk.IsNetworkConnectionAvailable)
                {
                    try
                    {
                        // The same token source goes to the progress dialog and to both server
                        // calls, so cancelling in the dialog ends the test.
                        CancellationTokenSource cts = new();

                        using frmProgress frmp = new frmProgress(cts);

                        frmp.Show("verbindung wird getestet");

                        // After a cancel the code skips every result dialog and only closes the
                        // progress dialog.
                        bool pinged = await Konstanten.GeorgRS.PINGAsync(cts);
                        if (!cts.IsCancellationRequested)
                        {

                            if (pinged)
                            {
                                // A reachable server can still refuse the stored credentials; that
                                // case gets its own message.
                                bool r = await Konstanten.GeorgRS.IstAuthentifiziertAsync(cts);
                                if (r)
                                {
                                    frmp.Close();

                                    await DisplayAlert("", $"Verbindung erfolgreich hergestellt", "OK");
                                }
                                else
                                {
                                    frmp.Close();
                                    // Noch nicht Autorisiert?
                                    await DisplayAlert("", $"Sie sind nicht mehr berechtigt DORRENIX zu verwenden.", "OK");
                                }
                            }
                            else
                            {
                                // On a failed ping the host is resolved again so the message can
                                // say whether it has addresses at all.
                                string host = Konstanten.GeorgRS.Host;

                                // This lookup has no fault fallback; a failing lookup throws into
                                // the catch below, which shows the full exception text.
                                var ip = await Dns.GetHostAddressesAsync(host);

                                if (ip.Any())
                                {
                                    frmp.Close();

                                    await DisplayAlert("keine Verbindung", $"Es konnte keine Verbdinung zum Host {host} aufgebaut werden.\n\n" + string.Join(';', ip.Select(x => x.ToString())), "OK");
                                }
                                else
                                {
                                    frmp.Close();

                                    await DisplayAlert("keine Verbindung", $"Es konnte keine Verbdinung zum Host {host} aufgebaut werden.\n\nDNS-Abfrage lieferte kein Ergebnis", "OK");
                                }
                            }
                        }
                        else
                        {
                            frmp.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error in ping, authorization or lookup is logged and shown as text;
                        // the using declaration disposes the progress dialog.
                        log.Error(ex);
                        await DisplayAlert("keine Verbindung", ex.ToString(), "OK");
                    }
                }
                else
                {
                    log.Warning("Es steht keine Internetverbindung zur Verfügung");
                    await DisplayAlert("", $"Es steht keine Internetverbindung zur Verfügung", "OK");
                }
            });
        }

        /// <summary>
        /// Runs the update check as a detached joinable task; its result is discarded.
        /// </summary>
        private void BtnAktualisieren_Clicked(object? sender, EventArgs e)
        {
            _ = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                return await KonstantenUndFunktionen.CheckForUpdateAsync(this, true);
            });
        }

        /// <summary>
        /// Refuses early when the device has no NFC or NFC is switched off; each case has its own
        /// message.
        /// </summary>
        private async void BtnNFC_Clicked(object? sender, EventArgs e)
        {
            if (!CrossNFC.Current.IsAvailable)
            {
                await ShowAlert("Ihr Gerät verfügt über kein NFC");
                return;
            }

            if (!CrossNFC.Current.IsEnabled)
            {
                await ShowAlert("Bitte aktivieren Sie NFC um fortfahren zukönnen.");
                return;
            }

            // The tag writer is created and started on the main thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                NfcTagErsteller nfcTagErsteller = new NfcTagErsteller();
                nfcTagErsteller.Start();
            });
        }

        /// <summary>
        /// Writes the switch state straight into the stored photo size setting.
        /// </summary>
        private void FotosVerkleinern_OnChanged(object? sender, ToggledEventArgs e)
        {
            Klassen.Einstellungen.FotosVerkleinern = e.Value;
        }

        /// <summary>
        /// Starts the installed remote support app when the OS reports it installed, otherwise
        /// opens its download page in the external browser.
        /// </summary>
        private async Task FernwartungClickedAsync()
        {
            if (IXRITRA.XF.Funktionen.Betriebssystem.IstAnwendungInstalliert("com.carriez.flutter_hbb"))
            {
                IXRITRA.XF.Funktionen.Betriebssystem.AnwendungStarten("com.carriez.flutter_hbb");
            }
            else
            {
                await Browser.OpenAsync("https://downloads.example/dl/download.php?PackageName=app.fernwartung&AppName=Fernwartung_RustDesk", BrowserLaunchMode.External);
            }
        }

        /// <summary>
        /// Mirrors the new tracking setting into the switch; it depends on the field being set
        /// before the event is raised.
        /// </summary>
        private void Einstellungen_GPSTrackerVerwendenUpdatedEvent(bool e)
        {
            checkGPSTracker!.IsToggled = e;
        }

        /// <summary>
        /// Deletes the cache "tmp" folder with all its contents, creates it again empty, and then
        /// reports success.
        /// </summary>
        private void BtnCacheLeeren_Clicked(object sender, EventArgs e)
        {
            log.Debug("BtnCacheLeeren_Clicked");

            string path = Path.Combine(FileSystem.CacheDirectory, "tmp");

            if (Directory.Exists(path))
            {
                log.Information("Ordner: " + path + " gefunden.");
                log.Debug("Cache Ordner wird gelöscht.");
                // Recursive delete; the folder is then created again whether or not it had
                // existed, so it always exists afterwards.
                Directory.Delete(path, true);
            }

            log.Information("Neuer Cache Ordner wird angelegt.");
            Directory.CreateDirectory(path);

            DisplayAlert(string.Empty, Konstanten.Texte.Einstellungen_Cache_Erfolgreich_Geleert, "OK");
        }

        /// <summary>
        /// Sends the small diagnostic set: database file and log folder.
        /// </summary>
        private async void DiagnoseDatenNachIXRITRA_Clicked(object sender, EventArgs e)
        {
            await DiagnosedatenSenden(false);
        }

        /// <summary>
        /// Sends the full diagnostic set: the whole data directory.
        /// </summary>
        private async void DiagnoseDatenKomplettNachIXRITRA_Clicked(object sender, EventArgs e)
        {
            await DiagnosedatenSenden(true);
        }

        /// <summary>
        /// Collects files and system information into a diagnostic package and sends it to the
        /// support mail address; any failure is only logged, not shown.
        /// </summary>
        private async Task DiagnosedatenSenden(bool komplett)
        {
            log.Debug("DiagnosedatenSenden");

            // Disposed at the end of the method; closed on success and again in the finally, so it
            // closes even when something throws.
            using var frmp = new frmProgress();

            try
            {
                using Diagnosedaten diagnose = new Diagnosedaten(DATEN.Datenpfad);

                frmp.Titel = Konstanten.Texte.Dialoge_Fortschritt_DiagnoseSenden;

                // The handler is subscribed here and removed after a successful send.
                diagnose.StatusMeldung += Diagnose_StatusMeldung;
                log.Debug("Empfänger ermitteln");

                diagnose.Empfänger = new IXRITRA.Funktionen.WebApi.MailClient.MailAddress("diagnose@support.example");

                log.Debug("Betreff und Anhang bauen");

                // Checkpoint and close come before any file is attached, so the database files are
                // attached while closed.
                DATEN.Datenbank.Checkpoint();
                DATEN.Datenbank.Close();

                string Subject;
                try
                {
                    // Full mode attaches the whole data directory, which includes the database;
                    // the small mode adds only the database file and the "Log" subfolder.
                    if (komplett)
                    {
                        Subject = Konstanten.Texte.Diagnosedaten_Betreff_Komplett;
                        await diagnose.AddDirectoryAsync(DATEN.Datenpfad, true);
                    }
                    else
                    {
                        Subject = Konstanten.Texte.Diagnosedaten_Betreff_Teilweise;
                        await diagnose.AddFileAsync(DATEN.Datenbank.DatabasePath, true);
                        await diagnose.AddDirectoryAsync(Path.Combine(DATEN.Datenpfad,"Log"), true);
                    }
                }
                finally
                {
                    // The database is reopened after the files are attached, also when attaching
                    // fails, and the time clock is reconnected because its connection belonged to
                    // the database closed above.
                    DATEN.DatenbankLaden();
                    Klassen.Stechuhr.Stechuhr.Instanz.DatenbankVerbinden();
                }

                log.Debug("Zusätzliche Informationen anhängen");

                // Adds license, user, version, paths and the state of the location and fingerprint
                // settings as plain text lines to the report.
                diagnose.AdditionalSystemInformationText.Add($"Lizenz: {DATEN.Programmparameter.Lizenz.Lizenznehmer}");
                diagnose.AdditionalSystemInformationText.Add($"Lizenz-Id: {Einstellungen.LizenzID}");
                diagnose.AdditionalSystemInformationText.Add($"Nutzer: {DATEN.Programmparameter.GeorgEchtername}");
                diagnose.AdditionalSystemInformationText.Add($"GEORG-Version: {DATEN.Programmparameter.GEORGVersion.ToString()}");
                diagnose.AdditionalSystemInformationText.Add("_____________________________________________________________");
                diagnose.AdditionalSystemInformationText.Add($"DORRENIX-Daten-Pfad: {DATEN.Datenpfad}");
                diagnose.AdditionalSystemInformationText.Add($"DORRENIX-Datenbank-Pfad:  {DATEN.Datenbank.DatabasePath}");
                diagnose.AdditionalSystemInformationText.Add("_____________________________________________________________");
                diagnose.AdditionalSystemInformationText.Add($"DORRENIX-GPSTrackerVerwenden: {Klassen.Einstellungen.GPSTrackerVerwenden}");
                diagnose.AdditionalSystemInformationText.Add($"GPS-Aktiviert: {GPS.IstGPSAktiv()}");
                diagnose.AdditionalSystemInformationText.Add($"DORRENIX-Fingerabdruckscanner verwenden: {Einstellungen.FingerabdruckScanner}");
                // The fingerprint query is caught separately so that a failing query leaves a note
                // in the report and does not stop the send.
                try
                {
                    diagnose.AdditionalSystemInformationText.Add($"Fingerabdruckscanner-Aktiviert: {await CrossFingerprint.Current.IsAvailableAsync()}");
                }
                catch
                {
                    diagnose.AdditionalSystemInformationText.Add($"Fingerabdruckscanner-Aktiviert: Fehler bei Abfrage");
                }

                log.Debug("Senden");
                // Sends with the subject chosen above.
                await diagnose.DiagnosedatenSenden(Subject);

                diagnose.StatusMeldung -= Diagnose_StatusMeldung;

                frmp.Close();

                // The success message is shown only when sending did not throw.
                await DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_DiagnosedatenVersendet, Konstanten.Texte.Dialoge_OK);
            }
            catch (Exception ex)
            {
                // Errors are only logged here; the user sees no message, and the finally still
                // closes the progress dialog.
                log.Error(ex);
            }
            finally
            {
                log.Debug("Ende");
                frmp.Close();
            }
        }

        private void Diagnose_StatusMeldung(object? sender, Diagnosedaten.Status e)
        {
            switch (e)
            {
                case Diagnosedaten.Status.DatenKomprimiert:
                    break;
                case Diagnosedaten.Status.DatenWerdenVorbereitet:
                    break;
                case Diagnosedaten.Status.ErstelleEmailNachricht:
                    break;
                case Diagnosedaten.Status.SendeDatenAnIXRITRA:
                    break;
                case Diagnosedaten.Status.FehlerBeimVersenden:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hidden entry: every fifth tap on the version cell opens the graphics page; the counter
        /// is kept between taps.
        /// </summary>
        private async void FrmEinstellungen_Tapped(object? sender, EventArgs e)
        {
            counter++;

            // Worked example: taps one to four only count; tap five resets to zero and opens the
            // page; tap ten opens it again.
            if (counter == 5)
            {
                counter = 0;
                await Application.Current.MainPage.Navigation.PushAsync(new frmGrafik());
            }
        }

        /// <summary>
        /// Reconnect: after the QR scan the page reads the stored settings again instead of using a
        /// value from the scanner.
        /// </summary>
        private async void BtnErneutVerbinden_Clicked(object? sender, EventArgs e)
        {
            QrCodeScanner scanner = new QrCodeScanner();

            await scanner.ScanGeorgEinstellungen();

            // Updates the labels that show the stored server, user and token so the page shows
            // what the scan wrote.
            lblServer!.Detail = Konstanten.Einstellung.JallaTiaServer;
            lblBenutzer!.Detail = Konstanten.Einstellung.GeorgBenutzername;
            lblToken!.Detail = Konstanten.Einstellung.GeorgOnlineUserToken;

            // Restarts tracking so it runs with the new connection data when it is switched on.
            GpsTrackerStartenStoppen();

            // A failing online settings update is only logged; labels and tracker keep their new
            // state.
            try
            {
                await DORRENIX_OnlineEinstellungen.UpdateAsync();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }


        /// <summary>
        /// Stops unconditionally and starts again only when the setting is on, so one call brings
        /// the tracker in line with the setting whatever its previous state.
        /// </summary>
        private void GpsTrackerStartenStoppen()
        {
            // GPS-TRACKER

            KonstantenUndFunktionen.GPSTrackerStoppen();
            if (Klassen.Einstellungen.GPSTrackerVerwenden)
            {
                KonstantenUndFunktionen.GPSTrackerStarten();
            }
        }

        /// <summary>
        /// Switching on asks for the location permission used while the app is in use; without it
        /// the setting stays off and the switch is set back.
        /// </summary>
        private async void CheckGPSTracker_OnChanged(object sender, ToggledEventArgs e)
        {
            if (e.Value)
            {
                var t = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                // With permission already granted both the tracking setting and the asked flag are
                // set to true.
                if (t == PermissionStatus.Granted)
                {
                    // Alles OK schon vorhanden

                    Klassen.Einstellungen.GPSTrackerVerwenden = true;
                    Klassen.Einstellungen.GPSBerechtigungAbgefragt = true;
                }
                else
                {
                    // Only a granted request turns tracking on; a refusal stores false in both the
                    // setting and the asked flag.
                    bool requestVerwenden = false;

                    if (t != PermissionStatus.Granted)
                    {
                        requestVerwenden = await Permissions.RequestAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted;
                    }

                    Klassen.Einstellungen.GPSTrackerVerwenden = requestVerwenden;
                    Klassen.Einstellungen.GPSBerechtigungAbgefragt = requestVerwenden;
                }

                // If tracking is still off the switch that raised the event is set back; that
                // raises the event again with false and goes through the switch-off branch.
                if (!Klassen.Einstellungen.GPSTrackerVerwenden)
                {
                    // Berechtigung nicht vorhanden

                    (sender as Xamarin.Forms.Switch)!.IsToggled = false;
                }
            }
            else
            {
                // Ausschalten

                Klassen.Einstellungen.GPSTrackerVerwenden = false;
            }

            // Starten / Stoppen entsphrechend verwenden

            GpsTrackerStartenStoppen();
        }

        /// <summary>
        /// Changing the fingerprint setting in either direction needs a successful fingerprint
        /// scan; a device without a scanner cannot turn it on.
        /// </summary>
        private async void CheckFingerabdruck_OnChanged(object sender, ToggledEventArgs e)
        {
            bool result;

            // Switching on: the setting is set only when a scanner is present and the scan
            // succeeds; otherwise the setting and the switch are both set to off.
            if (e.Value)
            {
                result = await CrossFingerprint.Current.IsAvailableAsync();

                bool authentifiziert = false;

                if (result)
                {
                    authentifiziert = (await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(Konstanten.Texte.Fingerabdruck_bestätigen, ""))).Authenticated;
                }

                if (authentifiziert)
                {
                    Klassen.Einstellungen.FingerabdruckScanner = e.Value;
                }
                else
                {
                    Klassen.Einstellungen.FingerabdruckScanner = false;
                    checkFingerabdruck!.IsToggled = false;
                }
            }
            else
            {
                // Switching off asks for a scan only when the stored setting is on, e.g. the
                // switch being set back by the branch above asks for nothing.
                if (Klassen.Einstellungen.FingerabdruckScanner)
                {
                    result = await CrossFingerprint.Current.IsAvailableAsync();

                    bool authentifiziert = false;

                    if (result)
                    {
                        authentifiziert = (await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(Konstanten.Texte.Fingerabdruck_bestätigen, ""))).Authenticated;
                    }

                    // Only a successful scan clears the stored setting; otherwise it stays as it
                    // was.
                    if (authentifiziert)
                    {
                        Klassen.Einstellungen.FingerabdruckScanner = false;
                    }
                }
            }
        }
    }
}
