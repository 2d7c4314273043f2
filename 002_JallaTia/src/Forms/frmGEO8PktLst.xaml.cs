/*
 * Page listing GEO8 points: tapping a row opens that point's number and coordinate in Google Maps,
 * then clears the selection.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static JallaTia.Klassen.GEO8PktListe;

namespace JallaTia.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmGEO8PktLst : ContentPage
    {
        public frmGEO8PktLst()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        private async void lstPunkte_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                GEO8Punkt Punkt = e.SelectedItem as GEO8Punkt;

                // The "as" cast yields null for items that are not GEO8Punkt, so those rows open
                // nothing but are still deselected.
                if (Punkt != null)
                {
                    await KonstantenUndFunktionen.InGoogleMapsAnzeigenAsync(Punkt.Punktnummer, Punkt.Koordinate);
                }

                // Clearing the selection lets the same row be tapped again, and the
                // selection-changed event this raises arrives with a null item, which the outer
                // check ignores.
                lstPunkte.SelectedItem = null;
            }
        }
    }
}
