/*
 * Lists the document-exchange entries (DORRENIX_DokEx) of the current job held by
 * DORRENIXAuftragsprojektmanager.Instanz, either the root of its RemoteDokEx or one subfolder
 * passed to the second constructor. Tapping a folder pushes a new instance of the page for it, and
 * tapping a photo opens a gallery of the listed photos. Tapping any other file downloads it
 * through SaveWithCache and then shows it either as a point list or through the system launcher.
 * The list is rebuilt through the Anzeigen overloads when the toolbar reports a refreshed job,
 * when the manager's Auftrag property changes, or when the page reappears after OnDisappearing
 * cleared DokexGeladen.
 */
using IXRITRA.Funktionen;
using IXRITRA.Logging;
using IXRITRA.XF.Forms.Progress;
using JallaTia.CompilerErweiterung;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_DokEx;
using JallaTia.Forms.Auftrag.DokExGallery;
using JallaTia.Forms.Controls;
using JallaTia.Klassen;
using JallaTia.Manager;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JallaTia.Forms.Auftrag
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmDokEx : GsDORRENIXContentPage
    {
        #region Felder

        /// <summary>
        /// Set after the constructor or OnAppearing attaches the handlers, and cleared by
        /// OnDisappearing after it detaches them.
        /// </summary>
        bool AuftragAktualisiertBereitsZugewiesen;
        /// <summary>
        /// Set by the list overload of Anzeigen once ItemsSource is filled and cleared in
        /// OnDisappearing, so OnAppearing reloads only if the page has not loaded yet or was
        /// hidden.
        /// </summary>
        bool DokexGeladen;

        private ILogger logger;
        private ctrlAuftragToolbar toolbar;
        /// <summary>
        /// Null on the root page. On a subfolder page it is the shown folder, replaced by its
        /// re-resolved instance on each refresh and set back to null if that folder is no longer
        /// found.
        /// </summary>
        private DORRENIX_DokEx? _aktuellerOrdner = null;
        #endregion

        private ILogger log { get; }

        /// <summary>
        /// When true the list shows only files whose name ends in .eml and no folders; when false
        /// it shows folders and every file except .eml ones. The value is read only when the list
        /// overload of Anzeigen runs, so changing it does not redraw the list by itself.
        /// </summary>
        public static readonly BindableProperty NurEmailsAnzeigenProperty = BindableProperty.Create(nameof(NurEmailsAnzeigen), typeof(bool), typeof(frmDokEx), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

        public Boolean NurEmailsAnzeigen
        {
            get => (Boolean)GetValue(NurEmailsAnzeigenProperty);
            set => SetValue(NurEmailsAnzeigenProperty, value);
        }


        public frmDokEx()
        {
            log = Serilog.Log.ForContext<frmDokEx>();
            logger = IXRITRA.Logging.SerilogExtension.Logger.ForContext<frmDokEx>();

            InitializeComponent();

            logger.TraceStart(".ctor");

            logger.Debug("aktueller Ordner {0}", "Stamm");

            this.Title = Konstanten.Texte.Titel_DokEx;
            // Setting the binding context runs OnBindingContextChanged, which subscribes to the
            // manager and fills the list if the job has RemoteDokEx; _aktuellerOrdner is still
            // null here, so the root is shown.
            this.BindingContext = DORRENIXAuftragsprojektmanager.Instanz;
            this.lstDokEx.RowHeight =  65;
            this.lstDokEx.ItemTapped += LstDokEx_ItemTapped;
            toolbar = new ctrlAuftragToolbar(this);

            toolbar.AuftragAktualisiert += this.AuftragAktualisiert;
            toolbar.SetToolbarItems();
            // The refresh button stays in the visible toolbar while the filter-list button moves
            // to the overflow menu.
            toolbar.btnAktualisieren.Order =    ToolbarItemOrder.Primary;
            toolbar.btnFilterlisteAnzeigen.Order =    ToolbarItemOrder.Secondary;

            // Set here because the constructor already attached the handlers; this keeps
            // OnAppearing from attaching them a second time.
            AuftragAktualisiertBereitsZugewiesen = true;
        }

        /// <summary>
        /// Runs the root constructor first, so the job's root may already be drawn; the folder's
        /// entries set below then replace it, and later refreshes re-resolve this folder through
        /// _aktuellerOrdner.
        /// </summary>
        public frmDokEx(DORRENIX_DokEx itm) : this()
        {
            logger.TraceStart(".ctor");

            logger.Debug("aktueller Ordner {0}", itm.Pfad);
            _aktuellerOrdner = itm;

            this.toolbar.ClearToolbarItemsDokEx();
            this.Title = itm.Name;

            ctrlAuftragHeader.HeightRequest = KonstantenUndFunktionen.GrößeBerechnen( 20);
            this.Anzeigen(itm.Einträge);
        }

        #region Events
        /// <summary>
        /// Raised by the toolbar's refresh; the job goes through the same subfolder re-resolution
        /// as a change of the manager's Auftrag.
        /// </summary>
        private void AuftragAktualisiert(object sender, DORRENIX_Auftrag auftrag)
        {
            Anzeigen(auftrag);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The handlers are detached while hidden so a refresh or job change on another page does
            // not redraw this one and a closed page is not kept by the manager; OnAppearing attaches
            // them again using the flag reset here.
            toolbar.AuftragAktualisiert -= this.AuftragAktualisiert;
            DORRENIXAuftragsprojektmanager.Instanz.PropertyChanged -= FrmDokEx_PropertyChanged;
            AuftragAktualisiertBereitsZugewiesen = false;
            DokexGeladen = false;
        }

        protected override void OnAppearing()
        {
            try
            {
                log.TraceStart("OnAppearing");

                base.OnAppearing();

                if (!AuftragAktualisiertBereitsZugewiesen)
                {
                    toolbar.AuftragAktualisiert += this.AuftragAktualisiert;
                    DORRENIXAuftragsprojektmanager.Instanz.PropertyChanged += FrmDokEx_PropertyChanged;
                    AuftragAktualisiertBereitsZugewiesen = true;
                }

                if (!DokexGeladen)
                {

                    // The old list is replaced by an empty one before reloading, so a page shown
                    // again never keeps entries from an earlier job even if the reload below
                    // returns early.
                    if (lstDokEx.ItemsSource != null)
                    {
                        lstDokEx.ItemsSource = new List<DokExFileSystem>();
                    }

                    // Both early returns leave the emptied list and keep DokexGeladen false, so
                    // the next OnAppearing tries the load again.
                    if (DORRENIXAuftragsprojektmanager.Instanz.Auftrag == null)
                    {
                        log.Warning("Manager.DORRENIXAuftragsprojektmanager.Instanz.Auftrag IS NULL");
                        return;
                    }

                    if (DORRENIXAuftragsprojektmanager.Instanz.Auftrag.RemoteDokEx == null)
                    {
                        log.Warning("Manager.DORRENIXAuftragsprojektmanager.Instanz.Auftrag IS NULL");
                        return;
                    }


                    // Anzeigen with the job ends in the list overload, which sets DokexGeladen
                    // true.
                    Anzeigen(DORRENIXAuftragsprojektmanager.Instanz.Auftrag);
                }
            }
            catch(Exception ex)
            {
                // Errors while attaching or loading are logged and not rethrown, so the page still
                // appears, possibly with an empty list.
                log.Error(ex);
            }
        }

        private async void LstDokEx_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                // Clearing the selection at once lets the same row be tapped again.
                this.lstDokEx.SelectedItem = null;
                var eintrag = (DokExFileSystem)e.Item;

                if (eintrag != null)
                {
                    // Entries of type Ordner are folders and open a new instance of this
                    // page on the navigation stack.
                    if (eintrag.DORRENIX_DokEx.Typ == DORRENIX_DokEx.SystemEntry.Ordner)
                        await Shell.Current.Navigation.PushAsync(new frmDokEx(eintrag.DORRENIX_DokEx), false);
                    else
                    if (eintrag.IstFoto())
                    {
                        // Every assignment in this class sets a List<DokExFileSystem>, so the cast
                        // matches. The gallery gets the photos of the shown list in display order
                        // and starts at the tapped one; for example, entries [folder A, foto1,
                        // doc.pdf, foto2] give [foto1, foto2].
                        List<DokExFileSystem> einträge = (List<DokExFileSystem>)lstDokEx.ItemsSource;
                        List<DORRENIX_DokEx> fotos = new List<DORRENIX_DokEx>();

                        for (int i = 0; i <= einträge.Count - 1; i++)
                        {
                            if (einträge[i].IstFoto())
                                fotos.Add(einträge[i].DORRENIX_DokEx);
                        }
                        await Shell.Current.Navigation.PushAsync(new frmDokexGallery(fotos, eintrag.DORRENIX_DokEx));
                    }
                    else
                    {

                        // The token source goes to both the progress form and the connection
                        // check, and both are disposed when this block is left.
                        using var tokenSource = new CancellationTokenSource();
                        using var frmp = new frmProgress(tokenSource);
                        frmp.Titel = Konstanten.Texte.Dialoge_Fortschritt_DateiLaden;

                        if (await Konstanten.GeorgRS.IstVerbundenAsync(tokenSource))
                        {
                            // Only a non-blank path to an existing file goes on to be opened;
                            // otherwise the tap ends without a message.
                            var Ziel = await eintrag.DORRENIX_DokEx.SaveWithCache(true);
                            if (!string.IsNullOrWhiteSpace(Ziel) && File.Exists(Ziel))
                            {

                                var einfachÖffnen = true;
                                //Prüfung ob lokal etws weiteres gemacht werden kann
                                if (Path.GetExtension(Ziel).ToLower().EndsWith(".csv"))
                                {
                                    // The extension test is done on the lower-cased name, so .CSV
                                    // counts too, and the whole file is read into memory for
                                    // parsing.
                                    string[] lines = File.ReadLines(Ziel).ToArray();


                                    if (lines.Any())
                                    {
                                        // The first line serves as a marker, and either spelling
                                        // is accepted. The point-list page is shown only if
                                        // parsing yields at least one point; an empty or
                                        // unparsable file goes to the launcher instead.
                                        if (lines[0] == "Geo8PktList" || lines[0] == "GEOPktLst")
                                        {
                                            var klasPunktListe = GEO8PktListe.FromCsv(lines);
                                            if (klasPunktListe != null && klasPunktListe.Punkte != null && klasPunktListe.Punkte.Any())
                                            {
                                                einfachÖffnen = false;
                                                var frm = new frmGEO8PktLst();
                                                frm.BindingContext = klasPunktListe;
                                                await AppShell.Instanz.Navigation.PushAsync(frm);
                                            }

                                        }

                                    }
                                }

                                // Hands the local file to whatever app the system associates with
                                // it.
                                if (einfachÖffnen)
                                    await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(Ziel) });
                            }
                        }
                        else
                        {
                            // A cancelled check ends silently; only an unreachable server closes
                            // the progress form and shows the alert.
                            if (!tokenSource.IsCancellationRequested)
                            {

                                log.Debug("DokEx; keine Verbindung zum GEORG-Server");
                                frmp.Close();
                                await this.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_ServerNichtErreichbar, Konstanten.Texte.Dialoge_OK);
                            }
                        }
                    }

                }

            }
        }

        #endregion

        #region Methoden


        /// <summary>
        /// The page itself is bound to the project manager, so every change of its Auftrag property
        /// is followed via FrmDokEx_PropertyChanged while the page is shown.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                (BindingContext as DORRENIXAuftragsprojektmanager).PropertyChanged += FrmDokEx_PropertyChanged;

                // The list is drawn here only when the job and its RemoteDokEx exist; otherwise
                // the current list stays.
                if ((BindingContext as DORRENIXAuftragsprojektmanager).Auftrag != null &&
                    (BindingContext as DORRENIXAuftragsprojektmanager).Auftrag.RemoteDokEx != null)
                {
                    Anzeigen((BindingContext as DORRENIXAuftragsprojektmanager).Auftrag);
                }
            }
        }

        private void FrmDokEx_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes of the manager are ignored, and the job is read from the
            // singleton, not from sender.
            if (e.PropertyName == nameof(DORRENIXAuftragsprojektmanager.Auftrag))
            {
                Anzeigen(DORRENIXAuftragsprojektmanager.Instanz.Auftrag);
            }
        }

        /// <summary>
        /// A null job, or one without RemoteDokEx, empties the list. On the root page the job's whole
        /// RemoteDokEx is shown; on a subfolder page only that folder's entries.
        /// </summary>
        public void Anzeigen(DORRENIX_Auftrag auftrag)
        {
            if (auftrag != null && auftrag.RemoteDokEx != null)
            {
                if (_aktuellerOrdner == null)
                    Anzeigen(auftrag.RemoteDokEx);
                else
                {

                    // Re-resolve the open subfolder by Pfad in the refreshed job's RemoteDokEx,
                    // because the old DORRENIX_DokEx instance is stale after a refresh. The folders'
                    // entries are searched too, so a deeper folder is found again.
                    DORRENIX_DokEx OrdnerSuchen(List<DORRENIX_DokEx> einträge) => einträge.Where(x => x.Pfad == _aktuellerOrdner.Pfad).FirstOrDefault() ?? einträge.Select(x => OrdnerSuchen(x.Einträge)).FirstOrDefault(x => x != null);
                    // Search is depth-first in list order and returns the first Pfad match. For a
                    // folder opened two levels down, no top-level entry matches, so the search
                    // descends into the first top-level folder and finds it among that folder's
                    // entries.
                    _aktuellerOrdner = OrdnerSuchen(auftrag.RemoteDokEx);

                    if (_aktuellerOrdner == null)
                    {
                        // _aktuellerOrdner is now null, so later refreshes of this page show the
                        // root of RemoteDokEx.
                        lstDokEx.ItemsSource = new List<DokExFileSystem>();
                    }
                    else
                        Anzeigen(_aktuellerOrdner.Einträge);

                }
            }
            else
                lstDokEx.ItemsSource = new List<DokExFileSystem>();
        }

        /// <summary>
        /// Folders come first, sorted by name, then files sorted by Datum and then Name. For
        /// example, [file b.pdf dated 2, folder Z, file a.eml dated 1, folder M, file c.pdf dated
        /// 1] gives M, Z, c.pdf, b.pdf when NurEmailsAnzeigen is false, and only a.eml when it is
        /// true.
        /// </summary>
        public void Anzeigen(List<DORRENIX_DokEx> Einträge)
        {
            var Dateien = new List<DokExFileSystem>();
            if (!NurEmailsAnzeigen)
            {
                foreach (var folder in Einträge.Where(x => x.Typ == DORRENIX_DokEx.SystemEntry.Ordner).OrderBy(x => x.Name))
                {
                    Dateien.Add(new DokExFileSystem(folder));
                }
            }
            foreach (var folder in Einträge.Where(x => x.Typ == DORRENIX_DokEx.SystemEntry.Datei).OrderBy(x => x.Datum).ThenBy(x => x.Name))
            {
                if ((NurEmailsAnzeigen && folder.Name.ToLower().EndsWith(".eml")) ||
                    (!NurEmailsAnzeigen && !folder.Name.ToLower().EndsWith(".eml")))
                    Dateien.Add(new DokExFileSystem(folder));
            }

            // A new list replaces the whole source instead of updating it, and DokexGeladen is set
            // even when the list is empty.
            lstDokEx.ItemsSource = Dateien;
            DokexGeladen = true;
        }
        #endregion
    }
}
