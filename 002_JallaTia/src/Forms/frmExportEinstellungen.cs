/*
 * Builds and runs the export page for a list of timeline items. When time recording is on, the
 * page offers a crew, a vehicle, an hour format and a travel-time switch; when it is off, it only
 * shows a photo count. Pressing the button saves those choices to DATEN.FreieParameter and can
 * compute driven kilometres and open frmStreckeVerteilen to distribute them. It then checks the
 * server address, WiFi, connection, authentication and, for some server versions, whether the
 * orders exist. The upload runs through ExportV2Async (per-order posts, no transaction) or
 * ExportV3Async (one transaction committed at the end), chosen by the server version; on success
 * the Stechuhr state and all orders go to the Papierkorb. WiFi is switched on while the page
 * exists and switched off again on Disappearing if it was off before.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JallaTia.CompilerErweiterung;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung;
using DORRENIX_Freieparameter = JallaTia.Data.Datenhaltung.DORRENIX_Freieparameter;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenhaltung.JsonDB;
using JallaTia.Data.Datenrücktransport;
using JallaTia.Forms.Controls;
using JallaTia.Klassen.Stechuhr;
using JallaTia.Manager;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Funktionen;
using static IXRITRA.XF.Funktionen.Netzwerk;
using Plugin.Fingerprint.Abstractions;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JallaTia.Forms
{
    /// <summary>
    /// All flags below are instance fields, so every new page instance starts with fresh once-only
    /// guards for the kilometre calculation and the distribution check on Appearing.
    /// </summary>
    internal class frmExportEinstellungen : Controls.GsDORRENIXContentPage
    {
        /// <summary>
        /// The four combinations of hours as a sum or as clock times, with or without travel time.
        /// The value is persisted as an int under ArtDerStundeneingabe, so the member order (0 to
        /// 3) defines the meaning of stored values, and reordering members changes how saved
        /// settings are read back.
        /// </summary>
        private enum eArtDerStundenübergabe
        {
            ArbeitszeitSummeOhneFahrzeit,
            ArbeitszeitSummeMitFahrzeit,
            ArbeitszeitUhrzeitenOhneFahrzeit,
            ArbeitszeitUhrzeitenMitFahrzeit,
        }

        /// <summary>
        /// Serilog logger with this class as source context; every step of the export is logged
        /// through it.
        /// </summary>
        private readonly ILogger log;
        /// <summary>
        /// Besides selecting the group leader, this combo is temporarily switched to the employee
        /// templates by the toolbar item, and CmbSchablonen_Unfocused switches it back.
        /// </summary>
        private GsComboxBox cmbMitarbeiter1;
        private GsComboxBox cmbMitarbeiter2;
        private GsComboxBox cmbMitarbeiter3;
        private GsComboxBox cmbMitarbeiter4;
        private GsComboxBox cmbMitarbeiter5;
        private GsComboxBox cmbFahrzeuge;
        /// <summary>
        /// Together with checkZeitenAlsUhrzeiten this forms a pair that
        /// CheckZeitenAlsUhrzeiten_Toggled keeps opposite, so exactly one hour format is on.
        /// </summary>
        private GsSwitch checkZeitenAlsStundensumme;
        private GsSwitch checkZeitenAlsUhrzeiten;
        /// <summary>
        /// When on, the export computes driven kilometres, requires them to be distributed per
        /// order and adds a travel-time share to each order.
        /// </summary>
        private GsSwitch checkFahrtenÜbertragen;
        private GsFloatingActionButtonExtended btnExport;
        /// <summary>
        /// Loaded from FreieParameter while the time-export UI is built, recomputed from the
        /// switches by EinstellungenSpeichern, and read by both export methods to decide how hours
        /// and travel time are filled in.
        /// </summary>
        private eArtDerStundenübergabe ArtDerStundeneingabe;
        /// <summary>
        /// Shared ItemsSource of all five employee combos: the configured users plus one extra "no
        /// selection" entry with an empty login at the end.
        /// </summary>
        private List<DORRENIX_Programmparameter_GEORG_Benutzer> lstGEORGBenutzer;
        /// <summary>
        /// The caller's timeline items; several items may belong to the same order (same
        /// AuftragsnummerIntern), which is why the export code uses Distinct counts, the activity
        /// fallback and the uploaded-photo set.
        /// </summary>
        private List<ZeitstrahlItem> lstAufträge;
        /// <summary>
        /// Once-only guard for BerechneGefahreneKmAsync, so repeated export attempts on the same
        /// page do not recompute the kilometres.
        /// </summary>
        private bool GefahreneKmBerechnet = false;
        /// <summary>
        /// False when the Stechuhr runs without time recording; then only photos are exported and
        /// the crew and hour settings are neither shown nor saved.
        /// </summary>
        private bool ZeitenExportieren = true;
        /// <summary>
        /// True when WiFi was off before this page switched it on, so Disappearing can restore the
        /// previous state.
        /// </summary>
        private bool WifiWiederBeenden;
        /// <summary>
        /// Guards the kilometre plausibility check in FrmExportEinstellungen_Appearing so it runs
        /// at most once per page instance.
        /// </summary>
        private bool frmStreckeVerteilenNavigated;

        public frmExportEinstellungen(List<ZeitstrahlItem> lstAufträge)
        {
            log = Log.ForContext<frmExportEinstellungen>();
            this.lstAufträge = lstAufträge;

            log.Debug("frmAufträgeExportieren");

            // Decided once here; it picks the UI builder below and the branches taken throughout
            // the export.
            ZeitenExportieren = !Klassen.Stechuhr.Stechuhr.Instanz.IstModusOhneZeiterfassung();
            log.Debug($"ZeitenExportieren {ZeitenExportieren}");

            // The previous WiFi state must be read before SetWifiEnabled(true), otherwise
            // Disappearing could not tell whether to switch WiFi off again.
            WifiWiederBeenden = !WIFI.IsWifiEnabled;
            WIFI.SetWifiEnabled(true);

            Disappearing += FrmExportEinstellungen_Disappearing;

            if (ZeitenExportieren)
            {
                // Drops seconds so later durations are whole minutes. For example, 08:14:59 to
                // 09:15:01 is 1:00:02 untruncated but becomes 08:14 to 09:15, which is 1:01. The
                // items are changed in place, so the caller sees the truncated times too.
                foreach (ZeitstrahlItem t in lstAufträge)
                {
                    t.StartZeit = new TimeSpan(t.StartZeit.Hours, t.StartZeit.Minutes, 0);
                    t.StopZeit = new TimeSpan(t.StopZeit.Hours, t.StopZeit.Minutes, 0);
                }
            }

            Appearing += FrmExportEinstellungen_Appearing;

            if (ZeitenExportieren)
            {
                // Only offered in time mode. The lambda runs on click, after the constructor has
                // created cmbMitarbeiter1. It swaps the combo to the template list, focuses it so
                // the user can pick, and attaches CmbSchablonen_Unfocused to apply the chosen
                // template when focus leaves.
                ToolbarItems.Add(new ToolbarItem(Konstanten.Texte.TBI_Mitarbeiterschablone, Konstanten.Icons.Mitarbeiter.Farbig, () =>
                {
                    log.Debug("ToolbarClick->Mitarbeiterschablone");
                    this.cmbMitarbeiter1.ItemsSource = JallaTia.Data.DATEN.Programmparameter.TIM.TIM_Mitarbeiter_Schablonen;
                    this.cmbMitarbeiter1.Focus();
                    this.cmbMitarbeiter1.Unfocused += CmbSchablonen_Unfocused;
                }, ToolbarItemOrder.Secondary));
            }

            // The combos must exist before the UI builders bind ItemsSource and restore
            // selections.
            cmbMitarbeiter1 = new GsComboxBox();
            cmbMitarbeiter2 = new GsComboxBox();
            cmbMitarbeiter3 = new GsComboxBox();
            cmbMitarbeiter4 = new GsComboxBox();
            cmbMitarbeiter5 = new GsComboxBox();
            cmbFahrzeuge = new GsComboxBox();

            Title = Konstanten.Texte.Titel_Export;

            var rootView = new StackLayout();

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            rootView.Children.Add(scrollView);

            var pnlContent = new StackLayout();

            scrollView.Content = pnlContent;

            // Created before either UI builder runs because both change its text or state;
            // CheckFahrtenÜbertragen_Toggled also writes its Text.
            btnExport = new GsFloatingActionButtonExtended(Konstanten.Icons.Exportieren.Hell, Konstanten.Texte.Beschriftung_ExportStarten, Color.White, Konstanten.Farben.PrimaryColor, Konstanten.Farben.DetailColorDark)
            {
                Padding = new Thickness(8),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
            };
            btnExport.Clicked += BtnExport_Clicked;
            rootView.Children.Add(btnExport);

            if (ZeitenExportieren)
                ErstelleBenutzeroberflächeZeitenExport(pnlContent);
            else
                ErstelleBenutzerOberflächeNurFotos(pnlContent);

            // The whole layout, the scrolling content plus the button below it, is wrapped in the
            // paper background.
            Content = GsDORRENIXPapierHintergrund.Erstellen(rootView, false);
        }

        private void ErstelleBenutzerOberflächeNurFotos(StackLayout pnlContent)
        {
            GsLabel lbl = new GsLabel(NamedSize.Title)
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "GEORG toGo Foto-Export"
            };
            pnlContent.Children.Add(lbl);

            // The same variable is reused for the subtitle that shows the photo count.
            lbl = new GsLabel(NamedSize.Subtitle);

            // Counts only orders that have photos. For example, three items with 2, 0 and 5 photos
            // give anzAufträge 2 and anzFotos 7.
            int anzAufträge = 0;
            int anzFotos = 0;
            foreach (ZeitstrahlItem ztr in lstAufträge)
            {
                int anzF = ztr.GetAuftrag().GetAnzahlFotos();
                if (anzF > 0)
                {
                    anzAufträge++;
                    anzFotos += anzF;
                }
            }

            // Text is chosen by the number of timeline items, while the count in the multi-item
            // text is anzAufträge, the number of items that have photos.
            if (lstAufträge.Count == 1)
            {
                if (anzFotos == 1)
                    lbl.Text = $"Sie exportieren insgesamt {anzFotos} Foto.";
                else
                    lbl.Text = $"Sie exportieren insgesamt {anzFotos} Fotos.";

            }
            else
            {
                if (anzFotos == 1)
                    lbl.Text = $"Sie exportieren insgesamt {anzFotos} Foto aus {anzAufträge} Aufträge";
                else
                    lbl.Text = $"Sie exportieren insgesamt {anzFotos} Fotos aus {anzAufträge} Aufträge";
            }

            pnlContent.Children.Add(lbl);

            btnExport.Text = Konstanten.Texte.Beschriftung_FotosÜbertragen;
            btnExport.HeightRequest *= 2;
            // With zero photos there is nothing to send, so the button stays disabled.
            btnExport.IsEnabled = anzFotos > 0;
        }

        private void ErstelleBenutzeroberflächeZeitenExport(StackLayout pnlContent)
        {
            // A new list is filled so the extra "no selection" entry is added only here and not to
            // DATEN.Programmparameter.GEORGBenutzer.
            lstGEORGBenutzer = new List<DORRENIX_Programmparameter_GEORG_Benutzer>();
            lstGEORGBenutzer.AddRange(DATEN.Programmparameter.GEORGBenutzer);
            lstGEORGBenutzer.Add(new DORRENIX_Programmparameter_GEORG_Benutzer() { Login = string.Empty, Echtername = Konstanten.Texte.Keine_Auswahl });

            // The same list instance backs all five combos, which lets SelectId match the same
            // keys in each.
            cmbMitarbeiter1.ItemsSource = lstGEORGBenutzer;
            cmbMitarbeiter2.ItemsSource = lstGEORGBenutzer;
            cmbMitarbeiter3.ItemsSource = lstGEORGBenutzer;
            cmbMitarbeiter4.ItemsSource = lstGEORGBenutzer;
            cmbMitarbeiter5.ItemsSource = lstGEORGBenutzer;

            cmbFahrzeuge.ItemsSource = DATEN.Programmparameter.TIM.TIM_Fahrzeuge;

            // The first combo is labelled as group leader and the next four as employees 1 to 4;
            // the saved parameters name them Mitarbeiter1 to Mitarbeiter5.
            pnlContent.Children.Add(new ctrlTextEintrag(null, Konstanten.Texte.Beschriftung_Gruppenleiter, cmbMitarbeiter1));
            pnlContent.Children.Add(new ctrlTextEintrag(null, Konstanten.Texte.Beschriftung_Mitarbeiter + " 1", cmbMitarbeiter2));
            pnlContent.Children.Add(new ctrlTextEintrag(null, Konstanten.Texte.Beschriftung_Mitarbeiter + " 2", cmbMitarbeiter3));
            pnlContent.Children.Add(new ctrlTextEintrag(null, Konstanten.Texte.Beschriftung_Mitarbeiter + " 3", cmbMitarbeiter4));
            pnlContent.Children.Add(new ctrlTextEintrag(null, Konstanten.Texte.Beschriftung_Mitarbeiter + " 4", cmbMitarbeiter5));
            pnlContent.Children.Add(new ctrlTextEintrag(null, Konstanten.Texte.Beschriftung_Fahrzeug, cmbFahrzeuge));

            StackLayout stackLayout = new StackLayout();
            stackLayout.Orientation = StackOrientation.Horizontal;
            StackLayout ctrl = new StackLayout();
            ctrl.Orientation = StackOrientation.Horizontal;
            // Handlers are attached before the switch below sets the saved mode, so those
            // assignments already run the mutual exclusion and the button-text update.
            checkZeitenAlsStundensumme = new GsSwitch() { IsToggled = true };
            checkZeitenAlsStundensumme.Toggled += CheckZeitenAlsUhrzeiten_Toggled;
            checkZeitenAlsUhrzeiten = new GsSwitch() { IsToggled = false, Margin = new Thickness(20, 0, 0, 0) };
            checkZeitenAlsUhrzeiten.Toggled += CheckZeitenAlsUhrzeiten_Toggled;
            checkFahrtenÜbertragen = new GsSwitch() { IsToggled = true };
            checkFahrtenÜbertragen.Toggled += CheckFahrtenÜbertragen_Toggled;

            ctrl.Children.Add(checkZeitenAlsStundensumme);
            ctrl.Children.Add(new GsLabel() { Text = Konstanten.Texte.Beschriftung_Summe });
            ctrl.Children.Add(checkZeitenAlsUhrzeiten);
            ctrl.Children.Add(new GsLabel() { Text = Konstanten.Texte.Beschriftung_Uhrzeiten });

            stackLayout.Children.Add(ctrl);

            pnlContent.Children.Add(new ctrlTextEintrag(null, Konstanten.Texte.Beschriftung_ArbeitszeitAls, stackLayout));

            StackLayout pnlFahrtenÜbertragen = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            pnlFahrtenÜbertragen.Children.Add(checkFahrtenÜbertragen);
            pnlFahrtenÜbertragen.Children.Add(new GsLabel() { Text = Konstanten.Texte.Beschriftung_FahrzeitenBerechnenUndÜbertragen });
            var ctrlFahrtenUebertragen = new ctrlTextEintrag(null, Konstanten.Texte.Beschriftung_FahrtenÜbertragung, pnlFahrtenÜbertragen);
            pnlContent.Children.Add(ctrlFahrtenUebertragen);

            // Reads the stored int and casts it back to the enum. If nothing is stored,
            // UhrzeitenMitFahrzeit is used; an int outside 0 to 3 reaches the default branch.
            ArtDerStundeneingabe = (eArtDerStundenübergabe)DATEN.FreieParameter.GetWert(DORRENIX_Freieparameter.eSchalter.ArtDerStundeneingabe, (int)eArtDerStundenübergabe.ArbeitszeitUhrzeitenMitFahrzeit);

            switch (ArtDerStundeneingabe)
            {
                case eArtDerStundenübergabe.ArbeitszeitSummeMitFahrzeit:
                    checkFahrtenÜbertragen.IsToggled = true;
                    checkZeitenAlsStundensumme.IsToggled = true;
                    checkZeitenAlsUhrzeiten.IsToggled = false;
                    break;
                case eArtDerStundenübergabe.ArbeitszeitSummeOhneFahrzeit:
                    checkFahrtenÜbertragen.IsToggled = false;
                    checkZeitenAlsStundensumme.IsToggled = true;
                    checkZeitenAlsUhrzeiten.IsToggled = false;
                    break;
                case eArtDerStundenübergabe.ArbeitszeitUhrzeitenMitFahrzeit:
                    checkFahrtenÜbertragen.IsToggled = true;
                    checkZeitenAlsStundensumme.IsToggled = false;
                    checkZeitenAlsUhrzeiten.IsToggled = true;
                    break;
                case eArtDerStundenübergabe.ArbeitszeitUhrzeitenOhneFahrzeit:
                    checkFahrtenÜbertragen.IsToggled = false;
                    checkZeitenAlsStundensumme.IsToggled = false;
                    checkZeitenAlsUhrzeiten.IsToggled = true;
                    break;
                // Unknown stored values fall back to sum with travel time, which differs from the
                // GetWert default used only when no value is stored.
                default:
                    checkFahrtenÜbertragen.IsToggled = true;
                    checkZeitenAlsStundensumme.IsToggled = true;
                    checkZeitenAlsUhrzeiten.IsToggled = false;
                    break;
            }

            // Without a day start there are no kilometres to distribute, so the travel option is
            // hidden; the switch keeps whatever value the switch statement above gave it.
            if (Klassen.Stechuhr.Stechuhr.Instanz.OhneTagesStart)
                ctrlFahrtenUebertragen.IsVisible = false;
            else ctrlFahrtenUebertragen.IsVisible = true;

            // Restores the last crew and vehicle. A blank key clears a combo, and a key missing
            // from the list leaves the combo as it was.
            SelectId(cmbMitarbeiter1, DATEN.FreieParameter.GetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Mitarbeiter1, string.Empty));
            SelectId(cmbMitarbeiter2, DATEN.FreieParameter.GetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Mitarbeiter2, string.Empty));
            SelectId(cmbMitarbeiter3, DATEN.FreieParameter.GetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Mitarbeiter3, string.Empty));
            SelectId(cmbMitarbeiter4, DATEN.FreieParameter.GetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Mitarbeiter4, string.Empty));
            SelectId(cmbMitarbeiter5, DATEN.FreieParameter.GetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Mitarbeiter5, string.Empty));
            SelectId(cmbFahrzeuge, DATEN.FreieParameter.GetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Fahrzeug, string.Empty));

            // Assignments above that do not change a switch's value may not raise Toggled, so the
            // button text is synced once explicitly.
            CheckFahrtenÜbertragen_Toggled();
        }

        /// <summary>
        /// Event adapter so the same text logic can also be called directly without event
        /// arguments.
        /// </summary>
        private void CheckFahrtenÜbertragen_Toggled(object sender, ToggledEventArgs e) => CheckFahrtenÜbertragen_Toggled();

        /// <summary>
        /// With travel transfer on, pressing the button first leads into the distribution dialog,
        /// so the button reads "continue"; otherwise it starts the export directly.
        /// </summary>
        private void CheckFahrtenÜbertragen_Toggled()
        {
            if (checkFahrtenÜbertragen.IsToggled)
            {
                btnExport.Text = Konstanten.Texte.Beschriftung_ExportWeiter;
            }
            else
            {
                btnExport.Text = Konstanten.Texte.Beschriftung_ExportStarten;
            }
        }

        private void FrmExportEinstellungen_Appearing(object sender, EventArgs e)
        {
            log.Debug("FrmExportEinstellungen_Appearing");
            log.Debug($"frmStreckeVerteilenNavigated:{frmStreckeVerteilenNavigated}");

            // The flag is set before any await, so later Appearing events skip this check, for
            // example when the page shows again after the distribution dialog.
            if (!frmStreckeVerteilenNavigated)
            {
                frmStreckeVerteilenNavigated = true;
                double GesamtKM = Klassen.Stechuhr.Stechuhr.Instanz.ZuverteilendeKM;
                double VerteilteKm = Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.Sum(x => x.Value);
                // Relative deviation between the total kilometres and the sum of all distributed
                // kilometres. For example, 100 total and 40 distributed gives 1 − 2.5 = −1.5,
                // flipped to 1.5, which triggers. 100 and 80 gives 0.25, which does not. With 0
                // distributed and a positive total the division yields infinity and triggers; 0
                // and 0 gives NaN, which fails both comparisons and does not trigger.
                double fak = 1 - GesamtKM / VerteilteKm;
                if (fak < 0)
                    fak *= -1;

                // The threshold in code is 0.5, a deviation of more than half the distributed
                // value.
                if (fak > 0.5)
                {
                    log.Information($"Differenz von Gesamt KM {GesamtKM} zu verteiliteKM {VerteilteKm} ist größer 5% {fak}.");

                    // Runs through the JoinableTaskFactory so the alert can be awaited; the
                    // handler returns without waiting, and the correction dialog's result is
                    // discarded.
                    Konstanten.JoinableTaskFactory.RunAsync(async () =>
                    {

                        await DisplayAlert(Konstanten.Texte.Dialoge_Titel_EingabePrüfen, string.Format(Konstanten.Texte.Dialoge_Nachricht_KMNichtVerteilt, GesamtKM.ToString(), VerteilteKm.ToString()), Konstanten.Texte.Dialoge_OK);
                        _ = await KMKorrigierenAsync();
                    });

                }
            }
        }

        /// <summary>
        /// The task is started without being awaited. The button is disabled while the export runs
        /// so a second tap cannot start another export, and it is enabled again once
        /// ExportStundenZettelAsync returns.
        /// </summary>
        private void BtnExport_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                this.log.Debug("BtnExport_Clicked");

                var btn = (GsFloatingActionButtonExtended)sender;

                btn.IsEnabled = false;
                await ExportStundenZettelAsync();
                btn.IsEnabled = true;

            });
        }

        /// <summary>
        /// Only switches WiFi off if it was off when the page was created; a user who already had
        /// WiFi on keeps it on.
        /// </summary>
        private void FrmExportEinstellungen_Disappearing(object sender, EventArgs e)
        {
            log.Debug("FrmExportEinstellungen_Disappearing");
            if (WifiWiederBeenden == true)
                WIFI.SetWifiEnabled(false);
        }


        /// <summary>
        /// Computes driven kilometres at most once per page instance. Without a day start nothing
        /// is computed, but the flag is still set so later calls return immediately.
        /// </summary>
        private async Task BerechneGefahreneKmAsync()
        {
            log.Debug("BerechneGefahreneKm");
            if (!GefahreneKmBerechnet)
            {
                if (!Klassen.Stechuhr.Stechuhr.Instanz.OhneTagesStart)
                {
                    await Klassen.Stechuhr.Stechuhr.Instanz.BerechneGefahreneKilometerAsync();
                }
                GefahreneKmBerechnet = true;
            }
        }

        /// <summary>
        /// Shared by both format switches. It sets the other switch to the opposite of the sender,
        /// so turning one on turns the other off and vice versa.
        /// </summary>
        private void CheckZeitenAlsUhrzeiten_Toggled(object sender, ToggledEventArgs e)
        {
            log.Debug("CheckZeitenAlsUhrzeiten_Toggled");
            if (sender == checkZeitenAlsStundensumme)
                checkZeitenAlsUhrzeiten.IsToggled = !checkZeitenAlsStundensumme.IsToggled;
            else
                checkZeitenAlsStundensumme.IsToggled = !checkZeitenAlsUhrzeiten.IsToggled;
            log.Debug($"checkZeitenAlsUhrzeiten.IsToggled={checkZeitenAlsUhrzeiten.IsToggled}");
            log.Debug($"checkZeitenAlsStundensumme.IsToggled={checkZeitenAlsStundensumme.IsToggled}");
        }

        /// <summary>
        /// Persists the crew, the vehicle and the hour mode. It must run before the export methods,
        /// because they read ArtDerStundeneingabe.
        /// </summary>
        private void EinstellungenSpeichern()
        {
            log.Debug("EinstellungenSpeichern");
            // Stores the primary key of each selection, or an empty string when nothing is
            // selected; the selected item is cast to iDORRENIXPrimärschlüssel, so every entry in
            // the combo must implement it.
            DATEN.FreieParameter.SetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Mitarbeiter1, cmbMitarbeiter1.SelectedIndex >= 0 ? ((iDORRENIXPrimärschlüssel)this.cmbMitarbeiter1.SelectedItem).Primärschlüssel : string.Empty);
            DATEN.FreieParameter.SetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Mitarbeiter2, cmbMitarbeiter2.SelectedIndex >= 0 ? ((iDORRENIXPrimärschlüssel)this.cmbMitarbeiter2.SelectedItem).Primärschlüssel : string.Empty);
            DATEN.FreieParameter.SetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Mitarbeiter3, cmbMitarbeiter3.SelectedIndex >= 0 ? ((iDORRENIXPrimärschlüssel)this.cmbMitarbeiter3.SelectedItem).Primärschlüssel : string.Empty);
            DATEN.FreieParameter.SetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Mitarbeiter4, cmbMitarbeiter4.SelectedIndex >= 0 ? ((iDORRENIXPrimärschlüssel)this.cmbMitarbeiter4.SelectedItem).Primärschlüssel : string.Empty);
            DATEN.FreieParameter.SetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Mitarbeiter5, cmbMitarbeiter5.SelectedIndex >= 0 ? ((iDORRENIXPrimärschlüssel)this.cmbMitarbeiter5.SelectedItem).Primärschlüssel : string.Empty);
            DATEN.FreieParameter.SetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Fahrzeug, cmbFahrzeuge.SelectedIndex >= 0 ? ((iDORRENIXPrimärschlüssel)this.cmbFahrzeuge.SelectedItem).Primärschlüssel : string.Empty);

            // Mapping: sum and travel on gives SummeMitFahrzeit, sum and travel off gives
            // SummeOhneFahrzeit, and likewise with clock times. Because the two format switches
            // are kept opposite, only the sum switch needs checking.
            if (checkZeitenAlsStundensumme.IsToggled)
            {
                if (checkFahrtenÜbertragen.IsToggled)
                    ArtDerStundeneingabe = eArtDerStundenübergabe.ArbeitszeitSummeMitFahrzeit;
                else
                    ArtDerStundeneingabe = eArtDerStundenübergabe.ArbeitszeitSummeOhneFahrzeit;
            }
            else
            {
                if (checkFahrtenÜbertragen.IsToggled)
                    ArtDerStundeneingabe = eArtDerStundenübergabe.ArbeitszeitUhrzeitenMitFahrzeit;
                else
                    ArtDerStundeneingabe = eArtDerStundenübergabe.ArbeitszeitUhrzeitenOhneFahrzeit;
            }

            DATEN.FreieParameter.SetWert(DORRENIX_Freieparameter.eSchalter.ArtDerStundeneingabe, (int)ArtDerStundeneingabe);
        }

        /// <summary>
        /// Main export flow: saves settings, handles kilometre distribution, checks preconditions
        /// one by one and returns with a message at the first failure, then picks the V2 or V3
        /// upload by server version and cleans up local data on success. The progress form is
        /// disposed when the method ends.
        /// </summary>
        private async Task ExportStundenZettelAsync()
        {
            log.Debug("Start Export");
            using frmProgress frmP = new frmProgress();

            // Only time mode has crew and format controls; in photo-only mode they were never
            // built.
            if (ZeitenExportieren)
                EinstellungenSpeichern();

            bool BerechnungKMgestartet = false;

            if (ZeitenExportieren)
            {
                // Remembers whether travel data is part of this export, since both the later check
                // and the upload methods depend on it.
                BerechnungKMgestartet = checkFahrtenÜbertragen.IsToggled;

                if (BerechnungKMgestartet)
                {
                    // Kilometres must exist before the distribution dialog can split them; if the
                    // user leaves that dialog without confirming, the export stops here.
                    await BerechneGefahreneKmAsync();
                    //Nur wenn der Nutzer im Anschluss die Kilometer verteilt kann es funktionieren.
                    if (!await StreckeVerteilenAsync()) return;
                }
            }

            // Checked after the distribution step, so an empty list still passes through the
            // dialog first in time mode with travel on.
            if (lstAufträge.Count == 0)
            {
                log.Information("Keine Aufträge zum exportieren vorhanden");
                log.Debug("Export-nach-GEORG, keine Aufträge zum exportieren vorhanden");
                await DisplayAlert(string.Empty, Konstanten.Texte.Dialoge_Nachricht_KeineAufträge, Konstanten.Texte.Dialoge_OK);
                return;
            }

            // Second check after distribution: every order to export must have a non-zero
            // kilometre share. BerechneGefahreneKmAsync is a no-op here because its guard was set
            // above.
            if (ZeitenExportieren && !Klassen.Stechuhr.Stechuhr.Instanz.OhneTagesStart && BerechnungKMgestartet)
            {
                await BerechneGefahreneKmAsync();

                foreach (ZeitstrahlItem t in lstAufträge)
                {
                    // Looks up the stored order for the timeline item by its internal number;
                    // kilometres are keyed by Auftragsnummer, not by the internal number.
                    DORRENIX_Auftrag aNr = DATEN.alleAufträge.FirstOrDefault(x => x.AuftragsnummerIntern == t.AuftragsnummerIntern);

                    int i = 0;
                    // TryGetValue leaves i at 0 when the key is missing, so a missing entry and an
                    // entry of 0 km are both treated as not distributed.
                    Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.TryGetValue(aNr.Auftragsnummer, out i);
                    if (i == 0)
                    {
                        log.Information(Konstanten.Texte.Dialoge_Nachricht_KMPrüfen);
                        await DisplayAlert(string.Empty, Konstanten.Texte.Dialoge_Nachricht_KMPrüfen, Konstanten.Texte.Dialoge_OK);
                        // After the user redistributes, the method returns without exporting, so
                        // the export has to be started again.
                        _ = await StreckeVerteilenAsync();
                        return;
                    }
                }
            }

            // From here on all checks and the upload are inside the try, so exceptions are shown
            // to the user instead of escaping.
            frmP.Titel = Konstanten.Texte.Dialoge_Fortschritt_Export;

            int anzAufträge = 0;

            try
            {
                // In time mode at least one employee must be stored in the free parameters before
                // anything is sent.
                if (!DATEN.FreieParameter.Mitarbeiter.Any() && ZeitenExportieren)
                {
                    log.Information("Export-nach-GEORG, keine Mitarbeiter ausgewählt");
                    log.Debug("Export-nach-GEORG, keine Mitarbeiter ausgewählt");
                    frmP.Close();
                    await DisplayAlert(string.Empty, Konstanten.Texte.Dialoge_Nachricht_ErstMitarbeiterWählen, Konstanten.Texte.Dialoge_OK);
                    return;
                }


                string serverAdresse = string.Empty;
                //Startpunkt Export
                serverAdresse = Konstanten.Einstellung.JallaTiaServer;
                // An empty server address means the app has no server configuration, so the user
                // is asked to scan the QR code again.
                if (serverAdresse == string.Empty)
                {
                    await DisplayAlert(string.Empty, Konstanten.Texte.Dialoge_Nachricht_QRCodeNeuScannenFürExport, Konstanten.Texte.Dialoge_OK);
                    return;
                }

                // An address containing "/jallatia" leads to a message asking to update the server
                // side before exporting.
                if (serverAdresse.Contains("/jallatia"))
                {
                    await DisplayAlert(string.Empty, Konstanten.Texte.Dialoge_Nachricht_RSUpdatenFürExport, Konstanten.Texte.Dialoge_OK);
                    return;
                }

                // Outside WiFi the user is warned but may still export by choosing the export
                // button in the dialog.
                if (!KonstantenUndFunktionen.ImWifi())
                {
                    if (!await DisplayAlert(Konstanten.Texte.Dialoge_Titel_KeinWLAN, Konstanten.Texte.Dialoge_Nachricht_WLANAktivierenEmpfelung, Konstanten.Texte.Dialoge_Exportieren, Konstanten.Texte.Dialoge_Abbruch))
                        return;
                }

                frmP.Titel = Konstanten.Texte.Dialoge_Fortschritt_WartenVerbinde;
                // Connectivity is checked before authentication so a network failure gets its own
                // message.
                if (!await Konstanten.GeorgRS.IstVerbundenAsync())
                {
                    log.Information("Export-nach-GEORG, PING = (FALSE)");
                    log.Debug("Export-nach-GEORG, PING = (FALSE)");
                    frmP.Close();
                    await DisplayAlert(string.Empty, Konstanten.Texte.Dialoge_Nachricht_KeineServerVerbindungNetzwerkUndVersion, Konstanten.Texte.Dialoge_OK);
                    return;
                }


                frmP.Titel = Konstanten.Texte.Dialoge_Fortschritt_RechtePrüfen;
                if (!await Konstanten.GeorgRS.IstAuthentifiziertAsync())
                {
                    log.Information("Export-nach-GEORG, IstAuthentifiziertAsync = (FALSE)");
                    log.Debug("Export-nach-GEORG, IstAuthentifiziertAsync = (FALSE)");
                    await DisplayAlert(string.Empty, Konstanten.Texte.Dialoge_Nachricht_AppNichtAutentifiziert, Konstanten.Texte.Dialoge_OK);
                    return;
                }

                // Collects order problems from the version-specific checks; any text in it stops
                // the export below.
                StringBuilder sbError = new StringBuilder();

                if (Konstanten.Einstellung.GEORGVersion != null)
                {
                    //Prüfung ob Version negative Rückmeldung bietet
                    if (Konstanten.Einstellung.GEORGVersion >= new Version(21, 1, 16, 1))
                    {
                        List<string> lstGefunden = new List<string>();
                        List<string> lstGefundenErledigt = new List<string>();
                        foreach (ZeitstrahlItem aNr in lstAufträge)
                        {
                            DORRENIX_Auftrag t = null;

                            try
                            {
                                // Pseudo orders are skipped with continue, which also skips the
                                // reporting below, so they never appear as missing.
                                if (aNr.GetAuftrag().PseudoAuftrag)
                                    continue;

                                // Any exception from the lookup is swallowed and leaves t null, so
                                // a failed request is reported the same way as a missing order.
                                t = await Konstanten.GeorgRS.Auftragsverwaltung.GetKurzAuftragAsync(aNr.AuftragsnummerIntern);
                            }
                            catch
                            {
                            }

                            if (t == null)
                                lstGefunden.Add(aNr.Text);
                            else if (t.IstErledigt())
                                lstGefundenErledigt.Add(aNr.Text);
                        }

                        if (lstGefunden.Count > 0 || lstGefundenErledigt.Count > 0)
                        {
                            string meldung = Konstanten.Texte.Dialoge_Nachricht_AuftragsnummernPrüfen(lstGefunden.ToArray(), lstGefundenErledigt.ToArray());
                            log.Information(meldung);
                            sbError.Append(meldung);
                        }
                        lstGefunden = null;
                        lstGefundenErledigt = null;
                    }
                    else if (Konstanten.Einstellung.GEORGVersion >= new Version(19, 2, 20, 1))
                    {
                        //nicht alle Aufträge prüfen, sondern alle eindeutigen Nummern
                        string[] arrAufträge = lstAufträge.Select(x => x.AuftragsnummerIntern).Distinct().ToArray();
                        frmP.Titel = Konstanten.Texte.Dialoge_Fortschritt_ÜberprüfeAufträge;
                        Dictionary<string, int> dictAuftraege = await Konstanten.GeorgRS.Auftragsverwaltung.GetAuftragExistAsync(arrAufträge);
                        if (dictAuftraege.Where(x => x.Value == 0).Any())
                        {
                            string meldung = Konstanten.Texte.Dialoge_Nachricht_AuftragsnummernPrüfen(dictAuftraege.Where(x => x.Value == 0).Select(x => x.Key).ToArray(), null);
                            log.Information(meldung);
                            sbError.Append(meldung);
                        }
                    }
                }

                // Any missing or completed order blocks the whole export, so the server never
                // receives a partial set caused by bad numbers.
                if (sbError.Length > 0)
                {
                    await DisplayAlert(string.Empty, sbError.ToString(), Konstanten.Texte.Dialoge_OK);
                    return;
                }

                // Disables the whole page for the upload so the user cannot change settings while
                // it runs.
                IsEnabled = false;

                if (lstAufträge.Any())
                {
                    double zuverteilendeKM = 0;
                    double Fahrzeit = 0;

                    if (ZeitenExportieren)
                    {
                        // Total travel time in minutes; both upload methods split it across orders
                        // by kilometre share. It stays 0 in photo-only mode.
                        Fahrzeit = Klassen.Stechuhr.Stechuhr.Instanz.BerechneFahrzeit().TotalMinutes;
                        // The total km to distribute, passed on to the export methods.
                        zuverteilendeKM = Klassen.Stechuhr.Stechuhr.Instanz.ZuverteilendeKM;
                    }

                    // Distinct Auftragsnummer values over all stored orders, not only those being
                    // exported. The upload methods divide by its count for an even travel share
                    // when no kilometre share applies.
                    List<string> lstEindeutigeNummern = new List<string>();

                    foreach (DORRENIX_Auftrag a in DATEN.alleAufträge)
                    {
                        if (!lstEindeutigeNummern.Contains(a.Auftragsnummer))
                            lstEindeutigeNummern.Add(a.Auftragsnummer);
                    }

                    bool exportErfolgreich = false;

                    System.Version version = await Konstanten.GeorgRS.VersionAsync();

                    if (version < new System.Version(21, 11, 23, 1))
                        exportErfolgreich = await ExportV2Async(frmP, BerechnungKMgestartet, zuverteilendeKM, Fahrzeit, lstEindeutigeNummern);
                    else
                        exportErfolgreich = await ExportV3Async(frmP, BerechnungKMgestartet, zuverteilendeKM, Fahrzeit, lstEindeutigeNummern);

                    // On success the day is archived: the Stechuhr state goes to the Papierkorb
                    // and is reset, every stored order is moved to the Papierkorb, the list is
                    // cleared, kilometres and times are reset and the state is saved.
                    if (exportErfolgreich)
                    {
                        // With a debugger attached the reset only happens after confirmation, so
                        // local data can be kept for repeated test exports.
                        if (Debugger.IsAttached)
                        {
                            if (await DisplayAlert("DEBUG + DEBUG + DEBUG", "Stundenzettel RESET?", "JA", "NEIN"))
                            {
                                Klassen.Stechuhr.Stechuhr.Instanz.InDenPapierkorbSpeichern();
                                Klassen.Stechuhr.Stechuhr.Instanz.Reset();

                                foreach (DORRENIX_Auftrag item in DATEN.alleAufträge)
                                {
                                    item.PapierkorbVerschieben();
                                };

                                DATEN.alleAufträge.Clear();
                                Klassen.Stechuhr.Stechuhr.Instanz.ResetKmUndZeiten();
                                Klassen.Stechuhr.Stechuhr.Instanz.Speichern();
                            }
                        }
                        else
                        {
                            Klassen.Stechuhr.Stechuhr.Instanz.InDenPapierkorbSpeichern();
                            Klassen.Stechuhr.Stechuhr.Instanz.Reset();

                            foreach (DORRENIX_Auftrag item in DATEN.alleAufträge)
                            {
                                item.PapierkorbVerschieben();
                            };

                            DATEN.alleAufträge.Clear();
                            Klassen.Stechuhr.Stechuhr.Instanz.ResetKmUndZeiten();

                            Klassen.Stechuhr.Stechuhr.Instanz.Speichern();
                        };

                        // Counts orders rather than timeline items; for example, items for orders
                        // A, A and B give 2.
                        anzAufträge = lstAufträge.Select(x => x.AuftragsnummerIntern).Distinct().Count();

                        if (anzAufträge == 1)
                        {
                            log.Information("Ein Auftrag wurde erfolgreich exportiert");
                            await DisplayAlert(string.Empty, Konstanten.Texte.Dialoge_Nachricht_AuftragExportiert, Konstanten.Texte.Dialoge_OK);
                        }
                        else
                        {
                            log.Information(string.Format(Konstanten.Texte.Dialoge_Nachricht_XAufträgeExportiert, anzAufträge));
                            await DisplayAlert(string.Empty, string.Format(Konstanten.Texte.Dialoge_Nachricht_XAufträgeExportiert, anzAufträge), Konstanten.Texte.Dialoge_OK);
                        }

                        //Programmparameter neu laden.
                        log.Information("ProgrammparameterAktualisieren()");
                        // Program parameters are reloaded from the server after the upload.
                        await KonstantenUndFunktionen.ProgrammparameterAktualisierenAsync();

                        // If no orders are left, the current Stechuhr entry is cleared and
                        // navigation returns to the root page.
                        if (DATEN.alleAufträge.FirstOrDefault() == null)
                        {
                            DORRENIXStechuhrmanager.AktuellerStechuhrEintrag = null;
                            await Application.Current.MainPage.Navigation.PopToRootAsync();
                        }
                    }
                    else
                    {
                        // Shown after any failed upload, including cases where the upload method
                        // already showed its own error.
                        await DisplayAlert(string.Empty, Konstanten.Texte.Dialoge_Nachricht_AufträgeKonntenNichtExportiertWerden, Konstanten.Texte.Dialoge_OK);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged and their full text is shown to the user.
                log.Error(ex, "frmExportEinstellungen.BtnExportieren");
                await DisplayAlert(Konstanten.Texte.Dialoge_Titel_UnbehandelterFehler, ex.ToString(), Konstanten.Texte.Dialoge_OK);
            }
        }

        /// <summary>
        /// Non-transactional upload: each timeline item's order is posted and its photos uploaded
        /// one by one, and each order is cleaned up locally right after it succeeds. A failure
        /// stops the loop, but orders sent before it remain sent and cleaned up.
        /// </summary>
        async Task<bool> ExportV2Async(frmProgress frmP, bool FahrzeitenUndKmBerechnen, double ZuverteilendeKM, double Fahrzeit, List<string> lstEindeutigeNummern)
        {
            int i = 0;

            decimal gesamtFahrzeit = 0;

            foreach (ZeitstrahlItem aNr in lstAufträge)
            {
                // The counter increases before the null check, so the progress numbering counts
                // null items too.
                i++;
                if (aNr == null)
                    continue;

                // Finds the stored order for this item; an order with several timeline items is
                // processed once per item.
                DORRENIX_Auftrag auftrag = DATEN.alleAufträge.Where(x => x.AuftragsnummerIntern == aNr.AuftragsnummerIntern).FirstOrDefault();

                string Titel = Environment.NewLine + "übertrage Auftrag " + auftrag.Auftragsnummer + " " + i + "/" + lstAufträge.Count();
                frmP.Titel = Titel;

                log.Information($"Starte Export-Aufbereitung: {auftrag.AuftragsnummerIntern}");
                // The activity comes from this item; if it is blank, the last non-blank activity
                // among items of the same order is used, and otherwise an empty string.
                auftrag.TIM_Stundenzettel.TIM_Tätigkeit = aNr.TIM_Tätigkeit;

                if (string.IsNullOrWhiteSpace(auftrag.TIM_Stundenzettel.TIM_Tätigkeit))
                    auftrag.TIM_Stundenzettel.TIM_Tätigkeit = lstAufträge.Where(t => t.AuftragsnummerIntern == auftrag.AuftragsnummerIntern && !string.IsNullOrWhiteSpace(t.TIM_Tätigkeit)).Select(t => t.TIM_Tätigkeit).LastOrDefault();
                if (string.IsNullOrWhiteSpace(auftrag.TIM_Stundenzettel.TIM_Tätigkeit))
                    auftrag.TIM_Stundenzettel.TIM_Tätigkeit = string.Empty;

                //Autragsfotos dem aktuellen Auftrag übergeben
                List<DORRENIX_Auftrags_Foto> lstFotos = new List<DORRENIX_Auftrags_Foto>();

                // Photos are read only if the order's photo folder exists; they are kept in
                // lstFotos because the order's own photo collection is set to null before posting.
                if (Directory.Exists(auftrag.FotoPfad))
                {
                    log.Information("Lade Fotos");
                    frmP.Titel = Titel + Environment.NewLine + Environment.NewLine + "Lade Fotos zu Auftrag " + auftrag.Auftragsnummer;
                    foreach (DORRENIX_Auftrags_Foto item in auftrag.GetFotos())
                    {
                        log.Information("Foto: " + item.Pfad);
#pragma warning disable CS0618 // Typ oder Element ist veraltet
                        lstFotos.Add(item);
#pragma warning restore CS0618 // Typ oder Element ist veraltet
                        if (item.Daten != null)
                            log.Information($"Data-Length: {item.Daten.Length}");
                        else
                            log.Information("Data-Length: -1");
                    }
                }

                // The order's distributed kilometres become its route length; if the order has no
                // entry, Strecke stays 0.
                int Strecke = 0;

                if (FahrzeitenUndKmBerechnen == true)
                {
                    Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.TryGetValue(auftrag.Auftragsnummer, out Strecke);
                    auftrag.TIM_Stundenzettel.Fahrstrecke.Strecke = Strecke;
                }

                // Share of the travel time for this order: its kilometres divided by the total
                // when both are positive, for example 30 of 120 km giving 0.25, otherwise an even
                // share of 1 divided by the number of distinct order numbers. Orders without a
                // kilometre entry get 0.
                double dProzent = 0d;

                if (Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.ContainsKey(auftrag.Auftragsnummer))
                {
                    if (ZuverteilendeKM > 0 && Strecke > 0)
                        dProzent = (1d / ZuverteilendeKM) * Strecke;
                    else
                        dProzent = 1d / lstEindeutigeNummern.Count;
                }

                // In clock-time modes the start and end times go into the timesheet, hours and
                // minutes come from their difference, and travel time is sent separately as hours
                // in ZusätzlicheFahrzeit.
                if (ArtDerStundeneingabe == eArtDerStundenübergabe.ArbeitszeitUhrzeitenMitFahrzeit || ArtDerStundeneingabe == eArtDerStundenübergabe.ArbeitszeitUhrzeitenOhneFahrzeit)
                {
                    auftrag.TIM_Stundenzettel.StartZeit = aNr.StartZeit;
                    auftrag.TIM_Stundenzettel.EndZeit = aNr.StopZeit;
                    TimeSpan diff = aNr.StopZeit.Subtract(aNr.StartZeit);
                    auftrag.TIM_Stundenzettel.Stunden = diff.Hours;
                    auftrag.TIM_Stundenzettel.Minuten = diff.Minutes;

                    var fahrminutenAnteil = 0d;

                    if (ArtDerStundeneingabe == eArtDerStundenübergabe.ArbeitszeitUhrzeitenMitFahrzeit)
                    {
                        fahrminutenAnteil = Fahrzeit * dProzent;
                    }

                    // Minutes are first rounded to an int (Convert.ToInt32 rounds half to even, so
                    // 12.5 becomes 12) and then to hours with two decimals. For example, 20
                    // minutes gives 0.333…, stored as 0.33.
                    auftrag.TIM_Stundenzettel.ZusätzlicheFahrzeit = (decimal)Math.Round(new TimeSpan(0, Convert.ToInt32(fahrminutenAnteil), 0).TotalHours, 2, MidpointRounding.ToEven);
                    gesamtFahrzeit += auftrag.TIM_Stundenzettel.ZusätzlicheFahrzeit;

                    // On the last item the rounding remainder is added so the shares add up to the
                    // whole travel time. For example, 60 minutes split into three 20-minute shares
                    // gives 0.33 each, or 0.99 in total, so the last item gets 0.33 + 0.01 = 0.34.
                    // The total uses (int)Fahrzeit, which truncates the minutes.
                    if (aNr == lstAufträge.Last() && ArtDerStundeneingabe == eArtDerStundenübergabe.ArbeitszeitUhrzeitenMitFahrzeit)
                    {
                        decimal aufteilung = (decimal)new TimeSpan(0, (int)Fahrzeit, 0).TotalHours - gesamtFahrzeit;
                        auftrag.TIM_Stundenzettel.ZusätzlicheFahrzeit = auftrag.TIM_Stundenzettel.ZusätzlicheFahrzeit + aufteilung;
                    }
                }
                else
                {
                    // In sum modes the travel share is added straight into the working time. For
                    // example, 08:00 to 10:30 plus 20 minutes gives Stunden 2 and Minuten 50.
                    var fahrminutenAnteil = 0d;

                    //2022-04-29 Für Aufträge auf einem Stundenzettel wo Fahrzeit verrechnet wird; wird die Fahrzeit aufgeteilt.
                    if (ArtDerStundeneingabe == eArtDerStundenübergabe.ArbeitszeitSummeMitFahrzeit)
                    {
                        fahrminutenAnteil = Fahrzeit * dProzent;
                    }

                    TimeSpan MinutenArbeitszeit = aNr.StopZeit.Subtract(aNr.StartZeit);
                    MinutenArbeitszeit = MinutenArbeitszeit.Add(new TimeSpan(0, Convert.ToInt32(fahrminutenAnteil), 0));
                    auftrag.TIM_Stundenzettel.Stunden = MinutenArbeitszeit.Hours;
                    auftrag.TIM_Stundenzettel.Minuten = MinutenArbeitszeit.Minutes;
                }

                //Hier das Hochladen starten
                log.Information("Starte AuftragRücktransport");
                // Photos are not sent with the order; they are uploaded one by one after the order
                // post succeeds.
                auftrag.Auftragfotos = null;

                // The server answers with a string; only "ok" counts as success, and any other
                // text is shown in the error message below.
                string ergebnis = await Konstanten.GeorgRS.Auftragsverwaltung.PostAuftragAsync(auftrag.AuftragsnummerIntern, new DORRENIX_Datenrücktransport_Auftrag(DATEN.FreieParameter, auftrag));
                log.Information($"Ergebnis {ergebnis}");

                // Photos are uploaded only after the order itself was accepted.
                if (ergebnis == "ok")
                {
                    if (lstFotos.Any())
                    {
                        log.Information("Starte Fotoübertragung " + lstAufträge.Count() + "Stk.");
                        int anzahl = lstFotos.Count();
                        int fotosgesendet = 0;

                        foreach (DORRENIX_Auftrags_Foto item in lstFotos)
                        {
                            fotosgesendet++;

                            frmP.Titel = Titel + Environment.NewLine + Environment.NewLine + "übertrage Foto " + fotosgesendet + "/" + anzahl;

                            ergebnis = await Konstanten.GeorgRS.Auftragsverwaltung.PostAuftragsFotoAsync(auftrag.AuftragsnummerIntern, item);

                            log.Information(ergebnis);

                            // A failed photo ends the whole export at once without a message here;
                            // the caller then shows its generic failure alert.
                            if (ergebnis != "ok")
                            {
                                return false;
                            }
                        }
                        frmP.Titel = Titel;
                    }
                }

                log.Information($"Rücktransport abgeschlossen, Ergebnis: {ergebnis}");
                // A rejected order post shows the server's answer and stops the remaining items.
                if (ergebnis != "ok")
                {
                    log.Debug("Export-nach-GEORG, ExportDORRENIX = FALSE");

                    await DisplayAlert(string.Empty, string.Format(Konstanten.Texte.Dialoge_Nachricht_ExportFehler, ergebnis), Konstanten.Texte.Dialoge_OK);
                    return false;

                }

                frmP.Titel = Konstanten.Texte.Dialoge_Fortschritt_ExportErfolgreichGerätAufräumen;

                // After success the order's kilometre entry is removed, its material usages are
                // cleared and it is moved to the Papierkorb.
                if (Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.ContainsKey(auftrag.Auftragsnummer))
                    Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.Remove(auftrag.Auftragsnummer);

                auftrag.TIM_Stundenzettel.MaterialVerbrauche.MaterialVerbrauche.Clear();
                auftrag.Auftragfotos.Clear();
                auftrag.PapierkorbVerschieben();
            }

            return true;
        }

        /// <summary>
        /// Transactional upload: all orders and photos are posted under one transaction number,
        /// which is committed only if everything succeeded; local cleanup happens only after that
        /// commit. In photo-only mode no order data is posted, only photos.
        /// </summary>
        async Task<bool> ExportV3Async(frmProgress frmP, bool FahrzeitenUndKmBerechnen, double ZuverteilendeKM, double Fahrzeit, List<string> lstEindeutigeNummern)
        {
            // A blank transaction number means the server did not open a transaction, so nothing
            // is sent.
            string transaktionNr = await Konstanten.GeorgRS.StundenzettelExport.StartTransaktionAsync();
            log.Information($"TransaktionsNr {transaktionNr}");

            if (String.IsNullOrWhiteSpace(transaktionNr))
            {
                log.Information($"TransaktionsNr leer; steige aus");
                return false;
            }

            int i = 0;
            bool exportErfolgreich = true;
            decimal gesamtFahrzeit = 0;
            // Keys of the form internal number + "_" + photo name. Several timeline items of one
            // order load the same photos, so each photo is uploaded only once. For example, two
            // items of order X with p.jpg upload "X_p.jpg" once.
            HashSet<string> uploadedFotos = new HashSet<string>();

            foreach (ZeitstrahlItem aNr in lstAufträge)
            {
                i++;
                if (aNr == null)
                    continue;

                DORRENIX_Auftrag auftrag = DATEN.alleAufträge.Where(x => x.AuftragsnummerIntern == aNr.AuftragsnummerIntern).FirstOrDefault();

                string Titel = Environment.NewLine + "übertrage Auftrag " + auftrag.Auftragsnummer + " " + i + "/" + lstAufträge.Count();
                frmP.Titel = Titel;

                log.Information($"Starte Export-Aufbereitung: {auftrag.AuftragsnummerIntern}");

                //Autragsfotos dem aktuellen Auftrag übergeben
                List<DORRENIX_Auftrags_Foto> lstFotos = new List<DORRENIX_Auftrags_Foto>();

                if (Directory.Exists(auftrag.FotoPfad))
                {
                    log.Information("Lade Fotos");
                    frmP.Titel = Titel + Environment.NewLine + Environment.NewLine + "Lade Fotos zu Auftrag " + auftrag.Auftragsnummer;
                    foreach (DORRENIX_Auftrags_Foto item in auftrag.GetFotos())
                    {
                        log.Information("Foto: " + item.Name);
#pragma warning disable CS0618 // Typ oder Element ist veraltet
                        lstFotos.Add(item);
#pragma warning restore CS0618 // Typ oder Element ist veraltet
                        if (item.Daten != null)
                            log.Information($"Data-Length: {item.Daten.Length}");
                        else
                            log.Information("Data-Length: -1");
                    }
                }

                // Photos travel separately, so the order's own collection is set to null before
                // the order payload is built.
                auftrag.Auftragfotos = null;

                // The hour and travel computation matches ExportV2Async but runs only in time
                // mode, since photo-only exports post no order data.
                if (ZeitenExportieren)
                {
                    auftrag.TIM_Stundenzettel.TIM_Tätigkeit = aNr.TIM_Tätigkeit;

                    if (string.IsNullOrWhiteSpace(auftrag.TIM_Stundenzettel.TIM_Tätigkeit))
                        auftrag.TIM_Stundenzettel.TIM_Tätigkeit = lstAufträge.Where(t => t.AuftragsnummerIntern == auftrag.AuftragsnummerIntern && !string.IsNullOrWhiteSpace(t.TIM_Tätigkeit)).Select(t => t.TIM_Tätigkeit).LastOrDefault();
                    if (string.IsNullOrWhiteSpace(auftrag.TIM_Stundenzettel.TIM_Tätigkeit))
                        auftrag.TIM_Stundenzettel.TIM_Tätigkeit = string.Empty;

                    int Strecke = 0;

                    if (FahrzeitenUndKmBerechnen == true)
                    {
                        Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.TryGetValue(auftrag.Auftragsnummer, out Strecke);
                        auftrag.TIM_Stundenzettel.Fahrstrecke.Strecke = Strecke;
                    }

                    double dProzent = 0d;

                    if (Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.ContainsKey(auftrag.Auftragsnummer))
                    {
                        if (ZuverteilendeKM > 0 && Strecke > 0)
                            dProzent = (1d / ZuverteilendeKM) * Strecke;
                        else
                            dProzent = 1d / lstEindeutigeNummern.Count;
                    }

                    if (ArtDerStundeneingabe == eArtDerStundenübergabe.ArbeitszeitUhrzeitenMitFahrzeit || ArtDerStundeneingabe == eArtDerStundenübergabe.ArbeitszeitUhrzeitenOhneFahrzeit)
                    {
                        auftrag.TIM_Stundenzettel.StartZeit = aNr.StartZeit;
                        auftrag.TIM_Stundenzettel.EndZeit = aNr.StopZeit;
                        TimeSpan diff = aNr.StopZeit.Subtract(aNr.StartZeit);
                        auftrag.TIM_Stundenzettel.Stunden = diff.Hours;
                        auftrag.TIM_Stundenzettel.Minuten = diff.Minutes;

                        var fahrminutenAnteil = 0d;

                        if (ArtDerStundeneingabe == eArtDerStundenübergabe.ArbeitszeitUhrzeitenMitFahrzeit)
                        {
                            fahrminutenAnteil = Fahrzeit * dProzent;
                        }

                        auftrag.TIM_Stundenzettel.ZusätzlicheFahrzeit = (decimal)Math.Round(new TimeSpan(0, Convert.ToInt32(fahrminutenAnteil), 0).TotalHours, 2, MidpointRounding.ToEven);
                        gesamtFahrzeit += auftrag.TIM_Stundenzettel.ZusätzlicheFahrzeit;

                        if (aNr == lstAufträge.Last() && ArtDerStundeneingabe == eArtDerStundenübergabe.ArbeitszeitUhrzeitenMitFahrzeit)
                        {
                            decimal aufteilung = (decimal)new TimeSpan(0, (int)Fahrzeit, 0).TotalHours - gesamtFahrzeit;
                            auftrag.TIM_Stundenzettel.ZusätzlicheFahrzeit = auftrag.TIM_Stundenzettel.ZusätzlicheFahrzeit + aufteilung;
                        }
                    }
                    else
                    {
                        var fahrminutenAnteil = 0d;

                        //2022-04-29 Für Aufträge auf einem Stundenzettel wo Fahrzeit verrechnet wird; wird die Fahrzeit aufgeteilt.
                        if (ArtDerStundeneingabe == eArtDerStundenübergabe.ArbeitszeitSummeMitFahrzeit)
                        {
                            fahrminutenAnteil = Fahrzeit * dProzent;
                        }

                        TimeSpan MinutenArbeitszeit = aNr.StopZeit.Subtract(aNr.StartZeit);
                        MinutenArbeitszeit = MinutenArbeitszeit.Add(new TimeSpan(0, Convert.ToInt32(fahrminutenAnteil), 0));
                        auftrag.TIM_Stundenzettel.Stunden = MinutenArbeitszeit.Hours;
                        auftrag.TIM_Stundenzettel.Minuten = MinutenArbeitszeit.Minutes;
                    }

                    //Hier das Hochladen starten
                    log.Information("Starte AuftragRücktransport");
                }

                // nur übertragen, wenn zeiten exportieren
                bool ergebnis = false;

                // The order is posted only in time mode; in photo-only mode ergebnis stays false
                // and the condition below relies on ZeitenExportieren instead.
                if (ZeitenExportieren)
                {
                    log.Information($"Ergebnis {ergebnis}");

                    ergebnis = await Konstanten.GeorgRS.StundenzettelExport.PostAuftragAsync(transaktionNr, new DORRENIX_Datenrücktransport_Auftrag(DATEN.FreieParameter, auftrag));

                    if (ergebnis)
                    {
                        auftrag.TIM_Stundenzettel.MaterialVerbrauche.MaterialVerbrauche.Clear();
                    }
                }

                // In photo-only mode a job without photos has nothing to send and passes.
                if (ergebnis || ZeitenExportieren == false)
                {

                    // The kilometre entry is removed as soon as the order is accepted, before its
                    // photos are sent.
                    if (Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.ContainsKey(auftrag.Auftragsnummer))
                        Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.Remove(auftrag.Auftragsnummer);

                    if (lstFotos.Any())
                    {
                        log.Information("Starte Fotoübertragung " + lstAufträge.Count() + "Stk.");
                        int anzahl = lstFotos.Count();
                        int fotosgesendet = 0;

                        foreach (DORRENIX_Auftrags_Foto item in lstFotos)
                        {
                            // HashSet.Add returns false for a key already present, so a photo seen
                            // for an earlier item of the same order is skipped.
                            if (!uploadedFotos.Add(item.AuftragsNrIntern + "_" + item.Name))
                            {
                                continue;
                            }

                            fotosgesendet++;

                            frmP.Titel = Titel + Environment.NewLine + Environment.NewLine + "übertrage Foto " + fotosgesendet + "/" + anzahl;

                            ergebnis = await Konstanten.GeorgRS.StundenzettelExport.PostAuftragsFotoAsync(transaktionNr, item);

                            log.Information("Ergebnis {0}", ergebnis);

                            // A failed photo marks the export as failed and ends this item's photo
                            // loop; the outer loop still goes on with the next item, and the final
                            // result stays false.
                            if (ergebnis == false)
                            {
                                exportErfolgreich = false;
                                break;
                            }
                        }
                        frmP.Titel = Titel;
                    }
                }
                else
                {
                    // A rejected order post stops the whole loop at once.
                    exportErfolgreich = false;
                    break;
                }

            }

            log.Information($"Rücktransport abgeschlossen, Ergebnis: {exportErfolgreich}");

            // On failure no commit is sent, so the transaction stays open and local data is left
            // untouched; the message is formatted with the boolean result.
            if (exportErfolgreich == false)
            {
                log.Debug("Export-nach-GEORG, ExportDORRENIX = FALSE");
                await DisplayAlert(string.Empty, string.Format(Konstanten.Texte.Dialoge_Nachricht_ExportFehler, exportErfolgreich), Konstanten.Texte.Dialoge_OK);
                return false;
            }
            else
            {
                // Only after the commit are local orders cleaned up: materials cleared, photos
                // cleared and each order moved to the Papierkorb.
                await Konstanten.GeorgRS.StundenzettelExport.CommitTransaktionAsync(transaktionNr);

                frmP.Titel = Konstanten.Texte.Dialoge_Fortschritt_ExportErfolgreichGerätAufräumen;

                //nach connect aufräumen!
                foreach (ZeitstrahlItem aNr in lstAufträge)
                {
                    DORRENIX_Auftrag auftrag = DATEN.alleAufträge.Where(x => x.AuftragsnummerIntern == aNr.AuftragsnummerIntern).FirstOrDefault();
                    auftrag.TIM_Stundenzettel.MaterialVerbrauche.MaterialVerbrauche.Clear();
                    auftrag.Auftragfotos.Clear();
                    auftrag.PapierkorbVerschieben();
                }
            }

            return true;
        }

        private void CmbSchablonen_Unfocused(object sender, FocusEventArgs e)
        {
            // Defaults if no template was chosen: the saved first employee is restored, and the
            // other four employees and the vehicle are cleared.
            string sID1 = DATEN.FreieParameter.GetWert(DORRENIX_Freieparameter.eSchalter.AußendienstTrupp_Mitarbeiter1, string.Empty);
            string sID2 = string.Empty;
            string sID3 = string.Empty;
            string sID4 = string.Empty;
            string sID5 = string.Empty;
            string sID6 = string.Empty;

            // A selected item that is a template fills employees 1 to 4 and the vehicle from it;
            // the fifth employee is always cleared.
            if (cmbMitarbeiter1.SelectedIndex >= 0)
            {
                DORRENIX_Programmparameter_TIM_Einstellungen_MitarbeiterSchablonen schablone = this.cmbMitarbeiter1.SelectedItem as DORRENIX_Programmparameter_TIM_Einstellungen_MitarbeiterSchablonen;

                if (schablone != null)
                {
                    sID1 = schablone.MitarbeiterSchlüssel1;
                    sID2 = schablone.MitarbeiterSchlüssel2;
                    sID3 = schablone.MitarbeiterSchlüssel3;
                    sID4 = schablone.MitarbeiterSchlüssel4;
                    sID6 = schablone.BüroFahrzeugSchlüssel;
                }
                else
                {
                    // The selection is not a template, so only the user list is restored and no
                    // selection is changed.
                    this.cmbMitarbeiter1.ItemsSource = lstGEORGBenutzer;
                    return;
                }
            }

            // The user list must be back in place before SelectId, since SelectId searches the
            // combo's current ItemsSource for the keys.
            this.cmbMitarbeiter1.ItemsSource = lstGEORGBenutzer;

            SelectId(cmbMitarbeiter1, sID1);
            SelectId(cmbMitarbeiter2, sID2);
            SelectId(cmbMitarbeiter3, sID3);
            SelectId(cmbMitarbeiter4, sID4);
            SelectId(cmbMitarbeiter5, sID5);
            SelectId(cmbFahrzeuge, sID6);
        }

        /// <summary>
        /// Selects the item whose key matches. A blank key clears the selection, and an unknown key
        /// leaves the current selection unchanged. Every item must implement iDORRENIXPrimärschlüssel,
        /// or the loop cast throws.
        /// </summary>
        private void SelectId(GsComboxBox cmb, string Primärschlüssel)
        {
            if (String.IsNullOrWhiteSpace(Primärschlüssel))
            {
                cmb.SelectedIndex = -1;
                return;
            }
            // Starts at -1 so the first item gets index 0 after the increment.
            var i = -1;

            foreach (iDORRENIXPrimärschlüssel item in cmb.ItemsSource)
            {
                i++;
                if (item.Primärschlüssel == Primärschlüssel)
                {
                    cmb.SelectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Ensures kilometres are computed before the distribution dialog opens; the dialog's
        /// result decides whether the export continues.
        /// </summary>
        async Task<bool> StreckeVerteilenAsync()
        {
            log.Debug("StreckeVerteilen");
            await BerechneGefahreneKmAsync();
            return await new frmStreckeVerteilen().ShowDialogAsync();
        }

        /// <summary>
        /// Opens the distribution dialog directly for corrections. It is used after the
        /// plausibility alert on Appearing, where kilometres are not computed first.
        /// </summary>
        async Task<bool> KMKorrigierenAsync()
        {
            log.Debug("KMKorrigieren");

            return await new frmStreckeVerteilen().ShowDialogAsync();
        }
    }


}
