/*
 * Builds the page for starting a new order by QR scan or manual entry. With manual entry hidden,
 * the same page serves as the first-setup screen. Both constructors run Start, which builds the
 * layout and sets the photos-only check box from the current Stechuhr entries; the four-argument
 * constructor then sets the texts and visibility and marks setup mode. In setup mode each
 * appearance tries to download online settings and offers automatic sign-in, and a scan finishes
 * setup before starting the app shell. Outside setup mode a scan closes this modal page, returns
 * to the root page and may open frmZeiten.
 */
using DevExpress.XamarinForms.CollectionView;
using JallaTia.Data;
using JallaTia.Forms.Controls;
using JallaTia.Forms.Stechuhr.Auftrag.Zeiterfassung;
using JallaTia.Klassen;
using JallaTia.Klassen.Stechuhr;
using JallaTia.Manager;
using IXRITRA.Funktionen;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Funktionen;
using IXRITRA.XF.Forms.Progress;
using Serilog;
using System;
using System.Linq;
using Xamarin.Forms;
using Betriebssystem = IXRITRA.XF.Funktionen.Betriebssystem;

namespace JallaTia.Forms.Stechuhr.Auftrag
{
    class frmNeuerAuftrag : GsDORRENIXContentPage
    {
        #region ------------- Properties / Variablen ----------------------------------------------------------------------------------
        private ILogger log { get; } = Serilog.Log.ForContext<frmNeuerAuftrag>();
        GsCheckBox CheckNurFotos;
        /// <summary>
        /// Value the check box is locked to once Stechuhr entries exist; the change handler resets
        /// the box to it after every user toggle.
        /// </summary>
        bool _CheckNurFotos;
        #endregion

        #region ------------ Controls -------------------------------------------------------------------------------------------------
        private GsDORRENIXButton btnScanner;
        private GsDORRENIXButton btnManuelleEingabe;
        private GsLabel lblBeschreibung;
        private GsLabel lblGEORG;
        private Grid gridButtons;
        #endregion

        #region ------------ Konstruktoren --------------------------------------------------------------------------------------------
        /// <summary>
        /// Konstruktor für Info-Fenster und ersten Schritt
        /// </summary>
        /// <param name="Titel">Titel des Fensters</param>
        /// <param name="Überschrift">Überschrift im Fenster</param>
        /// <param name="Beschreibung">Anweisungen, die dem Benutzer angezeigt werden.</param>
        /// <param name="btnManuelleEingabeSichtbar">Sichtbar des Buttons für die manuelle Erstellung</param>
        public frmNeuerAuftrag(string Titel, string Überschrift, string Beschreibung, bool btnManuelleEingabeSichtbar)
        {
            // Start must run first because it creates lblBeschreibung, lblGEORG,
            // btnManuelleEingabe and CheckNurFotos, which the following lines assign to and would
            // otherwise be null.
            Start();
            lblBeschreibung.Text = Beschreibung;
            Title = base.Title;
            lblGEORG.Text = Überschrift;
            // Hiding manual entry marks the page as first setup, which sends both the Appearing
            // handler and the scanner click down their setup paths.
            ErstEinrichtung = !btnManuelleEingabeSichtbar;
            btnManuelleEingabe.IsVisible = btnManuelleEingabeSichtbar;
            // This replaces the visibility Start chose from the Stechuhr entries, so here
            // visibility follows only the flag; the checked state and the lock handler stay as
            // Start set them.
            CheckNurFotos.IsVisible = btnManuelleEingabeSichtbar;
            // While manual entry is hidden, the scanner button spans both columns and fills the
            // row. On a tablet it starts at column 1 and then spans columns 1 and 2.
            Grid.SetColumnSpan(btnScanner, btnManuelleEingabeSichtbar ? 1 : 2);
            // Only this constructor subscribes, so the parameterless variant never runs the
            // online-settings lookup; the handler runs on every appearance, not just the first.
            Appearing += FrmNeuerAuftrag_Appearing;
        }
        private void FrmNeuerAuftrag_Appearing(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the event handler returns at once and the
            // lookup continues in the background.
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                log.TraceStart();
                // Outside first setup only the trace calls run.
                if (ErstEinrichtung)
                {
                    try
                    {
                        // Without a network connection the lookup is skipped without a message,
                        // leaving the user with the QR scan.
                        if (Netzwerk.IsNetworkConnectionAvailable)
                        {
                            log.Debug("Suche nach Online-Einstellungen");
                            DORRENIX_OnlineEinstellungen? erg = null;                       
                            // The using block disposes the progress dialog once the download
                            // returns or throws, before any question dialog is shown.
                            using (frmProgress frmp = new frmProgress())
                            {
                                frmp.Show(Konstanten.Texte.Dialoge_Fortschritt_WartenEinrichtung);
                                erg = await DORRENIX_OnlineEinstellungen.DownloadAsync();
                            }
                            if (erg == null)
                            {
                                log.Debug("keine Online-Einstellungen gefunden. Benutzer muss Einrichtungs QrCode scannen");
                            }
                            else
                            {
                                string frage = string.Format(Konstanten.Texte.Text_Automatische_Anmeldung_Durchführen, erg.GEORGServerAdresse);
                                log.Debug(@"Serveradresse: " + erg.GEORGServerAdresse);
                                // The token is logged only as "leer" or a mask, not its value.
                                log.Debug(@"GEORGUserToken: " + (string.IsNullOrEmpty(erg.GEORGUserToken) ? "leer" : "***"));
                                log.Debug(@"GEORGBenutzername: " + erg.GEORGBenutzername);

                                if (await DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORG, frage,
                                    Konstanten.Texte.Dialoge_Ja,
                                    Konstanten.Texte.Dialoge_Nein))
                                {
                                    log.Information("Abfrage positiv beantwortet. Versuche Verbindung zum GEORG Server aufzubauen");
                                    // When no Programmparameter exist yet, a new instance is
                                    // created so the three values below can be stored.
                                    if (DATEN.Programmparameter == null)
                                    {
                                        DATEN.Programmparameter = new Data.Datenhaltung.DORRENIX_Programmparameter.DORRENIX_Programmparameter();
                                    }
                                    DATEN.Programmparameter.JallaTiaServer = erg.GEORGServerAdresse;
                                    DATEN.Programmparameter.GeorgOnlineUserToken = erg.GEORGUserToken;
                                    DATEN.Programmparameter.GeorgBenutzername = erg.GEORGBenutzername;


                                    // On success the app shell is started first and then the user
                                    // is taken back to the Stechuhr page.
                                    if (await KonstantenUndFunktionen.ProgrammparameterAktualisierenAsync())
                                    {
                                        App.Instanz.AppShellStarten();
                                        await App.Instanz.ZurückZumStechuhrfenster();
                                    }
                                    else
                                    {
                                        // Rolls the three values back to empty so rejected sign-in
                                        // data is not left in the parameters, then reports the
                                        // failure.
                                        DATEN.Programmparameter.JallaTiaServer = string.Empty;
                                        DATEN.Programmparameter.GeorgOnlineUserToken = string.Empty;
                                        DATEN.Programmparameter.GeorgBenutzername = string.Empty;
                                        await DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORG, Konstanten.Texte.Text_Automatische_Anmeldung_Fehlgeschlagen, Konstanten.Texte.Dialoge_OK);
                                    }
                                }
                                else
                                {
                                    log.Information("Benutzer hat Abfrage zur Wiederherstellung verneint.");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                }
                log.TraceStop();
            });

        }

        /// <summary>
        /// Konstruktor (für den ersten Verbindungcode und Einrichtungscode)
        /// </summary>
        public frmNeuerAuftrag()
        {
            Start();
        }

        /// <summary>
        /// Gemeinsamer Konstruktorenteil
        /// </summary>
        private void Start()
        {
            // Builds the whole layout: a gradient grid holding a vertically centred stack of logo,
            // heading, description, photos-only check box and button row.
            log.TraceStart();
            Title = Konstanten.Texte.Titel_NeuerAuftrag;
            Grid grdMain = new Grid
            {
                Background = Konstanten.Farben.Verläufe.AkzentFarbeVerlauf
            };

            //----------------------
            // Grid mit Auftragsdaten
            //----------------------
            StackLayout grdAuftrag = new()
            {
                Margin = new Thickness(0, -100, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };

            //----------------------
            // DORRENIX-Icon
            //----------------------
            Image imgLogo = new()
            {
                Margin = new Thickness(0, 0, 0, 30),
                Source = Konstanten.Icons.IconDORRENIXWhite,
                WidthRequest = KonstantenUndFunktionen.GrößeBerechnen(30),
                HeightRequest = KonstantenUndFunktionen.GrößeBerechnen(30),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The stack is centred vertically, but its top margin of -100 pulls the whole block
            // upward; the logo is its first child.
            grdAuftrag.Children.Add(imgLogo);
            //----------------------

            //----------------------
            // GEORG-Label
            //----------------------
            lblGEORG = new GsLabel(eFont.Medium, NamedSize.Subtitle)
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Konstanten.Texte.Text_NeuerAuftrag,
                TextColor = Konstanten.Farben.TextKontrast,
                FontSize = GsControls.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            grdAuftrag.Children.Add(lblGEORG);
            //----------------------

            //----------------------
            // Beschreibung
            //----------------------
            lblBeschreibung = new GsLabel(eFont.Medium, NamedSize.Subtitle)
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Konstanten.Texte.Text_NeuerAuftragDurchQR,
                TextColor = Konstanten.Farben.TextKontrast,
                FontSize = GsControls.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            grdAuftrag.Children.Add(lblBeschreibung);
            //----------------------


            CheckNurFotos = new GsCheckBox();
            CheckNurFotos.checkBox.OnColor = Konstanten.Farben.GrüneFarbe;
            CheckNurFotos.Margin = new Thickness(0,25,0,0);
            CheckNurFotos.Text = Konstanten.Texte.Beschriftung_NurFotoKeineZeiten;
            CheckNurFotos.lblBezeichnung.TextColor = Color.White;
            grdAuftrag.Children.Add(CheckNurFotos);

            // The box is locked only when the Stechuhr already has entries. With a day start or
            // orders in hour capture, it is hidden and unchecked; otherwise it is checked. With no
            // entries it keeps its default, stays editable and gets no lock handler.
            if (JallaTia.Klassen.Stechuhr.Stechuhr.Instanz.StechuhrEinträge.Any())
            {
                if(JallaTia.Klassen.Stechuhr.Stechuhr.Instanz.HatTagesStartOderAufträgeInStundenerfassung())
                {
                    CheckNurFotos.IsVisible = false;
                    _CheckNurFotos = false;
                    CheckNurFotos.IsChecked = _CheckNurFotos;
                }
                else
                {
                    _CheckNurFotos = true;
                    CheckNurFotos.IsChecked = _CheckNurFotos;
                }
                // Attached after the starting value is set, so that assignment does not trigger
                // the lock alert.
                CheckNurFotos.Checked_Changed += CheckkeineTimDaten_Checked_Changed;
            }


            //----------------------
            // Grid mit den Buttons
            //----------------------
            gridButtons = new Grid();
            // Phones get two equal columns, one per button; tablets get four, and the buttons go
            // into the middle two so the outer columns act as side padding.
            gridButtons.ColumnDefinitions.Add(new ColumnDefinition());
            gridButtons.ColumnDefinitions.Add(new ColumnDefinition());
            if (Betriebssystem.IstTablet())
            {
                gridButtons.ColumnDefinitions.Add(new ColumnDefinition());
                gridButtons.ColumnDefinitions.Add(new ColumnDefinition());
            }

            gridButtons.Margin = new Thickness(20, 50, 20, 0);
            //----------------------
            // Scanner Button
            //----------------------
            btnScanner = new GsDORRENIXButton
            {
                HeightRequest = Konstanten.Größen.RiesigerButton,
                Text = Konstanten.Texte.Beschriftung_QrCode,
                Icon = Konstanten.Icons.QrCodeAuftrag.Farbig,
                TextColor = Konstanten.Farben.TextKontrast,
                BorderColor = Konstanten.Farben.TextKontrast,
                BorderThickness = 1,
                Margin = new Thickness(0,0,5,0),
                BackgroundColor = Konstanten.Farben.PrimaryColor.AddLuminosity(.05),
            };
            btnScanner.Clicked += BtnScanner_Clicked;
            // The scanner's right margin of 5 and the manual button's left margin of 5 together
            // leave a gap of 10 between the buttons.
            gridButtons.Children.Add(btnScanner);
            //----------------------
            // Manuelle Eingabe Button (Normalerweise nicht sichtbar)
            //----------------------
            btnManuelleEingabe = new GsDORRENIXButton()
            {
                HeightRequest = Konstanten.Größen.RiesigerButton,
                Text = Konstanten.Texte.Beschriftung_Eingabe,
                Icon = Konstanten.Icons.AddAuftrag.Farbig,
                TextColor = Konstanten.Farben.TextKontrast,
                BorderColor = Konstanten.Farben.TextKontrast,
                BorderThickness = 1,
                Margin = new Thickness(5, 0, 0, 0),
                BackgroundColor = Konstanten.Farben.PrimaryColor.AddLuminosity(.05),
            };
            btnManuelleEingabe.Clicked += BtnManuelleEingabe_Clicked;
            gridButtons.Children.Add(btnManuelleEingabe);

            // Column placement has to match the column count chosen above; on a tablet, columns 0
            // and 3 stay empty.
            if (Betriebssystem.IstTablet())
            {
                Grid.SetColumn(btnScanner, 1);
                Grid.SetColumn(btnManuelleEingabe, 2);
            }
            else
            {
                Grid.SetColumn(btnScanner, 0);
                Grid.SetColumn(btnManuelleEingabe, 1);
            }
            grdAuftrag.Children.Add(gridButtons);
            //----------------------

            grdMain.Children.Add(grdAuftrag);
            Content = grdMain;
            log.TraceStop();
        }
        #endregion

        /// <summary>
        /// Re-entry guard: the handler sets IsChecked itself, and if that raises Checked_Changed
        /// again while the flag is true, the nested call does nothing, so each user toggle shows
        /// one alert.
        /// </summary>
        private bool BlockCheckkeineTimDaten_Checked_Changed = false;
        private void CheckkeineTimDaten_Checked_Changed(object sender, ToggledEventArgs e)
        {
            if (!BlockCheckkeineTimDaten_Checked_Changed)
            {
                BlockCheckkeineTimDaten_Checked_Changed = true;
                // Undoes the user's toggle by restoring the value Start locked in.
                CheckNurFotos.IsChecked = _CheckNurFotos;
                // The alert is not awaited, so the flag is cleared as soon as the alert is
                // started, not when the user closes it.
                Konstanten.JoinableTaskFactory.RunAsync(async () =>
                {
                    await DisplayAlert("", "Dieser Schalter kann nur bei der Auftragsanlage, des ersten Auftrages, bearbeitet werden.", "OK");
                });
                BlockCheckkeineTimDaten_Checked_Changed = false;
            }
        }
        #region ------------ Button Events --------------------------------------------------------------------------------------------
        private void BtnManuelleEingabe_Clicked(object? sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                log.TraceStart();
                // Passes the check box state to the manual order flow as the photos-only choice.
                await App.Instanz.NeuerManuellerAuftrag(CheckNurFotos.IsChecked);
                log.TraceStop();
            });
        }


        /// <summary>
        /// Set only by the four-argument constructor, as the inverse of manual-entry visibility; it
        /// stays false when the parameterless constructor is used.
        /// </summary>
        private bool ErstEinrichtung;
        private void BtnScanner_Clicked(object? sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                log.TraceStart();
                // Remembers whether manual entry was visible so it can be restored afterwards.
                // Both buttons stay hidden while the scan runs, so a second tap cannot start
                // another scan.
                bool btnManuelleEingabeVisible = btnManuelleEingabe.IsVisible;
                btnScanner.IsVisible = false;
                btnManuelleEingabe.IsVisible = false;

                // Time capture is requested unless photos-only is checked; the result decides
                // whether the times page follows outside setup mode.
                bool ZeitenZeigen = await KonstantenUndFunktionen.AuftragScannenAsync(false, MitZeiterfassung: !CheckNurFotos.IsChecked);
                if (ErstEinrichtung)
                {
                    // After a cancelled scan, setup is still completed when settings exist with a
                    // non-blank return transport address; otherwise nothing further happens and
                    // the buttons reappear.
                    if (KonstantenUndFunktionen.lastAuftragScannenAbbruch)
                    {
                        if (Konstanten.Einstellung != null)
                        {
                            if (!string.IsNullOrWhiteSpace(Konstanten.Einstellung.GEORGRücktransportAdresse))
                            {
                                await DORRENIX_OnlineEinstellungen.UpdateMitProgressbarAsync();
                                App.Instanz.AppShellStarten();
                            }
                        }                      
                    }
                    else if (Konstanten.Einstellung != null)
                    {
                        // After a completed scan with settings present, the online settings are
                        // refreshed, the shell is started and the user returns to the Stechuhr
                        // page.
                        await DORRENIX_OnlineEinstellungen.UpdateMitProgressbarAsync();
                        App.Instanz.AppShellStarten();
                        await App.Instanz.ZurückZumStechuhrfenster();
                    }
                }
                else
                {
                    // Closes this modal page, then clears the navigation stack down to its root,
                    // so frmZeiten, if shown, opens directly above the root.
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                    if (ZeitenZeigen)
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new frmZeiten());
                    }
                }
                // The buttons come back only after every await above has finished; manual entry
                // returns to its remembered visibility.
                btnScanner.IsVisible = true;
                btnManuelleEingabe.IsVisible = btnManuelleEingabeVisible;
                log.TraceStop();
            });
        }
        #endregion
    }
}
