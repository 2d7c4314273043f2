/*
 * Builds one editable row for a material usage entry: a material picker and a quantity picker
 * bound to the row's BindingContext, plus a delete button. Removing a row never touches the UI
 * directly. It removes the entry from the current order's MaterialVerbrauche collection, and the
 * page listening to that collection drops the row. A row still without a material when its picker
 * loses focus is removed, so a freshly added row that is dismissed without a choice disappears
 * again.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using JallaTia.Data.Datenhaltung.DORRENIX_TIM_Stundenzettel;
using JallaTia.Forms.Controls;
using JallaTia.Converter;
using IXRITRA.XF.Controls;
using JallaTia.Manager;

namespace JallaTia.Forms.Stechuhr.Auftrag.Material
{
    /// <summary>
    /// One row per material usage: picker for the material and quantity, plus a delete button.
    /// BindingContext must be a DORRENIX_TIM_Stundenzettel_Material_Verbrauch.
    /// </summary>
    class ctrlMaterial : Grid
    {
        /// <summary>
        /// Kept as a field so ZeigeDropDown can focus it after the row has been added to the page.
        /// </summary>
        GsComboxBox cmbMaterialAuswahl;

        public ctrlMaterial()
        {
            HeightRequest = KonstantenUndFunktionen.GrößeBerechnen(33.3);

            ColumnDefinitions.Add(new ColumnDefinition());
            // Two rows: the material line sits in row 0 and the quantity and delete line in row 1,
            // which is set at the end of the constructor.
            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition());

            Image img = new Image();
            img.Source = Konstanten.Icons.MaterialItem.Farbig;
            Children.Add(img);

            cmbMaterialAuswahl = new GsComboxBox();
            cmbMaterialAuswahl.Unfocused += CmbMaterialAuswahl_Unfocused;
            cmbMaterialAuswahl.ItemsSource = JallaTia.Data.DATEN.Programmparameter.TIM.TIM_Materialien;
            // Picker.SelectedItem binds two-way by default, so picking an item from the TIM
            // material parameters writes the entry's Material directly.
            cmbMaterialAuswahl.SetBinding(Picker.SelectedItemProperty, "Material");
            cmbMaterialAuswahl.HorizontalOptions = LayoutOptions.FillAndExpand;

            StackLayout pnlBez = new StackLayout();
            pnlBez.Orientation = StackOrientation.Horizontal;
            pnlBez.HorizontalOptions = LayoutOptions.FillAndExpand;

            pnlBez.Children.Add(new GsLabel() { Text = Konstanten.Texte.Beschriftung_Bezeichnung, VerticalTextAlignment = TextAlignment.Center });
            pnlBez.Children.Add(cmbMaterialAuswahl);
            Children.Add(pnlBez);

            StackLayout pnlMenge = new StackLayout();
            pnlMenge.Orientation = StackOrientation.Horizontal;
            pnlMenge.HorizontalOptions = LayoutOptions.FillAndExpand;

            pnlMenge.Children.Add(new GsLabel() { Text = Konstanten.Texte.Beschriftung_Menge, VerticalTextAlignment = TextAlignment.Center });

            List<string> Zahlen = new List<string>();

            // The quantities offered are the strings "1" through "100". Anzahl is bound through
            // StringZahlConverter, so a new entry with Anzahl 1 shows the first item.
            for (int i = 1; i <= 100; i++)
                Zahlen.Add(i.ToString());

            GsComboxBox cmbAnzahl = new GsComboxBox();
            cmbAnzahl.ItemsSource = Zahlen;
            cmbAnzahl.SetBinding(Picker.SelectedItemProperty, "Anzahl", BindingMode.Default, new StringZahlConverter());
            cmbAnzahl.HorizontalOptions = LayoutOptions.FillAndExpand;

            pnlMenge.Children.Add(cmbAnzahl);

            GsDORRENIXButton btnDel = new GsDORRENIXButton();
            btnDel.Text = Konstanten.Texte.TBI_Löschen;
            btnDel.Clicked += BtnLöschen_Clicked;
            btnDel.HorizontalOptions = LayoutOptions.EndAndExpand;

            pnlMenge.Children.Add(btnDel);

            Children.Add(pnlMenge);
            SetRow(pnlMenge, 1);
        }

        /// <summary>
        /// Runs when the material picker closes. If the entry still has no Material, its entry is
        /// removed, and with it this row.
        /// </summary>
        void CmbMaterialAuswahl_Unfocused(object sender, FocusEventArgs e)
        {
            if (MaterialVerbrauch.Material == null)
                Löschen();
        }

        /// <summary>
        /// The cast requires the BindingContext to be a
        /// DORRENIX_TIM_Stundenzettel_Material_Verbrauch before any handler runs. Any other type
        /// throws InvalidCastException.
        /// </summary>
        DORRENIX_TIM_Stundenzettel_Material_Verbrauch MaterialVerbrauch { get { return (DORRENIX_TIM_Stundenzettel_Material_Verbrauch)BindingContext; } }
        
        public void ZeigeDropDown()
        {
            cmbMaterialAuswahl.Focus();
        }

        /// <summary>
        /// Removes only the data entry. The page's CollectionChanged handler then removes this
        /// control at the entry's index.
        /// </summary>
        private void Löschen()
        {
            DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.MaterialVerbrauche.MaterialVerbrauche.Remove(MaterialVerbrauch);
        }

        /// <summary>
        /// Asks for confirmation only when a material is set, naming its BezeichnungSingular in the
        /// message. An entry without a material is removed at once. The dialog is awaited inside
        /// JoinableTaskFactory.RunAsync because the click handler itself is synchronous.
        /// </summary>
        void BtnLöschen_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (MaterialVerbrauch.Material != null)
                {
                    if (await Application.Current.MainPage.DisplayAlert(Konstanten.Texte.Dialoge_Titel_Löschen, String.Format(Konstanten.Texte.Dialoge_Nachricht_Material_X_Entfernen, MaterialVerbrauch.Material.BezeichnungSingular), Konstanten.Texte.Dialoge_Ja, Konstanten.Texte.Dialoge_Nein))
                        Löschen();
                }
                else
                    Löschen();
            });
        }
    }
}
