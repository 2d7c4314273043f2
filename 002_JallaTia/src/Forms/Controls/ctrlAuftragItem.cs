/*
 * Lays out one selectable order row. A switch spans both rows in column 0. Column 1 shows the
 * order number above the first master-data value. Column 2 shows the order type above a
 * CtrlAuftragItemTIMDetail summary of logged minutes, photo count and material count. Callers read
 * Auftrag and Checked to find which orders are selected.
 */
using JallaTia.Data;
using IXRITRA.XF.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace JallaTia.Forms.Controls
{
    partial class ctrlAuftragItem : Grid
    {
        Switch checkAuswahl;

        private JallaTia.Data.Datenhaltung.DORRENIX_Auftrag.DORRENIX_Auftrag _Auftrag;
        public JallaTia.Data.Datenhaltung.DORRENIX_Auftrag.DORRENIX_Auftrag Auftrag { get { return _Auftrag; } }
        public ctrlAuftragItem(JallaTia.Data.Datenhaltung.DORRENIX_Auftrag.DORRENIX_Auftrag AuftragItem)
        {
            this._Auftrag = AuftragItem;
            Margin = new Thickness(0, 10, 0, 0);

            // Column widths come from GrößeBerechnen applied to 16.6, 36.6 and 53.3, and both rows
            // use default sizing.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = KonstantenUndFunktionen.GrößeBerechnen(16.6) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = KonstantenUndFunktionen.GrößeBerechnen(36.6) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = KonstantenUndFunktionen.GrößeBerechnen(53.3) });

            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition());

            // Starts toggled, so every new row counts as selected until the user switches it off.
            checkAuswahl = new Switch() { IsToggled = true };
            Children.Add(checkAuswahl);
            Grid.SetRowSpan(checkAuswahl, 2);

            // Built with the Subtitle size, then overridden to the Large named size.
            GsLabel tbAuftragsnummer = new GsLabel(eFont.OpenSansBold, NamedSize.Subtitle) { Text = this.Auftrag.Auftragsnummer, FontSize = GsControls.GetNamedSize(NamedSize.Large, typeof(Label)) };
            Children.Add(tbAuftragsnummer);
            Grid.SetColumn(tbAuftragsnummer, 1);

            // Reads the first master-data field, so Stammdatenfelder needs at least one entry.
            // Long values are cut at the tail.
            GsLabel lbObjektStichwort = new GsLabel() { Text = Auftrag.Stammdatenfelder[0].Wert, LineBreakMode = LineBreakMode.TailTruncation, FontSize = GsControls.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            Children.Add(lbObjektStichwort);
            Grid.SetColumn(lbObjektStichwort, 1);
            Grid.SetRow(lbObjektStichwort, 1);                       

            GsLabel lbAuftragsart = new GsLabel(eFont.OpenSansBold, NamedSize.Medium) { Text = Auftrag.AuftragsartenBezeichnung, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            Children.Add(lbAuftragsart);
            Grid.SetColumn(lbAuftragsart, 2);
            Grid.SetColumnSpan(lbAuftragsart, 3);

            // TotalMinutes is a double, so a span of 90.5 minutes shows as 90.5 followed by the
            // detail control's m suffix.
            CtrlAuftragItemTIMDetail TIMDetail = new CtrlAuftragItemTIMDetail(Konstanten.Icons.Alarm.Farbig, Auftrag.TIM_Stundenzettel.getZeitAlsZeitSpanne().TotalMinutes.ToString(), 
                Konstanten.Icons.Kamera.Farbig, Auftrag.GetAnzahlFotos().ToString(), Konstanten.Icons.MaterialVerbrauch.Farbig, Auftrag.TIM_Stundenzettel.MaterialVerbrauche.GetAnzahlMaterialien().ToString());
            Children.Add(TIMDetail);
            Grid.SetColumn(TIMDetail, 2);
            Grid.SetRow(TIMDetail, 1);               

        }

        public bool Checked { get { return checkAuswahl.IsToggled; }}
                
        public static int RowHeight = 60;

    }
}
