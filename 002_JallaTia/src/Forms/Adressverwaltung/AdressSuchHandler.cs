/*
 * Search bar for the address management shell that stays expanded, shows no result list, and
 * passes the confirmed query to the shell's search.
 */
using IXRITRA.XF.Controls;
using Xamarin.Forms;

namespace JallaTia.Forms.Adressverwaltung
{
    public class AdressSuchHandler : SearchHandler
    {
        private frmAdressverwaltungShell AdrVerwaltung;

        public AdressSuchHandler(frmAdressverwaltungShell AdrVerwaltung)
        {
            this.AdrVerwaltung = AdrVerwaltung;
            SearchBoxVisibility = SearchBoxVisibility.Expanded;
            IsSearchEnabled = true;
            ShowsResults = false;

            Placeholder = Konstanten.Texte.SuchleistenPlatzhalter_Addressverwaltung;
            FontFamily = GsControls.GetFontFamily(eFont.Regular);
            FontSize = GsControls.GetNamedSize(NamedSize.Medium, typeof(Entry));
        }

        protected override async void OnQueryConfirmed()
        {
            string Suchbegriff = Query;
            await AdrVerwaltung.StarteSucheAsync(Suchbegriff);
            // Writes the confirmed text back after the awaited search, so the box shows the term
            // that was searched.
            Query = Suchbegriff;
        }
    }
}
