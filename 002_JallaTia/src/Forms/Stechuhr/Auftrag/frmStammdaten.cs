/*
 * Shows the master data of the order in DORRENIXStechuhrmanager.AktuellerAuftrag, which is also
 * the page's binding context. The constructor builds a three-row grid of order header, button list
 * and scrollable master data inside a paper background. It also adds a toolbar item that opens the
 * order in maps when it has a valid coordinate and otherwise shows an alert. OpenMapPage, reached
 * through KarteAnzeigen, performs the same check.
 */
using JallaTia.Forms.Controls;
using JallaTia.Manager;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Betriebssystem = IXRITRA.XF.Funktionen.Betriebssystem;

namespace JallaTia.Forms.Stechuhr.Auftrag
{
    class frmStammdaten : GsDORRENIXContentPage
    {
        ctrlAuftragHeader ctrlKopf;

        public frmStammdaten()
        {
            // The binding context is the order that is current at construction, while the toolbar
            // action reads AktuellerAuftrag again when tapped.
            this.BindingContext = DORRENIXStechuhrmanager.AktuellerAuftrag;
            Title = Konstanten.Texte.Titel_Auftragsdaten;
            this.ToolbarItems.Add(new ToolbarItem(Konstanten.Texte.TBI_Navigation, Konstanten.Icons.Karte.Farbig, () =>
             {
                 Konstanten.JoinableTaskFactory.RunAsync(async () =>
                 {
                     if (DORRENIXStechuhrmanager.AktuellerAuftrag.Koordinate.istOKUndKoordinateVorhanden())
                     {
                         await KonstantenUndFunktionen.InGoogleMapsAnzeigenAsync(DORRENIXStechuhrmanager.AktuellerAuftrag);
                     }
                     else
                     {
                         await DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORG, Konstanten.Texte.Dialoge_Nachricht_KeineKoordinaten, Konstanten.Texte.Dialoge_OK);
                     }
                 });
             }, ToolbarItemOrder.Primary, 0));

            Grid gridMain = new Grid();
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // The two Auto rows take their content height and the Star row gives the remaining
            // space to the scroll view, so only the master data scrolls.
            gridMain.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

            gridMain.VerticalOptions = LayoutOptions.FillAndExpand;
            
            ctrlKopf = new ctrlAuftragHeader();
            ctrlKopf.Margin = new Thickness(0, 0, 0, 20);
            gridMain.Children.Add(ctrlKopf, 0, 0);
            gridMain.Children.Add(new GridButtonListe(), 0, 1);
            gridMain.Children.Add(new ScrollView() { Content = new GridStammdaten() }, 0, 2);
            

            this.Content = GsDORRENIXPapierHintergrund.Erstellen(gridMain);
        }

        private void BtnAktion_Clicked(object sender, EventArgs e)
        {
            // Looks up an installed app by the given identifier and reports the result in a plain
            // alert on the current Shell page.
            if(Betriebssystem.IstAnwendungInstalliert("de.ixritra.geomobilelt"))
            {
                Shell.Current.CurrentPage.DisplayAlert("IST installiert", "", "OK");
            }
            else
            {
                Shell.Current.CurrentPage.DisplayAlert("nicht installiert","","OK");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void KarteAnzeigen()
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                await OpenMapPage();
            });
        }

        private async Task OpenMapPage()
        {
            if (DORRENIXStechuhrmanager.AktuellerAuftrag.Koordinate.istOKUndKoordinateVorhanden())
            {
                await KonstantenUndFunktionen.InGoogleMapsAnzeigenAsync(DORRENIXStechuhrmanager.AktuellerAuftrag);
            }
            else
            {
                await DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORG, Konstanten.Texte.Dialoge_Nachricht_KeineKoordinaten, Konstanten.Texte.Dialoge_OK);
            }
        }
    }
}
