/*
 * Displays an order's master data as labelled rows, with a button that hands the order to one of
 * two external apps. The constructor only defines two columns and seven rows: six sized to content
 * and a star row that takes the remaining height. OnBindingContextChanged clears and recreates all
 * children each time, binding their texts to the indexed paths Stammdatenfelder[0] to [4], or
 * leaves the grid empty when the context is null. Tapping the location row opens the order in
 * maps. The app button shows an action sheet. If the chosen app is installed, it passes the order,
 * server base address and user token to it as JSON.
 */
using System;
using System.Collections.Generic;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Forms.Controls;
using JallaTia.Forms.GsActionSheet;
using IXRITRA.XF.Controls;
using Xamarin.Forms;

namespace JallaTia.Forms.Stechuhr.Auftrag
{
    /// <summary>
    /// Order card. Its rows are rebuilt from the bound DORRENIX_Auftrag whenever the binding context
    /// changes.
    /// </summary>
    internal class GridStammdaten : Grid
    {
        /// <summary>
        /// Rows 0–4 hold the five field entries and row 5 holds the app button. Row 6 is a star row
        /// that takes any leftover height.
        /// </summary>
        public GridStammdaten()
        {
            

            this.Margin = new Thickness(0,10,0,0);

            this.ColumnDefinitions.Add(new ColumnDefinition());
            this.ColumnDefinitions.Add(new ColumnDefinition());

            this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            




        }
        protected override void OnBindingContextChanged()
        {
            if (this.BindingContext != null)
            {
                // Hard cast: any non-null binding context other than a DORRENIX_Auftrag throws here.
                var SZE = (DORRENIX_Auftrag)this.BindingContext;

                               
                // Clearing first is required because the whole layout is rebuilt on each change;
                // without it, entries would pile up on top of the old ones.
                this.Children.Clear();


                //Lage/Adresse
                var Tap = new TapGestureRecognizer();
                // A new recognizer and subscription are created on every rebuild. The old ones are
                // dropped together with the cleared children.
                Tap.Tapped += Tap_Tapped;

                // Each entry pairs a small grey caption, bound to the field's label name, with a
                // larger value label. For index 0 the paths are
                // "Stammdatenfelder[0].FeldBeschriftung.Bezeichnung" and
                // "Stammdatenfelder[0].Wert".
                var Lage = new ctrlTextEintrag(Konstanten.Icons.Lage.Farbig, GetLabelControlBody("Stammdatenfelder[0].FeldBeschriftung.Bezeichnung"), GetLabelControlMedium("Stammdatenfelder[0].Wert"));
                Lage.GestureRecognizers.Add(Tap);
                this.Children.Add(Lage, 0, 0);
                Grid.SetColumnSpan(Lage, 2);


                //Gemarkung/Gewanne
                this.Children.Add(new ctrlTextEintrag(Konstanten.Icons.Gemarkung.Farbig, GetLabelControlBody("Stammdatenfelder[1].FeldBeschriftung.Bezeichnung"), GetLabelControlMedium("Stammdatenfelder[1].Wert")), 0, 1);
                // Children[Count - 1] is the entry added on the line above, so the span applies to
                // that entry.
                Grid.SetColumnSpan(this.Children[this.Children.Count - 1], 2);

                //Auftragsnummer
                this.Children.Add(new ctrlTextEintrag("", GetLabelControlBody("Stammdatenfelder[2].FeldBeschriftung.Bezeichnung"), GetLabelControlMedium("Stammdatenfelder[2].Wert")), 0, 2);
                Grid.SetColumnSpan(this.Children[this.Children.Count - 1], 2);

                //Pos.Nr.
                this.Children.Add(new ctrlTextEintrag("", GetLabelControlBody("Stammdatenfelder[3].FeldBeschriftung.Bezeichnung"), GetLabelControlMedium("Stammdatenfelder[3].Wert")), 0, 3);
                Grid.SetColumnSpan(this.Children[this.Children.Count - 1], 2);

            

                //Partner/Organisation
                this.Children.Add(new ctrlTextEintrag(Konstanten.Icons.Person.Farbig, GetLabelControlBody("Stammdatenfelder[4].FeldBeschriftung.Bezeichnung"), GetLabelControlMedium("Stammdatenfelder[4].Wert")), 0, 4);
                Grid.SetColumnSpan(this.Children[this.Children.Count - 1], 2);


                // Placed in row 5 and aligned to the bottom-right of both columns.
                var btnWahl = new GsDORRENIXButton();
                btnWahl.BackgroundColor = Konstanten.Farben.PrimaryColor;
                btnWahl.VerticalOptions = LayoutOptions.End;
                btnWahl.HorizontalOptions = LayoutOptions.End;
                btnWahl.Text = Konstanten.Texte.Beschriftung_Datenkarussell;
                btnWahl.HeightRequest = Konstanten.Größen.StandardButton;
                btnWahl.CornerMode = DevExpress.XamarinForms.Editors.CornerMode.Round;
                // A radius of half the button height gives fully rounded ends.
                btnWahl.CornerRadius = Konstanten.Größen.StandardButton/2;
                btnWahl.Icon = Konstanten.Icons.GEOSOFT_Weltkugel.Hell;
                btnWahl.Clicked += BtnWahl_Clicked;
                this.Children.Add(btnWahl, 0, 5);
                Grid.SetColumnSpan(btnWahl, 2);
                


            }
            else
            {
                // A null context leaves the card with no children and no bindings.
                this.Children.Clear();
            }



            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Builds two sheet items identified by their TagString values, then matches the returned
        /// string against those tags. Cancel, or any other result, falls through the switch and
        /// does nothing.
        /// </summary>
        private async void BtnWahl_Clicked(object sender, EventArgs e)
        {
            var Items = new List<GsActionSheetItem>();

            var item = new GsActionSheetItem();
            item.Icon = Konstanten.Icons.GEOmobile_LITE_icon.Farbig;
            item.TagString = "GEOmobile_LITE";
            item.Text = Konstanten.Texte.Beschriftung_GEOmobileLT;
            Items.Add(item);

            item = new GsActionSheetItem();
            item.Icon = Konstanten.Icons.GEOWert_RA_icon.Farbig;
            item.TagString = "GEOWert_RA";
            item.Text = Konstanten.Texte.Beschriftung_GEOWertRa;
            Items.Add(item);

            string action = await GsActionSheet.GsActionSheet.DisplayActionSheetAsync(
                Konstanten.Texte.Beschriftung_Datenkarussell,
                Konstanten.Texte.Dialoge_Abbruch, null,
                Items.ToArray());

            switch (action)
            {
                case "GEOmobile_LITE":
                    AppStarten("de.geosoft.geomobilelt", "GEOmobile");
                    break;
                case "GEOWert_RA":
                    AppStarten("de.geosoft.geowert", "GEOWert");
                    break;
            }
        }
        /// <summary>
        /// Launches the external app only if its package is installed. The command carries the
        /// bound order, the server base address and the user token, serialized as JSON under one
        /// parameter key. Otherwise it shows a "not installed" alert with the display name; the
        /// alert is not awaited.
        /// </summary>
        void AppStarten(string packedName, string Bezeichnung)
        {
            if (IXRITRA.XF.Funktionen.Betriebssystem.IstAnwendungInstalliert(packedName))
            {
                Data.Fremdprogramm.DORRENIX_Fremdprogramm_Command dorreNix_Fremdprogramm_Command = new Data.Fremdprogramm.DORRENIX_Fremdprogramm_Command();
                // Hard cast again: the binding context must be a DORRENIX_Auftrag when the button
                // is used.
                dorreNix_Fremdprogramm_Command.Auftrag = (DORRENIX_Auftrag)this.BindingContext;
                dorreNix_Fremdprogramm_Command.PririlorBaseAdress = Konstanten.GeorgRS.BaseAddress.ToString();
                dorreNix_Fremdprogramm_Command.UserToken = Konstanten.GeorgRS.UserToken;


                Dictionary<string, string> Parameter = new Dictionary<string, string>();
                Parameter.Add("DORRENIX_Fremdprogramm_Command", dorreNix_Fremdprogramm_Command.AsJson());

                IXRITRA.XF.Funktionen.Betriebssystem.AnwendungStarten(packedName, Parameter);

            }
            else
            {
                Xamarin.Forms.Shell.Current.CurrentPage.DisplayAlert("", Bezeichnung + " ist nicht installiert.", "OK");
            }
        }

        /// <summary>
        /// Runs the map lookup through the shared JoinableTaskFactory, because the tap handler
        /// itself is synchronous.
        /// </summary>
        private void Tap_Tapped(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                // Exact type check: a subclass of DORRENIX_Auftrag does not open maps.
                if (this.BindingContext.GetType() == typeof(DORRENIX_Auftrag))
                {
                    await KonstantenUndFunktionen.InGoogleMapsAnzeigenAsync((DORRENIX_Auftrag)this.BindingContext);
                }
            });
        }

        /// <summary>
        /// Value label: bound to the given path, and tail-truncated so long values end with an
        /// ellipsis.
        /// </summary>
        View GetLabelControlMedium(string BindingPath)
        {
            GsLabel l = new GsLabel(eFont.Regular, NamedSize.Subtitle);
            l.SetBinding(GsLabel.TextProperty, BindingPath);
            l.LineBreakMode = LineBreakMode.TailTruncation;
            l.FontSize = Konstanten.Schriftgröße.Medium;
            return l;
        }

        /// <summary>
        /// Caption label: bound to the given path, shown in the small grey style.
        /// </summary>
        View GetLabelControlBody(string BindingPath)
        {
            GsLabel l = new GsLabel();
            l.SetBinding(GsLabel.TextProperty, BindingPath);
          
           
            l.TextColor = Konstanten.Farben.GraueFarbe;
            l.FontSize = Konstanten.Schriftgröße.Small;
            return l;
        }



    }
}
