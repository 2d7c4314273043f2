/*
 * Shows the time-clock overview page. It has a pull-to-refresh list of the shared Stechuhr
 * singleton's entries, a floating button offering the actions the singleton currently allows, and
 * a toolbar entry that leads to export. Tapping an order entry stores it and its order in static
 * DORRENIXStechuhrmanager fields, then opens frmStammdaten. Export first runs
 * CheckPlausibilitätAsync, which checks the day start and end and each order's start and stop
 * times, and reports the first failing group. Each appearance reloads the singleton, then runs a
 * one-time GPS permission request and an update check, one after the other.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using JallaTia.Data;
using JallaTia.Forms.Controls;
using JallaTia.Forms.GsActionSheet;
using JallaTia.Forms.Stechuhr.Auftrag;
using JallaTia.Klassen;
using JallaTia.Klassen.Stechuhr;
using JallaTia.Manager;
using IXRITRA.Funktionen;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JallaTia.Forms.Stechuhr
{
    internal class frmStechuhrShell : GsDORRENIXContentPage
    {
        #region Variablen

        /// <summary>
        /// Set by the constructor, so it holds the most recently built page; DoUpdateAsync passes
        /// it to the update check.
        /// </summary>
        public static frmStechuhrShell Current;
        internal static ILogger log = Serilog.Log.Logger.ForContext<frmStechuhrShell>();

        private ListView lstItems;
        private GsFloatingActionButtonExtended btnAktion;

        #endregion Variablen

        #region Ctor

        public frmStechuhrShell()
        {
            Current = this;

            Title = Konstanten.Texte.Titel_Übersicht;

            // The toolbar callback is synchronous, so the async export flow is started with
            // JoinableTaskFactory.RunAsync and its task is not awaited; the icon argument is an
            // empty string.
            ToolbarItems.Add(new ToolbarItem(Konstanten.Texte.TBI_Export, "", () =>
            {
                Konstanten.JoinableTaskFactory.RunAsync(async () =>
                {
                    // A server setting containing "jallatia" forces a settings QR scan before
                    // any export is allowed.
                    if (Konstanten.Einstellung.JallaTiaServer.Contains("jallatia"))
                    {
                        await Application.Current.MainPage.DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORGUpdate, Konstanten.Texte.Dialoge_Nachricht_EinrichtungsQRCodeScannen, Konstanten.Texte.Dialoge_OK);
                        var scanner = new QrCodeScanner();
                        await scanner.ScanGeorgEinstellungen();

                        // The scan is expected to replace the server setting; if it still contains
                        // "jallatia" afterwards, the export is silently dropped.
                        if (!Konstanten.Einstellung.JallaTiaServer.Contains("jallatia"))
                        {
                            if (await CheckPlausibilitätAsync())
                            {
                                // The export page gets the order timeline items as they are when
                                // it is pushed.
                                await Application.Current.MainPage.Navigation.PushAsync(new frmExportEinstellungen(Klassen.Stechuhr.Stechuhr.Instanz.GetAuftragsZeitstrahlItems()));
                            }
                        }
                    }
                    else
                    {
                        if (await CheckPlausibilitätAsync())
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new frmExportEinstellungen(Klassen.Stechuhr.Stechuhr.Instanz.GetAuftragsZeitstrahlItems()));
                        }
                    }
                });
            }));

            //==========================================================

            var stackLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };

            lstItems = new ListView();
            lstItems.ItemTemplate = new DataTemplate(() =>
            {
                return new ctrlStechuhrItemView();
            });
            lstItems.RowHeight = KonstantenUndFunktionen.GrößeBerechnen(30);
            // Bound to the singleton's own collection through the Stechuhr property, so additions
            // and removals show up in the list without rebinding.
            lstItems.ItemsSource = Stechuhr.StechuhrEinträge;
            lstItems.IsPullToRefreshEnabled = true;
            // RefreshCommand builds a new Command on every read; it is read once here.
            lstItems.RefreshCommand = RefreshCommand;
            lstItems.ItemTapped += LstItems_ItemTapped;
            stackLayout.Children.Add(lstItems);

            //Das PapierHintergrund-Control umschließt auf der Activity den Inhalt und fügt Papierstyle und Plattformspezifische Kopfzeile hinzu.
            var papierstyle = GsDORRENIXPapierHintergrund.Erstellen(stackLayout, true);

            //==========================================================

            btnAktion = new GsFloatingActionButtonExtended(Konstanten.Icons.AktionStarten.Farbig, Konstanten.Texte.Beschriftung_Aktion, Color.White, Konstanten.Farben.PrimaryColor, Konstanten.Farben.DetailColorDark);
            // Added after the list in the same StackLayout, so the button sits below the list
            // inside the paper background.
            btnAktion.Clicked += BtnAktion_Clicked;
            btnAktion.Margin = new Thickness(0, 0, 10, -10);
            btnAktion.Padding = new Thickness(8);
            stackLayout.Children.Add(btnAktion);

            //==========================================================

            Content = papierstyle;

            //==========================================================

            Klassen.Stechuhr.Stechuhr.Instanz.StechuhrEinträge.CollectionChanged += StechuhrEinträge_CollectionChanged;
        }

        private void LstItems_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // Items that are not a ZeitstrahlItem are ignored. Non-order timeline items open
                // nothing, but their selection is still cleared.
                if (e.Item is ZeitstrahlItem item)
                {
                    if (item.Typ == ZeitstrahlItem.eTyp.Auftrag)
                    {
                        // Both static fields are set before the push, so they already hold the
                        // tapped entry and its order when frmStammdaten is created; the push has
                        // no animation.
                        DORRENIXStechuhrmanager.AktuellerStechuhrEintrag = item;
                        DORRENIXStechuhrmanager.AusgewählterAuftrag = item.GetAuftrag();
                        await Application.Current.MainPage.Navigation.PushAsync(new frmStammdaten(), false);
                    }

                    var lst = sender as ListView;
                    // Clearing the selection removes the row highlight after the tap is handled.
                    lst.SelectedItem = null;
                }
            });
        }

        #endregion Ctor

        #region Commands

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(() =>
                {
                    Konstanten.JoinableTaskFactory.RunAsync(async () =>
                    {
                        // Laden and the button check run synchronously between the two
                        // IsRefreshing assignments, so the spinner is cleared as soon as they
                        // return.
                        lstItems.IsRefreshing = true;
                        Stechuhr.Laden();                        
                        // The action check sets btnAktion.IsEnabled, so it runs on the main thread.
                        CheckButtonFunktionen();
                        lstItems.IsRefreshing = false;
                    });
                });
            }
        }
        #endregion Commands

        private Klassen.Stechuhr.Stechuhr Stechuhr => Klassen.Stechuhr.Stechuhr.Instanz;

        #region Methoden

        /// <summary>
        /// Returns false without any message when there are no orders or no Programmparameter. The
        /// mode without time capture passes at once. Otherwise the day start, day end and their
        /// order are checked, and each failure shows its own alert. OhneTagesStart set to true
        /// skips all three day checks. Example: Start 08:00, Ende 07:00, OhneTagesStart false gives
        /// the end-before-start alert and false.
        /// </summary>
        private async Task<bool> CheckPlausibilitätAsync()
        {
            if (DATEN.alleAufträge.Any() && DATEN.Programmparameter != null)
            {
                if (Stechuhr.IstModusOhneZeiterfassung()) { return true; }
                else if (Stechuhr.Start > TimeSpan.Zero || Stechuhr.OhneTagesStart)
                {
                    if (Stechuhr.Ende > TimeSpan.Zero || Stechuhr.OhneTagesStart)
                    {
                        if (Stechuhr.Start <= Stechuhr.Ende || Stechuhr.OhneTagesStart)
                        {
                            var listOhneEndzeit = new System.Collections.Generic.List<string>();
                            var listEndeVorStart = new System.Collections.Generic.List<string>();
                            var listStopÄlterAlsEnde = new System.Collections.Generic.List<string>();
                            var listOhneZeiten = new System.Collections.Generic.List<string>();
                            // Each order entry lands in at most one list, chosen by the first
                            // matching branch. Start 09:00 with stop 0 goes to no end time. Start
                            // 10:00 with stop 09:30 goes to end before start. Both 0 goes to no
                            // times. Stop 18:00 with day end 17:00 goes to stop after end, unless
                            // OhneTagesStart is true. Start 0 with stop 10:00 and day end 17:00
                            // matches no branch and passes.
                            var stechuhrEinträgeAufträge = Stechuhr.StechuhrEinträge.Where(x => x.Typ == ZeitstrahlItem.eTyp.Auftrag);

                            foreach (var item in stechuhrEinträgeAufträge)
                            {
                                // The order number is what the alerts list, one per line.
                                var Auftragsnummer = item.GetAuftrag().Auftragsnummer;
                                if (item.StartZeit > TimeSpan.Zero && item.StopZeit == TimeSpan.Zero) listOhneEndzeit.Add(Auftragsnummer);
                                else if (item.StartZeit > TimeSpan.Zero && item.StopZeit > TimeSpan.Zero && item.StopZeit < item.StartZeit) listEndeVorStart.Add(Auftragsnummer);
                                else if (item.StartZeit == TimeSpan.Zero && item.StopZeit == TimeSpan.Zero) listOhneZeiten.Add(Auftragsnummer);                                
                                else if (item.StopZeit > TimeSpan.Zero && item.StopZeit > Stechuhr.Ende && Stechuhr.OhneTagesStart == false) listStopÄlterAlsEnde.Add(Auftragsnummer);                                
                            }

                            //Aufträge mit keinem Stopp auflisten
                            if (listOhneEndzeit.Any()) await DisplayAlert("", string.Format(Konstanten.Texte.Dialoge_Nachricht_AufträgeOhneEndzeiten, string.Join(Environment.NewLine, listOhneEndzeit.ToArray())), Konstanten.Texte.Dialoge_OK);
                            //Aufträge mit Ende vor Start auflisten
                            else if (listEndeVorStart.Any()) await DisplayAlert("", string.Format(Konstanten.Texte.Dialoge_Nachricht_AufträgeEndeVorStartX, string.Join(Environment.NewLine, listEndeVorStart.ToArray())), Konstanten.Texte.Dialoge_OK);
                            //Aufträge mit Stop älter als Ende auflisten
                            else if (listStopÄlterAlsEnde.Any()) await DisplayAlert("", string.Format(Konstanten.Texte.Dialoge_Nachricht_AufträgeStopÄlterAlsEndeX, string.Join(Environment.NewLine, listStopÄlterAlsEnde.ToArray())), Konstanten.Texte.Dialoge_OK);                            
                            //Aufträge ohne Zeiten auflisten
                            else if (listOhneZeiten.Any()) await DisplayAlert("", string.Format(Konstanten.Texte.Dialoge_Nachricht_AufträgeOhneZeitenX, string.Join(Environment.NewLine, listOhneZeiten.ToArray())), Konstanten.Texte.Dialoge_OK);
                            else return true;

                            // Only the first non-empty group is shown, in the order no end time,
                            // end before start, stop after day end, no times. After one group is
                            // corrected, the next export attempt can still stop on a later group.
                            return false;
                        }
                        else
                        {
                            await DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_EndeVorStart, Konstanten.Texte.Dialoge_OK);
                            return false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeineTagesEndzeit, Konstanten.Texte.Dialoge_OK);
                        return false;
                    }
                }
                else
                {
                    await DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeineTagesStartzeit, Konstanten.Texte.Dialoge_OK);
                    return false;
                }
            }

            return false;
        }

        #endregion Methoden

        /// <summary>
        /// Only removals recompute the button state; additions and replacements leave IsEnabled as
        /// it was.
        /// </summary>
        private void StechuhrEinträge_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove: CheckButtonFunktionen(); break;
            }
        }

        private void BtnAktion_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                log.Debug($"frmStechuhr.BtnAktion_Clicked()");
                var actions = Klassen.Stechuhr.Stechuhr.Instanz.GetMöglicheAktionen();
                // With a null or empty action list no sheet is shown, and the button state is not
                // rechecked.
                if (actions != null && actions.Any())
                {
                    // The sheet title is the upper-cased action label, with a cancel button and no
                    // destructive entry; a null result is not passed on to AktionStartenAsync.
                    var action = await GsActionSheet.GsActionSheet.DisplayActionSheetAsync(Konstanten.Texte.Beschriftung_Aktion.ToUpper(), Konstanten.Texte.Dialoge_Abbruch, null, actions);
                    if (action != null)
                    {
                        await Klassen.Stechuhr.Stechuhr.Instanz.AktionStartenAsync(action);
                    }

                    // Runs after a started action and after a cancel alike, because the action may
                    // change which actions are possible next.
                    CheckButtonFunktionen();
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reads the last entry before Laden runs, so it uses the collection as it was before
            // the reload; an empty collection leaves the selected order null.
            DORRENIXStechuhrmanager.AusgewählterAuftrag = Klassen.Stechuhr.Stechuhr.Instanz.StechuhrEinträge.LastOrDefault()?.GetAuftrag();

            // Runs synchronously on the UI thread before the async work starts.
            Klassen.Stechuhr.Stechuhr.Instanz.Laden();

            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // GPS permission is handled before the update check because the two calls are
                // awaited one after the other.
                await CheckGpsBerechtigungeBeiGpstracker();
                await DoUpdateAsync();
            });
        }

        private async Task CheckGpsBerechtigungeBeiGpstracker()
        {
            // Runs at most once: the first-start flag is cleared before the request, so a denial
            // or an exception does not lead to a second prompt.
            if (Einstellungen.GPSTrackerBerechtigungCheckBeiErstStart && Einstellungen.GPSTrackerVerwenden)
            {
                Einstellungen.GPSTrackerBerechtigungCheckBeiErstStart = false;
                // The status result is not used; the request result alone decides
                // GPSBerechtigungAbgefragt.
                await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted)
                {
                    // Records whether the user granted access while the app is in use.
                    Einstellungen.GPSBerechtigungAbgefragt = true;
                }
                else
                {
                    Einstellungen.GPSBerechtigungAbgefragt = false;
                }
            }
        }

        /// <summary>
        /// Any exception from the update check is logged and swallowed, so it does not escape into
        /// the OnAppearing task; TraceStop is skipped in that case.
        /// </summary>
        private async Task DoUpdateAsync()
        {
            try
            {
                log.TraceStart("DoUpdateAsync");
                await KonstantenUndFunktionen.CheckForUpdateAsync(Current, false);
                log.TraceStop("DoUpdateAsync");
            }
            catch (Exception ex) { log.Error(ex); }
        }

        /// <summary>
        /// Enables the button exactly when at least one action is possible. A null action list
        /// makes Any throw; the exception is logged and IsEnabled keeps its previous value.
        /// </summary>
        private void CheckButtonFunktionen()
        {
            try
            {
                var actions = Klassen.Stechuhr.Stechuhr.Instanz.GetMöglicheAktionen();
                if (!actions.Any()) btnAktion.IsEnabled = false;
                else btnAktion.IsEnabled = true;
            }
            catch (Exception ex) { log.Error(ex, "frmStechuhr->CheckButtonFunktionen()"); }
        }
    }
}
