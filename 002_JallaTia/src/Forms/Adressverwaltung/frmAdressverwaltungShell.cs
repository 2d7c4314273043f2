/*
 * Searches addresses on the server and lists them in a grouped DevExpress collection view that
 * fills lazily, with an optional detail pane beside it on landscape tablets. StarteSucheAsync and
 * the participant overload of Show put every entry into _lstLazyList and give the view an empty
 * _lstItems, which LoadMore then fills in batches of twenty. Tapping a grouped entry fetches its
 * related addresses and opens a new page of this type through Show(List). Other taps open the
 * address in the side pane when the display handler has created one, and otherwise on a new
 * frmAdresse page.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Adresse;
using JallaTia.Forms.Controls;
using IXRITRA.Logging;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using static JallaTia.CompilerErweiterung.GEORG_Connect_Extensions;
using static JallaTia.Konstanten;
using DX = DevExpress.XamarinForms;

namespace JallaTia.Forms.Adressverwaltung
{
    public class frmAdressverwaltungShell : GsDORRENIXContentPage
    {
        private static readonly ILogger log = Serilog.Log.ForContext<frmAdressverwaltungShell>();
        GsDORRENIXPapierHintergrund ctrlHintergrund;
        DX.CollectionView.DXCollectionView lstErgebnis;
        ScrollView scroller;
        Grid gridMain;
        /// <summary>
        /// Shell search box. Its Query text is reused on tap to mark matching related addresses,
        /// and both Show overloads hide it.
        /// </summary>
        AdressSuchHandler txtSuchHandler;
        /// <summary>
        /// Detail pane beside the list. It is non-null only while a tablet is in landscape, and
        /// whether it is null decides if a tap fills it or pushes a frmAdresse page.
        /// </summary>
        private ctrlAdresse ctrlAdresse;
        /// <summary>
        /// True only until a Show overload runs. Grouped entries therefore expand into a sub-page
        /// on the search page but open directly on sub-pages.
        /// </summary>
        private bool _adressGruppierungBeachten = true;
        /// <summary>
        /// Items the view currently shows; LoadMore appends to it from _lstLazyList.
        /// </summary>
        ObservableCollection<AdressNachlader> _lstItems;
        /// <summary>
        /// All entries of the current result. LoadMore skips as many as _lstItems holds, so
        /// _lstItems must stay a prefix of this list in the same order.
        /// </summary>
        List<AdressNachlader> _lstLazyList;
        /// <summary>
        /// Makes the Appearing handler's list setup and scrolling run once, not on every return to
        /// the page.
        /// </summary>
        bool _firstAppearing = true;

        public frmAdressverwaltungShell()
        {
            ctrlHintergrund = new GsDORRENIXPapierHintergrund();

            Title = Texte.Titel_Adressverwaltung;
            Content = ctrlHintergrund;

            // Reacts to rotation so the side pane can be added or hidden while the page lives.
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;

            // Two equal star columns. The scroller spans both unless a landscape tablet puts the
            // detail pane in the second.
            gridMain = new Grid();
            gridMain.ColumnDefinitions.Add(new ColumnDefinition());
            gridMain.ColumnDefinitions.Add(new ColumnDefinition());
            scroller = new ScrollView();
            gridMain.Children.Add(scroller);
            ctrlHintergrund.Content = gridMain;
            Grid.SetColumnSpan(scroller, 2);

            txtSuchHandler = new AdressSuchHandler(this);

            Shell.SetSearchHandler(this, txtSuchHandler);

            this.Appearing += FrmAdressverwaltung_Appearing;

            log.Debug("frmAdressverwaltung");

            lstErgebnis = new DX.CollectionView.DXCollectionView();
            // Also used as each item grid's height in the template below, so the rows and the
            // view's item size agree.
            lstErgebnis.ItemSize = 65;

            lstErgebnis.ItemTemplate = new DataTemplate(() =>
            {
                Grid gr = new Grid();
                gr.BackgroundColor = Color.Transparent;
                gr.HeightRequest = lstErgebnis.ItemSize;
                // The icon takes a tenth of the width across both rows. The name sits in the upper
                // row and the second text in the lower row of the remaining nine tenths.
                gr.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.1, GridUnitType.Star) });
                gr.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.9, GridUnitType.Star) });
                gr.RowDefinitions.Add(new RowDefinition());
                gr.RowDefinitions.Add(new RowDefinition());

                //img
                Image img = new Image();
                img.SetBinding(Image.SourceProperty, nameof(AdressNachlader.Icon));
                gr.Children.Add(img);
                Grid.SetColumn(img, 0);
                Grid.SetRowSpan(img, 2);

                IXRITRA.XF.Controls.GsLabel lab = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.BoxlabelText, NamedSize.Header);
                lab.SetBinding(Label.TextProperty, nameof(AdressNachlader.Bezeichnung1));
                lab.LineBreakMode = LineBreakMode.TailTruncation;
                lab.TextColor = Farben.Text;
                lab.VerticalOptions = LayoutOptions.EndAndExpand;
                gr.Children.Add(lab);
                Grid.SetColumn(lab, 1);

                lab = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.BoxlabelText, NamedSize.Small);
                lab.SetBinding(Label.TextProperty, nameof(AdressNachlader.Bezeichnung2));
                lab.TextColor = Farben.GraueFarbe;
                lab.LineBreakMode = LineBreakMode.TailTruncation;
                lab.VerticalOptions = LayoutOptions.StartAndExpand;
                gr.Children.Add(lab);
                Grid.SetColumn(lab, 1);
                Grid.SetRow(lab, 1);

                return gr;
            });

            lstErgebnis.GroupHeaderTemplate = new DataTemplate(() =>
            {
                IXRITRA.XF.Controls.GsLabel lab = new IXRITRA.XF.Controls.GsLabel();

                if (IXRITRA.XF.Funktionen.Betriebssystem.IstDarkMode())
                {
                    lab.TextColor = Color.White;
                }
                else
                {
                    lab.TextColor = Color.Black;
                }

                lab.SetBinding(Label.TextProperty, "Value");

                return lab;
            });
            // Groups rows by each entry's Gruppe value, such as the Kunden and Privat labels the
            // search assigns.
            lstErgebnis.GroupDescription = new DevExpress.XamarinForms.CollectionView.GroupDescription() { FieldName = nameof(AdressNachlader.Gruppe), GroupInterval = (DevExpress.Data.ColumnGroupInterval)8 };

            lstErgebnis.IsLoadMoreEnabled = true;
            lstErgebnis.VerticalOptions = LayoutOptions.StartAndExpand;
            lstErgebnis.LoadMore += LstErgebnis_LoadMore;
            lstErgebnis.Tap += LstErgebnis_Tap;

            lstErgebnis.BackgroundColor = Color.Transparent;

            // Applies the layout for the current orientation once. This must run after lstErgebnis
            // exists, because the handler reads its SelectedItem.
            DeviceDisplay_MainDisplayInfoChanged(this, new DisplayInfoChangedEventArgs(DeviceDisplay.MainDisplayInfo));
        }

        /// <summary>
        /// Moves up to twenty entries from _lstLazyList into _lstItems, awaiting each one's
        /// Nachladen before adding it. With 45 entries and 40 shown it adds five; the next call
        /// finds both counts equal and turns loading off.
        /// </summary>
        private void LstErgebnis_LoadMore(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {
                    if (_lstLazyList.Count > _lstItems.Count)
                    {
                        lstErgebnis.IsRefreshing = true;

                        // Skip receives the count at this moment, so adding to _lstItems inside
                        // the loop does not shift the batch.
                        var tmpLstLazyList = _lstLazyList.Skip(_lstItems.Count).Take(20);
                        foreach (var itm in tmpLstLazyList)
                        {
                            await itm.Nachladen();
                            _lstItems.Add(itm);
                        }
                        lstErgebnis.IsRefreshing = false;
                    }
                    else
                    {
                        lstErgebnis.IsLoadMoreEnabled = false;
                        lstErgebnis.IsRefreshing = false;
                    }
                }
                catch (Exception ex)
                {
                    // Logs the exception, shows its message and then resets IsRefreshing, so the
                    // list can load the rest again.
                    log.Error(ex);
                    await DisplayAlert("", ex.Message, "OK");
                    lstErgebnis.IsRefreshing = false;
                }
            });
        }

        /// <summary>
        /// While _adressGruppierungBeachten holds, grouped entries open a sub-page of their related
        /// addresses. Every other tap shows the address in the side pane or on its own page.
        /// </summary>
        private void LstErgebnis_Tap(object sender, DevExpress.XamarinForms.CollectionView.CollectionViewGestureEventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (_adressGruppierungBeachten && ((AdressNachlader)e.Item).Adresse.IstGruppiert)
                {
                    //Abteilungen..
                    var zusammengehoerigeAdressen = (await GeorgRS.Adressverwaltung.GetAdresseGruppierungAsync(((AdressNachlader)e.Item).Id)).GroupBy(x => x.AdressArt == DORRENIX_Adresse.eAdressArt.AnsprechpartnerInstitution ? string.IsNullOrEmpty(x.JuristischePerson.Bezeichnung2) || x.JuristischePerson.Bezeichnung2.StartsWith("Herr") || x.JuristischePerson.Bezeichnung2.StartsWith("Frau") ? "Abteilung" : x.JuristischePerson.Bezeichnung2 : string.IsNullOrEmpty(x.ZusätzlicherAnsprechPartner) ? x.natürlichePerson1.EinzeiligeSchreibweise2 : x.ZusätzlicherAnsprechPartner); ;

                    // Each comma-separated part of the current search text must appear in an
                    // address for it to be marked; the matcher trims and lowercases the parts.
                    string[] lstSuchbegriffe = this.txtSuchHandler.Query.Split(',');

                    List<AdressNachlader> lstItem = new List<AdressNachlader>();
                    foreach (var group in zusammengehoerigeAdressen)
                    {
                        foreach (var adr in group)
                        {
                            // Only institution contacts become rows; addresses of other kinds are
                            // left out of the sub-page.
                            if (adr.AdressArt == DORRENIX_Adresse.eAdressArt.AnsprechpartnerInstitution)
                            {
                                var enth = await EntsprichtAdresseDemSuchbgeriffAsync(adr, lstSuchbegriffe);
                                // The group key becomes the row's Gruppe, so the sub-page groups
                                // its rows by the same key.
                                lstItem.Add(new AdressNachlader(adr, adr.GetBezeichnung3BeiGruppierung(), adr.Funktion, string.Empty, group.Key, enth));
                            }
                        }
                    }


                    // Show runs before the push, so the new page's first Appearing finds _lstItems
                    // set and shows the list.
                    frmAdressverwaltungShell adv = new frmAdressverwaltungShell()
                    { Title = ((AdressNachlader)e.Item).Bezeichnung1 };
                    adv.Show(lstItem);
                    await Application.Current.MainPage.Navigation.PushAsync(adv);
                }
                else
                {
                    if(ctrlAdresse == null)
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new frmAdresse { BindingContext = ((AdressNachlader)e.Item).Adresse });
                    }
                    else
                    {
                        ctrlAdresse.BindingContext = ((AdressNachlader)e.Item).Adresse;
                        ctrlAdresse.IsVisible = true;
                    }

                }
            });
        }

        /// <summary>
        /// Serializes the whole address to JSON, lowercases it and counts how many search parts
        /// occur in it as substrings; it returns true only when every part does. For the parts bau
        /// and berlin, an address containing both matches and one containing only bau does not. An
        /// empty part, as after a trailing comma, matches any address. Failures are logged and give
        /// false.
        /// </summary>
        private async Task<bool> EntsprichtAdresseDemSuchbgeriffAsync(DORRENIX_Adresse adr, string[] lstSuchbegriffe)
        {
            try
            {
                if (adr.AdressArt != DORRENIX_Adresse.eAdressArt.AnsprechpartnerInstitution)
                {
                    return false;
                }

                //Alle Schlüsselbegriffe in einen string zusammenfassen
                string strAdr = await Task.Run(() =>
                {
                    return JsonSerializer.Serialize(adr);
                });

                strAdr = strAdr.ToLower();

                int count = 0;
                foreach (var suchbegriff in lstSuchbegriffe)
                {
                    var tmpSuchbegriff = suchbegriff.ToLower().Trim();
                    if (strAdr.Contains(tmpSuchbegriff))
                    {
                        count++;
                    }
                }

                if (count == lstSuchbegriffe.Count())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(EntsprichtAdresseDemSuchbgeriffAsync));
            }

            return false;

        }

        protected override void OnSizeAllocated(double width, double height)
        {

            base.OnSizeAllocated(width, height);


        }
        /// <summary>
        /// Only tablets change layout. Landscape creates the pane once, hidden until the list has a
        /// selection, places it in column 1 and narrows the scroller to column 0. Portrait hides
        /// the pane, drops the reference so later taps push pages, and lets the scroller span both
        /// columns again.
        /// </summary>
        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            if (IXRITRA.XF.Funktionen.Betriebssystem.IstTablet())
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    if (ctrlAdresse == null)
                    {
                        ctrlAdresse = new ctrlAdresse();
                        ctrlAdresse.IsVisible = lstErgebnis.SelectedItem != null;
                        ctrlAdresse.SetSingleView();
                    }
                    // Without this check, repeated landscape events would add the same pane twice.
                    if (!gridMain.Children.Contains(ctrlAdresse))
                    {
                        gridMain.Children.Add(ctrlAdresse);
                    }

                    Grid.SetColumn(ctrlAdresse, 1);

                    ctrlAdresse.VerticalOptions = LayoutOptions.FillAndExpand;

                    Grid.SetColumnSpan(scroller, 1);

                }
                else
                {
                    if (ctrlAdresse != null)
                    {
                        ctrlAdresse.IsVisible = false;
                        ctrlAdresse = null;
                    }

                    Grid.SetColumnSpan(scroller, 2);
                }
            }
        }

        /// <summary>
        /// Lists the given participants under one group label, each with its address text and
        /// status text, and turns off search and sub-page expansion. The entries start in
        /// _lstLazyList only and reach the view through LoadMore.
        /// </summary>
        public void Show(string Gruppe, List<JallaTia.Data.Datenhaltung.DORRENIX_Auftrag.DORRENIX_Auftrag_Beteiligter.DORRENIX_Auftrag_Beteiligter> Beteiligte)
        {
            _adressGruppierungBeachten = false;
            txtSuchHandler.SearchBoxVisibility = SearchBoxVisibility.Hidden;
            this._lstItems = new ObservableCollection<AdressNachlader>();
            _lstLazyList = new List<AdressNachlader>();

            foreach (var ben in Beteiligte)
            {
                _lstLazyList.Add(new AdressNachlader(ben.Adresse, ben.Adresse.ToString(), ben.StatusAlsText, string.Empty, Gruppe));
            }

            lstErgebnis.IsLoadMoreEnabled = true;
            lstErgebnis.ItemsSource = _lstItems;

            scroller.Margin = new Thickness(0, 0, 0, 0);
        }
        /// <summary>
        /// Shows the given entries all at once. _lstItems starts as a full copy of the list, so
        /// nothing is left to load and load-more is off.
        /// </summary>
        public void Show(List<AdressNachlader> Itms)
        {
            _adressGruppierungBeachten = false;
            txtSuchHandler.SearchBoxVisibility = SearchBoxVisibility.Hidden;
            this._lstLazyList = new List<AdressNachlader>();
            _lstLazyList.AddRange(Itms.ToList());
            _lstItems = new ObservableCollection<AdressNachlader>(_lstLazyList);
            lstErgebnis.IsLoadMoreEnabled = false;
            lstErgebnis.ItemsSource = _lstItems;
        }
        /// <summary>
        /// Does its work only on the first appearance. Without items it focuses the search box when
        /// that is expanded. With items from a Show call it attaches the list and scrolls toward
        /// the first highlighted entry.
        /// </summary>
        private void FrmAdressverwaltung_Appearing(object sender, EventArgs e)
        {
            if (_firstAppearing)
            {
                _firstAppearing = false;
                lstErgebnis.IsLoadMoreEnabled = false;

                if (_lstItems == null)
                {
                    if (txtSuchHandler.SearchBoxVisibility == SearchBoxVisibility.Expanded)
                    {
                        txtSuchHandler.Focus();
                    }
                }
                else
                {
                    lstErgebnis.ItemsSource = _lstItems;
                    Assigne_lstErgebnis_to_scrollerContent();

                    var tmpAdn = _lstItems.Where(x => x.Highlight).FirstOrDefault();

                    if (tmpAdn != null)
                    {
                        var index = _lstItems.IndexOf(tmpAdn);

                        if (index >= 0)
                        {
                            // Aims five rows past the highlighted entry when the list is long
                            // enough: a highlight at index 3 in 20 items gives 8, while in 6 items
                            // it stays 3.
                            if (_lstItems.Count >= index + 5)
                            {
                                index = index + 5;
                            }

                            // ScrollTo takes the view's item handle, not the source index.
                            index = lstErgebnis.GetItemHandle(index);

                            // The list was only just attached, so this waits 250 ms off the UI
                            // thread and then scrolls on the main thread.
                            Task.Run(async () =>
                            {
                                await Task.Delay(250);
                                await MainThread.InvokeOnMainThreadAsync(() =>
                                {
                                    lstErgebnis.ScrollTo(index);
                                });
                            });
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Shows a cancellable progress dialog, checks the server connection, then runs two
        /// searches at once with the flag false and true. Hits from the first search get the group
        /// Kunden and hits from the second get Privat, in that order, all in _lstLazyList. The view
        /// gets an empty _lstItems and fills through LoadMore. Blank input does nothing, and
        /// exceptions are only logged.
        /// </summary>
        public async Task StarteSucheAsync(string Suchbegriff)
        {
            try
            {
                log.TraceStart(nameof(StarteSucheAsync));

                if (!string.IsNullOrWhiteSpace(Suchbegriff))
                {
                    Suchbegriff = Suchbegriff.Trim();

                    using (System.Threading.CancellationTokenSource tokenSource = new System.Threading.CancellationTokenSource())
                    {
                        using (var frmp = new IXRITRA.XF.Forms.Progress.frmProgress(tokenSource))
                        {
                            frmp.Show(Konstanten.Texte.Dialoge_Fortschritt_Suchmeldung);
                            if (await Konstanten.GeorgRS.IstVerbundenAsync(tokenSource))
                            {
                                Suchbegriff = "'" + Suchbegriff;
                                var task1 = Konstanten.GeorgRS.Adressverwaltung.SucheAsync(Suchbegriff, false);
                                var task2 = Konstanten.GeorgRS.Adressverwaltung.SucheAsync(Suchbegriff, true);

                                // Both lists are replaced only after both searches finish, so a
                                // failing search leaves the previous result in place.
                                await Task.WhenAll(task1, task2);

                                //Daten für die Listenanzeige 
                                _lstItems = new ObservableCollection<AdressNachlader>();
                                _lstLazyList = new List<AdressNachlader>();

                                //zeige Ergebnisse aus der Institution FIRMA
                                if ((task1.Result != null) && (task1.Result.Any()))
                                {
                                    foreach (AdressNachlader id in task1.Result.Select(x => new AdressNachlader(x, Konstanten.GeorgRS, "Kunden")))
                                    {
                                        _lstLazyList.Add(id);
                                    }
                                }
                                //zeige Ergebnisse aus der Institution Privat
                                if ((task2.Result != null) && (task2.Result.Any()))
                                {
                                    foreach (AdressNachlader id in task2.Result.Select(x => new AdressNachlader(x, Konstanten.GeorgRS, "Privat")))
                                        _lstLazyList.Add(id);
                                }

                                lstErgebnis.IsLoadMoreEnabled = true;
                                lstErgebnis.ItemsSource = _lstItems;

                                Assigne_lstErgebnis_to_scrollerContent();

                                lstErgebnis.Focus();
                            }
                            else
                            {
                                // A cancelled token suppresses the unreachable-server message.
                                if (!tokenSource.IsCancellationRequested)
                                {
                                    log.Information("Adressverwaltung; keine Verbindung zum GEORG-Server");
                                    await DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_ServerNichtErreichbar, Konstanten.Texte.Dialoge_OK);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Puts the list into the scroller only once; later calls leave the scroller as it is.
        /// </summary>
        private void Assigne_lstErgebnis_to_scrollerContent()
        {
            if (scroller.Content == null)
            {
                scroller.Content = lstErgebnis;
            }
        }
    }
}
