/*
 * Shows the material usages of the current order as a scrolling list of ctrlMaterial rows and
 * keeps that list in step with the order's MaterialVerbrauche collection. Both the toolbar's add
 * item and the first appearing with an empty collection add a new entry to the collection. The
 * CollectionChanged handler then creates the row, scrolls to it and opens its material picker.
 * Rows delete themselves by removing their entry, which the same handler mirrors. The order is
 * saved whenever the page disappears.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using JallaTia.Forms.Controls;
using JallaTia.Data.Datenhaltung.DORRENIX_TIM_Stundenzettel;
using System.Linq;
using System.Collections.Specialized;
using JallaTia.Manager;

namespace JallaTia.Forms.Stechuhr.Auftrag.Material
{
    class frmMaterial : GsDORRENIXContentPage
    {
        StackLayout lstItems;
        ScrollView pnlScroller;

        bool FirstAppearing;

        public frmMaterial()
        {
            FirstAppearing = true;

            Title = Konstanten.Texte.Titel_Materialerfassung;

            ToolbarItems.Add(new ToolbarItem(Konstanten.Texte.TBI_Hinzufügen, null, () => Hinzufügen()));

            StackLayout frmMain = new StackLayout();
            frmMain.Children.Add(new ctrlAuftragHeader(true));

            lstItems = new StackLayout() { Margin = new Thickness(0), VerticalOptions = LayoutOptions.FillAndExpand};
            // Rows are built from the collection in collection order, so each row's index in
            // lstItems matches its entry's index in the collection.
            DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.MaterialVerbrauche.MaterialVerbrauche.CollectionChanged += Materialliste_CollectionChanged;
            pnlScroller = new ScrollView() { Content = lstItems, VerticalOptions = LayoutOptions.FillAndExpand };
            frmMain.Children.Add(pnlScroller);

            Content = GsDORRENIXPapierHintergrund.Erstellen(frmMain, true);
            BindingContext = DORRENIXStechuhrmanager.AktuellerAuftrag;

            Disappearing += frmMaterial_Disappearing;

            ResetListe();
        }

        private void Materialliste_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only the first new item is used. Hinzufügen adds one entry at a time at the
                    // end, so appending the control keeps the indices aligned.
                    ctrlMaterial ctrlNeu = new ctrlMaterial() { BindingContext = e.NewItems[0] as DORRENIX_TIM_Stundenzettel_Material_Verbrauch };
                    lstItems.Children.Add(ctrlNeu);
                    pnlScroller.ScrollToAsync(lstItems.Children.Last(), ScrollToPosition.MakeVisible, false);
                    ctrlNeu.ZeigeDropDown();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Relies on the rows being in the same order as the collection entries.
                    lstItems.Children.RemoveAt(e.OldStartingIndex);
                    break;
                // Other actions, such as Replace, Move or Reset, leave the rows unchanged.
                default:
                    break;
            }
        }

        private void ResetListe()
        {
            lstItems.Children.Clear();

            foreach (var Material in DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.MaterialVerbrauche.MaterialVerbrauche)
                lstItems.Children.Add(new ctrlMaterial() { BindingContext = Material });
        }


        /// <summary>
        /// Saves the order each time the page is left, including the quantities and materials
        /// edited in the rows.
        /// </summary>
        void frmMaterial_Disappearing(object sender, EventArgs e)
        {
            DORRENIXStechuhrmanager.AktuellerAuftrag.Speichern();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            // Only when the order has no material yet. After a 100 ms delay, a first entry is
            // added on the main thread, and through CollectionChanged that opens its material
            // picker.
            if (FirstAppearing && !DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.MaterialVerbrauche.MaterialVerbrauche.Any())
            {
                await Task.Run(async () =>
                  {
                      {
                          await Task.Delay(100);
                          await MainThread.InvokeOnMainThreadAsync(() => Hinzufügen());
                      }
                  });
                
            }
        }

        /// <summary>
        /// Each new entry starts at quantity 1, the first value in the row's quantity picker.
        /// </summary>
        private void Hinzufügen()
        {
            DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.MaterialVerbrauche.MaterialVerbrauche.Add(new DORRENIX_TIM_Stundenzettel_Material_Verbrauch() { Anzahl = 1 });
        }
    }
}
