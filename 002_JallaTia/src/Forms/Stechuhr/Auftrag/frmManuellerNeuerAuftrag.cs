/*
 * Provides a Xamarin.Forms page for starting work on an order by typing its number, or for
 * changing the number of an order that already exists. The constructor builds the view through
 * BuildView, which wires the save button to the create handler or the change handler depending on
 * whether an order was passed in. It then adds a toolbar item for switching to pseudo numbers when
 * active ones exist. Creating looks the number up in the local order list, then optionally on the
 * external server, and otherwise builds a placeholder order before saving and returning to the
 * time clock screen. GetAufNr and GetTätigkeit read whichever of the paired inputs their switches
 * select, and the Pseudo flag decides whether the number is normalised.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Serilog;

using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Funktionen;

using JallaTia.CompilerErweiterung;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenhaltung.DORRENIX_TIM_Stundenzettel;
using JallaTia.Klassen.QRCode;
using JallaTia.Klassen.Stechuhr;
using JallaTia.Forms.Controls;

namespace JallaTia.Forms.Stechuhr.Auftrag
{
    /// <summary>
    /// All page state lives in fields: the controls created by BuildView, the order being edited
    /// (null on create) and the Pseudo flag. The handlers read these fields instead of their event
    /// arguments.
    /// </summary>
    class frmManuellerNeuerAuftrag : GsDORRENIXContentPage
    {
        /// <summary>
        /// The telephone-keyboard entry is the default number input and the only one the pseudo
        /// toolbar writes to. The free-text entry below it is read only while AufnrSwitch is
        /// toggled.
        /// </summary>
        private GsEntryBox txtAuftragsnummer;
        private GsEntryBox txtAuftragsnummerFrei;
        /// <summary>
        /// The activity entry, the remark entry and cmbTätigkeit exist only when creating, because
        /// BuildView builds them only when auftrag is null.
        /// </summary>
        private GsEntryBox txtTätigkeit;
        private GsEntryBox txtTätitgkeitBeschreibung;

        private GsComboxBox cmbAuftragsart;
        private GsComboxBox cmbTätigkeit;

        /// <summary>
        /// One button serves both modes; BuildView chooses its label from auftragSpeichern and its
        /// handler from auftrag.
        /// </summary>
        private GsFloatingActionButtonExtended btnAuftragAnlegen;

        /// <summary>
        /// Each switch pairs two inputs, and while it is toggled the second, free-text input is the
        /// one that is read.
        /// </summary>
        private JallaTia.Forms.Controls.ctrlTextEintrag AufnrSwitch;
        private JallaTia.Forms.Controls.ctrlTextEintrag TätigkeitSwitch;

        /// <summary>
        /// _CheckNurFotos holds the value the checkbox must show. Once the change handler is
        /// attached, it forces the box back to this value, so only code can change it. The negated
        /// checked state is later passed to NeuerAuftragSpeichernAsync.
        /// </summary>
        private GsCheckBox CheckNurFotos;
        private bool _CheckNurFotos;

        /// <summary>
        /// True while the number is a pseudo number picked from the toolbar, or while the edited
        /// order is a pseudo order. In that case the number is not normalised and the number inputs
        /// stay locked.
        /// </summary>
        private bool Pseudo;

        /// <summary>
        /// Der Auftrag, der geändert wird; null bei einer Neuanlage.
        /// </summary>
        private DORRENIX_Auftrag auftrag;

        /// <summary>
        /// Der Index des Zeitstrahlitems, von dem der Auftrag geändert wird.
        /// </summary>
        private int Index_Zeitstrahlitem;

        //---------------------------
        // Log
        //---------------------------
        Serilog.ILogger log { get; }

        /// <summary>
        /// Umschaltung auf Auftragserfassung/Bearbeitung
        /// </summary>
        /// <returns></returns>
        private bool IstEdit()
        {
            // Edit mode exactly when the constructor received a non-null order.
            return this.auftrag != null;
        }

        /// <summary>
        /// Startet den Dialog über die Standardeinstellungstaste. 
        /// auftrag = null, auftragsNummerÄndern = false
        /// </summary>
        /// <param name="DefWertCheckkeineTimDaten">Gibt an, ob der Wert des Checkbox abgefragt wird.</param>
        public frmManuellerNeuerAuftrag(bool DefWertCheckkeineTimDaten) : this(null, false, -1)
        {
            // This runs after the chained constructor has built the view, so log and CheckNurFotos
            // already exist. The passed default overrides whatever BuildView forced, including the
            // value set when time clock entries exist.
            log.Debug("frmManuellerNeuerAuftrag gestartet");
            this._CheckNurFotos = DefWertCheckkeineTimDaten;
            this.CheckNurFotos.IsChecked = this._CheckNurFotos;
        }

        /// <summary>
        /// Builds a vertical stack: the number pair, the order type, the activity pair and remark
        /// (create only), the photos-only checkbox, a filler grid and the button. auftragSpeichern
        /// only picks the button label. The handler depends on auftrag, so the constructor must set
        /// auftrag before calling this.
        /// </summary>
        private void BuildView(bool auftragSpeichern = false)
        {
            //----------------
            // Felder
            //----------------
            StackLayout mainLayout = new StackLayout();
            mainLayout.VerticalOptions = LayoutOptions.FillAndExpand;

            this.txtAuftragsnummer = new GsEntryBox(NamedSize.Medium);
            this.txtAuftragsnummer.Keyboard = Keyboard.Telephone;
            // Both number entries share one unfocus handler, which upper-cases and trims whatever
            // was typed.
            this.txtAuftragsnummer.Unfocused += this.TxtAuftragsnummer_Unfocused;

            this.txtAuftragsnummerFrei = new GsEntryBox(NamedSize.Medium);
            this.txtAuftragsnummerFrei.Keyboard = Keyboard.Plain;
            this.txtAuftragsnummerFrei.Unfocused += this.TxtAuftragsnummer_Unfocused;

            this.AufnrSwitch = new JallaTia.Forms.Controls.ctrlTextEintrag(Konstanten.Icons.Auftrag.Farbig, Konstanten.Texte.Beschriftung_Auftragsnummer, this.txtAuftragsnummer, this.txtAuftragsnummerFrei, Konstanten.Texte.Beschriftung_Text, false);
            mainLayout.Children.Add(this.AufnrSwitch);

            this.cmbAuftragsart = new GsComboxBox(NamedSize.Medium);
            mainLayout.Children.Add(new JallaTia.Forms.Controls.ctrlTextEintrag(null, Konstanten.Texte.Beschriftung_Auftragsart, this.cmbAuftragsart));

            // Chooses the "save" label when the number is being changed and the "start" label
            // otherwise.
            string btnAuftragAnlegenBeschriftung = auftragSpeichern? Konstanten.Texte.Dialoge_AuftragSpeichern : Konstanten.Texte.Dialoge_AuftragStarten;

            ////--------------
            //// Anlegen
            ////--------------
            this.btnAuftragAnlegen = new GsFloatingActionButtonExtended(Konstanten.Icons.Speichern.Hell, btnAuftragAnlegenBeschriftung, Color.White, Konstanten.Farben.PrimaryColor, Konstanten.Farben.DetailColorDark);
            btnAuftragAnlegen.Padding = new Thickness(8);
            btnAuftragAnlegen.Margin = new Thickness(0, 0, 28, 28);

            // When changing, only the number and order type are shown. The activity fields stay
            // null, so any code that touches them must be on the create path.
            if (auftrag == null)
            {
                this.Title = Konstanten.Texte.Titel_NeuerAuftrag;

                this.cmbTätigkeit = new GsComboxBox(NamedSize.Medium);
                this.cmbTätigkeit.ItemsSource = Konstanten.Einstellung.TIM.GetTimTätigkeiten(true, false, false);

                this.txtTätigkeit = new GsEntryBox(NamedSize.Medium);
                this.TätigkeitSwitch = new JallaTia.Forms.Controls.ctrlTextEintrag(Konstanten.Icons.Tätigkeit.Farbig, Konstanten.Texte.Beschriftung_Tätigkeit, this.cmbTätigkeit, this.txtTätigkeit, Konstanten.Texte.Beschriftung_Frei_Text, false);
                mainLayout.Children.Add(this.TätigkeitSwitch);

                this.txtTätitgkeitBeschreibung = new GsEntryBox(NamedSize.Medium);
                this.txtTätitgkeitBeschreibung.Keyboard = Keyboard.Plain;
                mainLayout.Children.Add(new JallaTia.Forms.Controls.ctrlTextEintrag(Konstanten.Icons.Tätigkeit.Farbig, Konstanten.Texte.Beschriftung_Bemerkung, this.txtTätitgkeitBeschreibung));

                // Create mode: the button runs the lookup-or-create flow.
                this.btnAuftragAnlegen.Clicked += this.BtnAuftragAnlegen_Clicked;
            }
            else
            {
                this.Title = Konstanten.Texte.Titel_AuftragÄndern;

                // Change mode: the button renames every order sharing the old internal number.
                this.btnAuftragAnlegen.Clicked += this.BtnAuftragÄndern_Clicked;
            }

            // rein "virtuell" noch das Check für nur FOTOS
            this.CheckNurFotos = new GsCheckBox();
            this.CheckNurFotos.checkBox.OnColor = Konstanten.Farben.GrüneFarbe;
            this.CheckNurFotos.Margin = new Thickness(0, 10, 0, 0);
            this.CheckNurFotos.Text = Konstanten.Texte.Beschriftung_NurFotoKeineZeiten;

            // The label colour is set explicitly for dark and light mode.
            if (IXRITRA.XF.Funktionen.Betriebssystem.IstDarkMode())
            {
                this.CheckNurFotos.lblBezeichnung.TextColor = Color.White;
            }
            else
            {
                this.CheckNurFotos.lblBezeichnung.TextColor = Color.Black;
            }

            this.CheckNurFotos.IsChecked = this._CheckNurFotos;
            mainLayout.Children.Add(this.CheckNurFotos);

            // -- start
            if (JallaTia.Klassen.Stechuhr.Stechuhr.Instanz.StechuhrEinträge.Any())
            {
                // If the day was started or orders were recorded, photos-only is forced off and
                // hidden. Otherwise (entries exist but none of those) it is forced on, stays
                // visible, and is locked by the handler.
                if (JallaTia.Klassen.Stechuhr.Stechuhr.Instanz.HatTagesStartOderAufträgeInStundenerfassung())
                {
                    // #13877 wenn es Aufträge gibt -> nicht änderbar
                    this.CheckNurFotos.IsVisible = false;
                    this._CheckNurFotos = false;
                    this.CheckNurFotos.IsChecked = this._CheckNurFotos;
                }
                else
                {
                    // falls es Abwesenheiten gibt
                    this._CheckNurFotos = true;
                    this.CheckNurFotos.IsChecked = this._CheckNurFotos;
                }

                // Änderung des Wert des Auftragsschalter bearbeiten
                this.CheckNurFotos.Checked_Changed += this.CheckkeineTimDaten_Checked_Changed;
            }

            // The filler grid takes up the spare height, which keeps the button at the bottom.
            var BlankSpace = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };

            mainLayout.Children.Add(BlankSpace);

            this.btnAuftragAnlegen.VerticalOptions = LayoutOptions.End;

            mainLayout.Children.Add(this.btnAuftragAnlegen);
            // The stack is wrapped in the paper background helper and becomes the page content.
            this.Content = GsDORRENIXPapierHintergrund.Erstellen(mainLayout, true);
        }

        /// <summary>
        /// Guards the handler while it resets IsChecked itself, so any nested call made during that
        /// reset does nothing.
        /// </summary>
        private bool BlockCheckkeineTimDaten_Checked_Changed = false;
        private void CheckkeineTimDaten_Checked_Changed(object sender, ToggledEventArgs e)
        {
            if (!BlockCheckkeineTimDaten_Checked_Changed)
            {
                BlockCheckkeineTimDaten_Checked_Changed = true;
                // nur Änderung des Wertes zurücksetzen, wenn es erlaubt ist
                // da die im Designer gesetzte Methode zu früh aufgerufen wird
                CheckNurFotos.IsChecked = _CheckNurFotos;

                // The alert is started without waiting for it, so the guard below is cleared right
                // away, not when the alert is dismissed.
                Konstanten.JoinableTaskFactory.RunAsync(async () =>
                {
                    await this.DisplayAlert("", "Dieser Schalter kann nur bei der Auftragsanlage, des ersten Auftrages, bearbeitet werden.", "OK");
                });

                BlockCheckkeineTimDaten_Checked_Changed = false;
            }
        }

        /// <summary>
        /// Edit mode is chosen by auftrag being non-null. index_zeitstrahlitem defaults to -1 and
        /// is passed on to the time clock when the number is changed. Order matters: log must be
        /// set before logging, BuildView must run before the inputs are filled, and
        /// CheckPsyeudoAufträge comes last because it reads auftrag and the controls.
        /// </summary>
        public frmManuellerNeuerAuftrag(DORRENIX_Auftrag auftrag, bool auftragsNummerÄndern = false, int index_zeitstrahlitem = -1)
        {
            log = Log.ForContext<frmManuellerNeuerAuftrag>();

            Index_Zeitstrahlitem = -1;

            log.Debug("frmManuellerNeuerAuftrag gestartet");
            this.auftrag = auftrag;
            Index_Zeitstrahlitem = index_zeitstrahlitem;

            BuildView(auftragsNummerÄndern);
            // Order types are offered only once program parameters are loaded.
            if (DATEN.Programmparameter != null)
            {
                this.cmbAuftragsart.ItemsSource = DATEN.Programmparameter.Grundeinstellungen.Auftragsarten;
            }

            if (auftrag != null)
            {
                this.txtAuftragsnummer.Text = auftrag.Auftragsnummer;
                // When editing, only the default number entry is filled, and the order's primary
                // type is preselected.
                this.cmbAuftragsart.SelectedItem = auftrag.getPrimärAuftragsart();
            }
            else
            {
                // On create, the first order type is preselected.
                this.cmbAuftragsart.SelectedIndex = 0;
            }

            CheckPsyeudoAufträge();
        }

        /// <summary>
        /// The toolbar label also serves as state. The click handler compares PseudoAuftrag.Text
        /// with constPseudoAuftrag to decide which way to switch, so the two texts must stay
        /// distinct.
        /// </summary>
        private string constPseudoAuftrag = "PSEUDO-Auftrag wählen";
        private string constNormaler = "NORMALEN-Auftrag umstellen";
        private ToolbarItem PseudoAuftrag;

        /// <summary>
        /// Adds the toolbar item only when at least one active pseudo number exists. The numbers
        /// are captured once as an array, and the item's action reuses that array, so later changes
        /// are not offered until the page is built again.
        /// </summary>
        private void CheckPsyeudoAufträge()
        {
            var itms = DATEN.Programmparameter.TIM.TIM_Pseudoaufträge.GetAktivePseudonummern().ToArray();
            if (itms.Any())
            {
                string TextPseudoAuftrag = "";
                // An edited pseudo order starts with the label for switching back to a normal
                // order.
                if (IstEdit() && auftrag.PseudoAuftrag)
                {
                    TextPseudoAuftrag = this.constNormaler;
                }
                else
                {
                    TextPseudoAuftrag = this.constPseudoAuftrag;
                }

                PseudoAuftrag = new ToolbarItem(TextPseudoAuftrag, null, new Action(() =>
                {
                    Konstanten.JoinableTaskFactory.RunAsync(async () =>
                    {
                        // The current label decides the direction: choose a pseudo number, or
                        // return to a normal order.
                        if (PseudoAuftrag.Text == constPseudoAuftrag)
                        {
                            if (itms.Any())
                            {
                                var erg = await this.DisplayActionSheet(Konstanten.Texte.Dialoge_Titel_PseudonummerAuwählen, Konstanten.Texte.Dialoge_Abbruch, null, itms);

                                // Dismissing the sheet or choosing cancel leaves everything
                                // unchanged; only a real selection switches to pseudo.
                                if (erg != null && erg.Any() && erg != Konstanten.Texte.Dialoge_Abbruch)
                                {
                                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        // The chosen number goes into the default entry, which is
                                        // then locked. The free-text switch is turned off and
                                        // disabled, so GetAufNr returns exactly the selected
                                        // number.
                                        txtAuftragsnummer.Text = erg;
                                        txtAuftragsnummer.IsEnabled = false;

                                        Pseudo = true;
                                        AufnrSwitch.IsToggled = false;
                                        AufnrSwitch.IsEnabled = false;
                                        PseudoAuftrag.Text = constNormaler;
                                    });
                                }
                            }
                        }
                        else
                        {
                            // zurück auf einen normalen Auftrag umstellen
                            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                // Switching back clears and unlocks the number, re-enables the
                                // switch, restores the label and focuses the entry for new input.
                                txtAuftragsnummer.Text = string.Empty;
                                txtAuftragsnummer.IsEnabled = true;
                                Pseudo = false;
                                AufnrSwitch.IsToggled = false;
                                AufnrSwitch.IsEnabled = true;
                                PseudoAuftrag.Text = constPseudoAuftrag;
                                txtAuftragsnummer.Focus();
                            });
                        }
                    });
                }), 0);

                // On tablets the item goes into the secondary toolbar menu.
                if (Betriebssystem.IstTablet())
                {
                    PseudoAuftrag.Order = ToolbarItemOrder.Secondary;
                }
                
                ToolbarItems.Add(PseudoAuftrag);
            }

            // Whether or not the toolbar item exists, an edited pseudo order starts locked with
            // Pseudo set, so saving keeps its number unnormalised.
            if (IstEdit() && auftrag.PseudoAuftrag)
            {
                txtAuftragsnummer.IsEnabled = false;
                AufnrSwitch.IsEnabled = false;
                Pseudo = true;
            }
        }

        /// <summary>
        /// Anstatt "1234a5" wird automatisch "1234A5" gesetzt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtAuftragsnummer_Unfocused(object sender, EventArgs e)
        {
            // Shared by both number entries, so the sender decides which one is cleaned. Example:
            // " 1234a5 " becomes "1234A5". Upper-casing is skipped for blank text, but any
            // non-null text is trimmed, so "   " ends up as "".
            var tb = sender as GsEntryBox;

            if (!string.IsNullOrWhiteSpace(tb.Text))
            {
                tb.Text = tb.Text.ToUpper();
            }

            if (tb.Text != null)
            {
                tb.Text = tb.Text.Trim();
            }
        }

        /// <summary>
        /// Checks that a number was entered and locks the inputs. Then, for every known order with
        /// the old internal number, it sets the chosen primary type and applies the new number.
        /// Where that succeeds, it reloads the order and updates the time clock. The page is popped
        /// afterwards whether or not any change succeeded.
        /// </summary>
        private void BtnAuftragÄndern_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                log.Debug("Auftrag ändern");

                // The number comes from whichever entry the switch selects.
                string neueNummer = this.GetAufNr();

                if (string.IsNullOrWhiteSpace(neueNummer))
                {
                    await this.DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORG, Konstanten.Texte.Dialoge_Nachricht_AufNREingeben, Konstanten.Texte.Dialoge_OK);
                }
                else
                {
                    // The inputs stay locked until the work is done and the page has been popped.
                    this.btnAuftragAnlegen.IsEnabled = false;
                    this.cmbAuftragsart.IsEnabled = false;
                    this.txtAuftragsnummer.IsEnabled = false;

                    // The old internal number is captured before the loop, because the loop
                    // replaces this.auftrag.
                    string alteNummer = this.auftrag.AuftragsnummerIntern;

                    using (frmProgress frmp = new frmProgress())
                    {
                        // The progress dialog is shown for the whole loop and disposed when the
                        // using block ends.
                        frmp.Show(Konstanten.Texte.Dialoge_Titel_Bitte_Warten);

                        // This loops over every order object that shares the internal number being
                        // edited, not just the one this page was opened with. The filter compares
                        // with the old number, because this.auftrag gets replaced inside the loop.
                        foreach (DORRENIX_Auftrag auftrag in DATEN.alleAufträge.Where(x => x.AuftragsnummerIntern.Equals(alteNummer)))
                        {
                            // The primary order type is set before the number change is attempted,
                            // so it is applied even if the number is not accepted.
                            auftrag.AddPrimärauftragsart(new DORRENIX_Auftrag_Auftragsart(this.cmbAuftragsart.SelectedItem as DORRENIX_Programmparameter_Auftragsart));

                            if (!Pseudo)
                            {
                                // For a non-pseudo order the entered number is normalised on every
                                // pass of the loop, so each pass gets the same result.
                                neueNummer = JallaTia_Qr_Code_Auftrag.GetKorrekteAuftragsnummer(this.GetAufNr());
                            }

                            // AuftragsnummerÄndern reports whether the new number was applied.
                            // Only then are the pseudo flag, master data and time clock updated.
                            if (auftrag.AuftragsnummerÄndern(neueNummer))
                            {
                                auftrag.PseudoAuftrag = Pseudo;

                                auftrag.StammdatenfelderResetten();

                                // The timesheet is taken from the loop's order before the reload
                                // and set on the reloaded page order, so the recorded times are
                                // carried over.
                                DORRENIX_TIM_Stundenzettel tim = auftrag.TIM_Stundenzettel;

                                // The page's order is given id -1 and replaced by the reloaded
                                // one. The time clock call below receives this reloaded object.
                                this.auftrag.AufId = -1;
                                this.auftrag = await KonstantenUndFunktionen.AuftragNachladenAsync(this.auftrag, frmp);
                                this.auftrag.TIM_Stundenzettel = tim;

                                // wird benötigt wenn der Auftrag mehrmals vorkommt
                                bool jetztImmerÄndern = true;
                                // If the old number appears in more than one time clock entry, the
                                // user chooses between changing all of them and only the current
                                // one. With a single entry, false is passed.
                                if (JallaTia.Klassen.Stechuhr.Stechuhr.Instanz.StechuhrEinträge.Count(x => x.AuftragsnummerIntern == alteNummer) > 1)
                                {
                                    jetztImmerÄndern = await Shell.Current.DisplayAlert(Konstanten.Texte.Dialoge_Titel_Alle_Aufträge_Ändern, string.Empty, "Ja", "Nein, nur den aktuellen");
                                }
                                else
                                {
                                    jetztImmerÄndern = false;
                                }

                                // The stored item index is passed along, so the time clock knows
                                // which entry this page was opened from.
                                JallaTia.Klassen.Stechuhr.Stechuhr.Instanz.AuftragsnummerÄndern(alteNummer, this.auftrag, jetztImmerÄndern, Index_Zeitstrahlitem);
                            }
                        }
                    }

                    // The page is popped first, and the inputs are unlocked after that.
                    await Application.Current.MainPage.Navigation.PopAsync();

                    this.btnAuftragAnlegen.IsEnabled = true;
                    this.cmbAuftragsart.IsEnabled = true;
                    this.txtAuftragsnummer.IsEnabled = true;
                }
            });
        }

        /// <summary>
        /// Requires a number and an activity, locks the inputs, normalises non-pseudo numbers and
        /// rejects numbers that are too short. It then looks for a local order with the same
        /// upper-cased internal number. A local hit is started or stopped directly. Otherwise the
        /// external server may be asked, and failing that a placeholder order is built. Each
        /// successful path pops the page and returns to the time clock screen.
        /// </summary>
        private void BtnAuftragAnlegen_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {
                    log.Debug("BtnAuftragAnlegen_Clicked");

                    string neueNummer = GetAufNr();

                    if (string.IsNullOrWhiteSpace(neueNummer))
                    {
                        log.Information("BtnAuftragAnlegen_Clicked", "keine Auftragsnummer eingegeben");

                        await this.DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORG, Konstanten.Texte.Dialoge_Nachricht_AufNREingeben, Konstanten.Texte.Dialoge_OK);
                    }
                    else
                    {
                        // The activity comes from the free-text entry or the combo, depending on
                        // TätigkeitSwitch.
                        string? Tätigkeit = GetTätigkeit();
                        if (string.IsNullOrWhiteSpace(Tätigkeit))
                        {
                            log.Information("BtnAuftragAnlegen_Clicked", "keine Tätigkeit eingegeben");

                            await this.DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORG, Konstanten.Texte.Dialoge_Nachricht_TätigkeitEingeben, Konstanten.Texte.Dialoge_OK);
                        }
                        else
                        {
                            // The remark is read before locking and is stored as entered,
                            // including null.
                            string TätigkeitBemerkung = this.txtTätitgkeitBeschreibung.Text;

                            this.cmbTätigkeit.IsEnabled = false;
                            this.txtTätitgkeitBeschreibung.IsEnabled = false;

                            this.btnAuftragAnlegen.IsEnabled = false;
                            this.cmbAuftragsart.IsEnabled = false;
                            this.txtAuftragsnummer.IsEnabled = false;

                            // Pseudo numbers skip normalisation and are used exactly as selected.
                            if (!Pseudo)
                            {
                                neueNummer = JallaTia_Qr_Code_Auftrag.GetKorrekteAuftragsnummer(neueNummer);
                            }

                            log.Debug("Auftragsnummer: " + neueNummer);
                            log.Debug("Tätigkeit: " + Tätigkeit);
                            log.Debug("Pseudo-Auftrag: " + Pseudo);

                            // Example: "AB" (length 2) gets the check-number message, while "ABC"
                            // continues. The length is measured after normalisation.
                            if (neueNummer.Length > 2)
                            {
                                // Upper-cased so it compares equal with the upper-cased internal
                                // numbers in the lookup below.
                                neueNummer = neueNummer.ToUpper();

                                log.Information("Suche bereits angelegten Auftrag unter der gleichen Nummer " + neueNummer);

                                // The first local order whose internal number matches, ignoring
                                // case, is used.
                                DORRENIX_Auftrag tmpNeuerAuftrag = DATEN.alleAufträge.Where(x => x.AuftragsnummerIntern.ToUpper() == neueNummer).FirstOrDefault();

                                if (tmpNeuerAuftrag == null)
                                {
                                    log.Information("kein Auftrag gefunden");

                                    // The server is asked only when it is enabled in the program
                                    // parameters and a network is available. Otherwise the flow
                                    // goes straight to manual creation.
                                    if (DATEN.Programmparameter.JallaTiaServerExtern && Netzwerk.IsNetworkConnectionAvailable)
                                    {
                                        log.Information("kontaktiere BÜRO GEORG");

                                        // One token source is shared by the cancellable progress
                                        // dialog and both server calls.
                                        using (var tokenSource = new System.Threading.CancellationTokenSource())
                                        {
                                            using (frmProgress frmp = new frmProgress(tokenSource))
                                            {
                                                frmp.Titel = Konstanten.Texte.Dialoge_Fortschritt_BüroAnfrage;

                                                log.Debug("Anfrage: IstVerbundenAsync");
                                                // Connectivity is checked first, and the order is
                                                // requested only when the server answers.
                                                if (await Konstanten.GeorgRS.IstVerbundenAsync(tokenSource)) // #13922 geänderte Abfrage, zuerst prüfen, ob eine Verbindung verfügbar ist
                                                {
                                                    log.Information("Verbunden = ja");

                                                    tmpNeuerAuftrag = await Konstanten.GeorgRS.Auftragsverwaltung.GetKurzAuftragAsync(neueNummer, tokenSource);

                                                    if (tmpNeuerAuftrag != null)
                                                    {
                                                        // Coordinates from the server are converted to Geogr
                                                        // unless they are already in Geogr. Missing or invalid
                                                        // coordinates are left alone.
                                                        if (tmpNeuerAuftrag.Koordinate != null && tmpNeuerAuftrag.Koordinate.istOKUndKoordinateVorhanden() && tmpNeuerAuftrag.Koordinate.Koordinatensystem != JallaTia.Data.Datenhaltung.Koordinate.KoordSystem.Geogr)
                                                        {
                                                            tmpNeuerAuftrag.Koordinate = tmpNeuerAuftrag.Koordinate.ConvertKoordinate(JallaTia.Data.Datenhaltung.Koordinate.KoordSystem.Geogr);
                                                        }

                                                        log.Information("Auftrag erhalten");

                                                        // The completed-order question is asked only when
                                                        // the configured server version is known and at
                                                        // least the given version.
                                                        if (Konstanten.Einstellung.GEORGVersion != null && Konstanten.Einstellung.GEORGVersion >= new Version(21, 1, 16, 1))
                                                        {
                                                            if (tmpNeuerAuftrag.IstErledigt())
                                                            {
                                                                log.Information("Angefragter Auftrag ist bereits erledigt. Trotzdem fortfahren?");

                                                                // The progress dialog is closed before the question
                                                                // so the question is not hidden behind it.
                                                                frmp.Close();

                                                                bool JaNein = await this.DisplayAlert("", "Der Auftrag " + tmpNeuerAuftrag.Auftragsnummer + " ist bereits abgeschlossen.\n\nTrotzdem fortfahren?", "Ja", "Nein");
                                                                // Declining unlocks every input and returns; the
                                                                // using blocks dispose the dialog and the token
                                                                // source.
                                                                if (JaNein == false)
                                                                {
                                                                    log.Debug("NICHT FORTFAHREN  #1");
                                                                    this.btnAuftragAnlegen.IsEnabled = true;
                                                                    this.cmbAuftragsart.IsEnabled = true;
                                                                    this.txtAuftragsnummer.IsEnabled = true;
                                                                    this.cmbTätigkeit.IsEnabled = true;
                                                                    this.txtTätitgkeitBeschreibung.IsEnabled = true;
                                                                    return;
                                                                }
                                                                log.Debug("Ja, fortfahren  #1");
                                                            }
                                                        }

                                                        // The typed activity and remark are stored on the
                                                        // server order's timesheet before saving.
                                                        tmpNeuerAuftrag.TIM_Stundenzettel.TIM_Tätigkeit = Tätigkeit;
                                                        tmpNeuerAuftrag.TIM_Stundenzettel.TIM_Tätigkeit_Bemerkung = TätigkeitBemerkung;

                                                        // The photos-only box is passed negated, so a
                                                        // checked box hands false to the save call.
                                                        await KonstantenUndFunktionen.NeuerAuftragSpeichernAsync(tmpNeuerAuftrag, true, !this.CheckNurFotos.IsChecked);

                                                        await Shell.Current.Navigation.PopAsync();
                                                        await App.Instanz.ZurückZumStechuhrfenster();
                                                    }
                                                    else
                                                    {
                                                        log.Information("KEIN Auftrag gefunden");

                                                        // The message shows the number as typed, not the
                                                        // normalised one. Answering yes keeps
                                                        // tmpNeuerAuftrag null, so the flow goes on to
                                                        // manual creation.
                                                        bool JaNein = await this.DisplayAlert("", "Der Auftrag " + GetAufNr() + " ist nicht vorhanden.\n\nTrotzdem fortfahren?", "Ja", "Nein");
                                                        if (JaNein == false)
                                                        {
                                                            log.Debug("NICHT FORTFAHREN #2");
                                                            this.btnAuftragAnlegen.IsEnabled = true;
                                                            this.cmbAuftragsart.IsEnabled = true;
                                                            this.txtAuftragsnummer.IsEnabled = true;
                                                            this.cmbTätigkeit.IsEnabled = true;
                                                            this.txtTätitgkeitBeschreibung.IsEnabled = true;
                                                            frmp.Close();
                                                            return;
                                                        }
                                                        else
                                                        {
                                                            log.Debug("Ja, fortfahren  #2");
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // With no connection, the flow falls through to
                                                    // manual creation.
                                                    log.Information("Verbunden = NEIN");
                                                }
                                            }
                                        }
                                    }

                                    // Reached with null when the server was not asked, could not
                                    // be reached, or had no order and the user chose to continue.
                                    if (tmpNeuerAuftrag == null)
                                    {
                                        // Manual creation needs a selected order type; otherwise
                                        // the user is asked to choose one.
                                        if (this.cmbAuftragsart.SelectedIndex >= 0)
                                        {
                                            log.Information("Auftrag wird manuell angelegt " + neueNummer);

                                            DORRENIX_Programmparameter_Auftragsart? p = this.cmbAuftragsart.SelectedItem as DORRENIX_Programmparameter_Auftragsart;

                                            // The placeholder order is built from the pseudo flag,
                                            // the final number and the selected type.
                                            tmpNeuerAuftrag = new DORRENIX_Auftrag(Pseudo, neueNummer, p);
                                            tmpNeuerAuftrag.PseudoAuftrag = Pseudo;

                                            // Placeholder master data: street, city and order info
                                            // get "-", while postcode and surname are set empty.
                                            tmpNeuerAuftrag.Stammdatenfelder[(int)AuftragStammDatenFelder.Straße].Wert = "-";
                                            tmpNeuerAuftrag.Stammdatenfelder[(int)AuftragStammDatenFelder.Ort].Wert = "-";
                                            tmpNeuerAuftrag.Stammdatenfelder[(int)AuftragStammDatenFelder.Plz].Wert = "";
                                            tmpNeuerAuftrag.Stammdatenfelder[(int)AuftragStammDatenFelder.Nachname].Wert = "";
                                            tmpNeuerAuftrag.Stammdatenfelder[(int)AuftragStammDatenFelder.Auftragsinformation].Wert = "-";

                                            tmpNeuerAuftrag.TIM_Stundenzettel.TIM_Tätigkeit = Tätigkeit;
                                            tmpNeuerAuftrag.TIM_Stundenzettel.TIM_Tätigkeit_Bemerkung = TätigkeitBemerkung;

                                            await KonstantenUndFunktionen.NeuerAuftragSpeichernAsync(tmpNeuerAuftrag, true, !this.CheckNurFotos.IsChecked);

                                            await Shell.Current.Navigation.PopAsync();
                                            await App.Instanz.ZurückZumStechuhrfenster();
                                        }
                                        else
                                        {
                                            log.Information("keine Auftragsart ausgewählt");

                                            await this.DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORG, Konstanten.Texte.Dialoge_Nachricht_AuftragsartEingeben, Konstanten.Texte.Dialoge_OK);
                                        }
                                    }
                                }
                                else
                                {
                                    // For a local order, activity, remark and pseudo flag are
                                    // overwritten, and the time clock then starts or stops it.
                                    log.Information("Auftrag bereits angelegt");

                                    tmpNeuerAuftrag.TIM_Stundenzettel.TIM_Tätigkeit = Tätigkeit;
                                    tmpNeuerAuftrag.TIM_Stundenzettel.TIM_Tätigkeit_Bemerkung = TätigkeitBemerkung;
                                    tmpNeuerAuftrag.PseudoAuftrag = Pseudo;

                                    JallaTia.Klassen.Stechuhr.Stechuhr.Instanz.AuftragStartenOderStoppen(tmpNeuerAuftrag);

                                    await Shell.Current.Navigation.PopAsync();
                                    await App.Instanz.ZurückZumStechuhrfenster();
                                }
                            }
                            else
                            {
                                // Numbers of two or fewer characters after normalisation end up
                                // here.
                                await this.DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORG, Konstanten.Texte.Dialoge_Nachricht_AufNrPrüfen, Konstanten.Texte.Dialoge_OK);
                            }

                            // Every path that did not return early unlocks the inputs here,
                            // including successful navigation and the type and length messages.
                            this.btnAuftragAnlegen.IsEnabled = true;
                            this.cmbAuftragsart.IsEnabled = true;
                            this.txtAuftragsnummer.IsEnabled = true;
                            this.cmbTätigkeit.IsEnabled = true;
                            this.txtTätitgkeitBeschreibung.IsEnabled = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);

                    // Any exception is logged and then shown to the user as its full text; the
                    // inputs are enabled again so the user can retry.
                    await this.DisplayAlert("", ex.ToString(), Konstanten.Texte.Dialoge_OK);
                    this.btnAuftragAnlegen.IsEnabled = true;
                    this.cmbAuftragsart.IsEnabled = true;
                    this.txtAuftragsnummer.IsEnabled = true;
                    this.cmbTätigkeit.IsEnabled = true;
                    this.txtTätitgkeitBeschreibung.IsEnabled = true;
                }
            });
        }

        /// <summary>
        /// Returns the free-text entry's text when the switch is toggled, otherwise the default
        /// entry's text. Callers treat null or blank as no number entered.
        /// </summary>
        private string GetAufNr()
        {
            if (AufnrSwitch.IsToggled)
            {
                return txtAuftragsnummerFrei.Text;
            }
            else
            {
                return txtAuftragsnummer.Text;
            }
        }

        /// <summary>
        /// Returns the free text when the switch is toggled, otherwise the selected combo item's
        /// ToString, otherwise null. A null or blank result makes the create handler ask for an
        /// activity. The controls exist only on the create path.
        /// </summary>
        private string? GetTätigkeit()
        {
            string? T = null;
            if (this.TätigkeitSwitch.IsToggled)
            {
                T = txtTätigkeit.Text;
            }
            else
            {
                if (this.cmbTätigkeit.SelectedItem != null)
                {
                    T = this.cmbTätigkeit.SelectedItem.ToString();
                }
            }
            return T;
        }
    }
}
