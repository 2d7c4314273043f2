/*
 * Shows the result list of a full-text order filter as a pageable list whose data lives in a
 * static manager shared by every instance of this page. The constructor keeps that manager when it
 * receives the same result list object again; otherwise it builds a new one, and then binds the
 * page to it. When the page appears, the manager reloads around the current order if needed, and
 * the page selects and centres that order. Scrolling near either loaded edge shows a button that
 * loads 50 more entries above or below. Tapping an entry loads that order if it is a different
 * one, then leaves the page.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Filter;
using JallaTia.Forms.Controls;
using JallaTia.Manager;
using IXRITRA.Logging;
using IXRITRA.XF.Forms.Progress;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JallaTia.Forms.Auftrag
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmAuftragsfilterListe : GsDORRENIXContentPage
    {

        //  Statische Initialisierung des Loggers

        static readonly Serilog.ILogger log = Serilog.Log.ForContext<frmAuftragsfilterListe>();

        //  Statische Vaiablen

        private static DORRENIXAuftragsFilterListeManager AufFListe;

        //  Sonstige Variablen

        private frmProgress frmProgress;

        //  Variablen für Sprungschutz in Schleife (aktives Ebne von noch nicht geladener Liste)

        private int BackJumpProtectionT;    //  Oben (Top)    
        /// <summary>
        /// Both counters are set to 5 when an edge is reached and counted down by later item
        /// appearances, so a button only hides after five appearances away from its edge.
        /// </summary>
        private int BackJumpProtectionB;    //  Unten (Bottom)

        //  Konstruktor

        public frmAuftragsfilterListe(string FilterBezeichnung, List<DORRENIX_Filter_Ergebnis> lstVolltextFilterSuchergebnis)
        {
            InitializeComponent();

            ctrlHintergrund.TabletSinglePage = true;

            // This compares list references, not contents, so passing the same list object again
            // keeps the existing manager and the window it has already loaded.
            if (AufFListe == null || lstVolltextFilterSuchergebnis != AufFListe.FilterErgebnis)
            {
                AufFListe = new DORRENIXAuftragsFilterListeManager(lstVolltextFilterSuchergebnis);
            }
                        
            BindingContext = AufFListe;
            // The count comes from the full result list passed in, so "Offen" with 120 hits gives
            // the title "Offen (120)".
            Title = FilterBezeichnung + " (" + lstVolltextFilterSuchergebnis.Count().ToString() + ")";

            // The dialog is created once per page and then shown or closed each time the manager's
            // IsLoading changes.
            frmProgress = new frmProgress();

        }

        /// <summary>
        /// Listener zur Änderung von Properties im Manager
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AufFListe_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to any other property of the manager are ignored.
            if (e.PropertyName.Equals("IsLoading") == true)
            {
                if (AufFListe.IsLoading == true)
                {
                    frmProgress.Titel = Konstanten.Texte.Dialoge_Fortschritt_AuftragslisteLaden;
                    frmProgress.Show();
                }
                else
                {
                    frmProgress.Close();
                }
            }
        }

        /// <summary>
        /// Beim Anzeigen des Formulars
        /// </summary>
        protected override async void OnAppearing()
        {

            base.OnAppearing();

            // Ggf nachladen

            await AufFListe.NeuAufbauenWennIDNichtEnthaltenAsync(FilterListe, -1, 50);

            // Ggf. zentrieren

            try
            {
                // FirstOrDefault gives null if the current order is not in the loaded list, and
                // the cast on the next line then passes that null to CenterElementInList.
                FilterListe.SelectedItem = AufFListe.AuftragsFilterListe.Where(x => x.ID.Equals(DORRENIXAuftragsprojektmanager.Instanz.Auftrag.AufId)).FirstOrDefault();
                AufFListe.CenterElementInList(FilterListe, (DORRENIX_Filter_Ergebnis)FilterListe.SelectedItem);
            }
            catch (Exception ex)
            {
                // Wenn das selektierte Element merkwürdigerweise nicht gefunden wird                

                log.Error(ex);

                // If selecting or centring fails, the bound list is emptied.
                AufFListe.AuftragsFilterListe.Clear();
            }


            // The handler is attached only after loading and centring have finished, and
            // OnDisappearing detaches it, so each appearance of the page attaches it exactly once.
            FilterListe.ItemAppearing += FilterListe_ItemAppearing;

        }

        /// <summary>
        /// Beim Verlassen des Forms entsubscriben
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            FilterListe.ItemAppearing -= FilterListe_ItemAppearing;
        }

        /// <summary>
        /// Aktion: Ende der Darstellung erreicht
        /// </summary>
        private void FilterListe_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

            // Buttons anzeigen

            if (!AufFListe.StartOfList)
            { 
                // Indexes 0 to 3 count as the top edge; this only applies while the start of the
                // list is not loaded.
                if (e.ItemIndex <= 3)
                {
                    ButtonOben.IsVisible = true;
                    BackJumpProtectionT = 5;
                }
                else
                {
                    // For example, after index 2 arms the counter, the next five appearances
                    // beyond index 3 count it down to 0, and the sixth hides the button.
                    if (BackJumpProtectionT > 0)
                    {
                        BackJumpProtectionT--;
                    }
                    else
                    {
                        ButtonOben.IsVisible = false;
                    }
                }
            }

            if (!AufFListe.EndOfList)
            { 
                // With 100 loaded entries, indexes 97 to 99 count as the bottom edge.
                if (e.ItemIndex >= AufFListe.AuftragsFilterListe.Count - 3)
                {
                    ButtonUnten.IsVisible = true;
                    BackJumpProtectionB = 5;
                }
                else
                {
                    if (BackJumpProtectionB > 0)
                    {
                        BackJumpProtectionB--;
                    }
                    else
                    {
                        ButtonUnten.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Lädt die Aufträge oberhalb des Anfangs nach
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ObenNachladen(object sender, System.EventArgs e)
        {
            // The button is hidden before loading; ItemAppearing shows it again if the list is
            // still not at its start.
            ButtonOben.IsVisible = false;
            await AufFListe.LoadTopAsync(FilterListe, 50);
        }

        /// <summary>
        /// Lädt die Aufträge unterhalb des Endes nach
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void UntenNachladen(object sender, System.EventArgs e)
        {
            ButtonUnten.IsVisible = false;
            // Unlike LoadTopAsync, this call is not given the ListView.
            await AufFListe.LoadBottomAsync(50);
        }

        private void FilterListe_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        private async void ViewCell_Tapped(object sender, System.EventArgs e)
        {
            using (CancellationTokenSource cts = new CancellationTokenSource())
            {
                // This local dialog hides the field of the same name and is disposed when the
                // block ends, after the fetch.
                using (frmProgress frmProgress = new frmProgress())
                {
                    frmProgress.Show();

                    // Relevanten Auftrag abholen

                    DORRENIX_Filter_Ergebnis DerKlickEintrag = (DORRENIX_Filter_Ergebnis)((ViewCell)sender).BindingContext;

                    // The order is fetched only when a different one was tapped; otherwise the
                    // current order stays as it is.
                    if (DORRENIXAuftragsprojektmanager.Instanz.Auftrag.AufId != DerKlickEintrag.ID)
                    {
                        DORRENIXAuftragsprojektmanager.Instanz.Auftrag = await Konstanten.GeorgRS.Auftragsverwaltung.GetGeorgAuftragAsync(DerKlickEintrag.ID, cts);
                    }

                }
            }


            // The page is popped in both cases, after the progress dialog has been disposed.
            await AppShell.Instanz.Navigation.PopAsync(true);

        }
    }
}
