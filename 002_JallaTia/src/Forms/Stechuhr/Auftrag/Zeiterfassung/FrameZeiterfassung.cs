/*
 * Builds the time-entry form for the current order: start and stop times, an activity chosen from
 * a list or typed as free text, a remark and a building value. The time pickers are bound to the
 * current clock entry. The other fields are filled once in the constructor and written back by
 * event handlers on completion or loss of focus, not by bindings. The activity picker and the
 * free-text box both write the clock entry's TIM_Tätigkeit, so whichever changed last wins. The
 * building value is normalised and reformatted as currency before it is stored.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_TIM_Stundenzettel;
using JallaTia.Forms.Controls;
using JallaTia.Manager;
using IXRITRA.XF.Controls;
using System;
using System.Globalization;
using Xamarin.Forms;


namespace JallaTia.Forms.Stechuhr.Auftrag.Zeiterfassung
{
    class FrameZeiterfassung : ScrollView
    {
        GsTimePicker dtStart;
        GsTimePicker dtStop;

        GsEntryBox txtGebäudewert;

        GsComboxBox cmbTätigkeit;
        GsEntryBox txtTätigkeit;
        GsEntryBox txtBeschreibung;

        ctrlTextEintrag Tätigkeit;
        
        public FrameZeiterfassung()
        {
            this.Margin = new Thickness(0, 10, 0, 0);
            // The form's BindingContext is the order's Stundenzettel, but the time pickers
            // override it with the current clock entry.
            this.BindingContext = DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel;

            StackLayout pnlInhalt = new StackLayout();

            Grid pnlZeitgrid = new Grid();
            pnlZeitgrid.ColumnDefinitions.Add(new ColumnDefinition());
            pnlZeitgrid.ColumnDefinitions.Add(new ColumnDefinition());

            dtStart = new GsTimePicker(NamedSize.Medium);
            // StartZeit and StopZeit are read from and written to the current clock entry, not the
            // Stundenzettel.
            dtStart.BindingContext = DORRENIXStechuhrmanager.AktuellerStechuhrEintrag;
            dtStart.SetBinding(GsTimePicker.TimeProperty, "StartZeit");
            pnlZeitgrid.Children.Add(new ctrlTextEintrag(Konstanten.Icons.Zeiten.Farbig, Konstanten.Texte.Beschriftung_Start, dtStart));

            dtStop = new GsTimePicker(NamedSize.Medium);
            dtStop.BindingContext = DORRENIXStechuhrmanager.AktuellerStechuhrEintrag;
            dtStop.SetBinding(GsTimePicker.TimeProperty, "StopZeit");
            ctrlTextEintrag ctrlStop = new ctrlTextEintrag(null, Konstanten.Texte.Beschriftung_Stop, dtStop);
            pnlZeitgrid.Children.Add(ctrlStop);
            Grid.SetColumn(ctrlStop, 1);

            pnlInhalt.Children.Add(pnlZeitgrid);
            
            cmbTätigkeit = new GsComboxBox(NamedSize.Medium);
            cmbTätigkeit.ItemsSource = Konstanten.Einstellung.TIM.GetTimTätigkeiten(true, false, false);
            // Subscribed before the preselection below, so setting SelectedItem there writes the
            // same text back into TIM_Tätigkeit.
            cmbTätigkeit.SelectedIndexChanged += Cmb_SelectedIndexChanged;
            bool Freitext = true;

            // Preselects the list item whose text equals the stored activity. If several items
            // match, the last one stays selected. Freitext stays true only when nothing matched.
            foreach (object Item in cmbTätigkeit.ItemsSource)
                if (DORRENIXStechuhrmanager.AktuellerStechuhrEintrag.TIM_Tätigkeit == Item.ToString())
                {
                    cmbTätigkeit.SelectedItem = Item;
                    Freitext = false;
                }

            txtTätigkeit = new GsEntryBox(NamedSize.Medium);
            // The typed text is taken over only on Completed or Unfocused, not on every keystroke.
            txtTätigkeit.Completed += txt_TextChanged;
            txtTätigkeit.Unfocused += txt_TextChanged;
            // Free-text mode holds only when no list item matched and the stored activity is not
            // blank, and then the text box starts with that activity. For example, an activity
            // absent from the list gives true, while an empty one gives false.
            if (Freitext && !String.IsNullOrWhiteSpace(DORRENIXStechuhrmanager.AktuellerStechuhrEintrag.TIM_Tätigkeit))
                txtTätigkeit.Text = DORRENIXStechuhrmanager.AktuellerStechuhrEintrag.TIM_Tätigkeit;
            else
                Freitext = false;

            Tätigkeit = new ctrlTextEintrag(Konstanten.Icons.Tätigkeit.Farbig, Konstanten.Texte.Beschriftung_Tätigkeit, cmbTätigkeit, txtTätigkeit, Konstanten.Texte.Beschriftung_Frei_Text, Freitext);
            pnlInhalt.Children.Add(Tätigkeit);

            txtBeschreibung = new GsEntryBox();
            txtBeschreibung.SetFont(eFont.Klein, NamedSize.Medium);

            txtBeschreibung.Keyboard = Keyboard.Plain;

            txtBeschreibung.Completed += IntWert_Completed;
            txtBeschreibung.Unfocused += IntWert_Unfocused;

            txtBeschreibung.Text = DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.TIM_Tätigkeit_Bemerkung;
            pnlInhalt.Children.Add(new ctrlTextEintrag(Konstanten.Icons.TätigkeitBemerkung.Farbig, Konstanten.Texte.Beschriftung_Bemerkung, txtBeschreibung));

            txtGebäudewert = new GsEntryBox();
            txtGebäudewert.SetFont(eFont.Klein, NamedSize.Medium);
            txtGebäudewert.Keyboard = Keyboard.Numeric;
            txtGebäudewert.Completed += IntWert_Completed;
            txtGebäudewert.Unfocused += IntWert_Unfocused;

            txtGebäudewert.Text = DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.WertInterpteriert;
            pnlInhalt.Children.Add(new ctrlTextEintrag(Konstanten.Icons.Euro.Farbig, Konstanten.Texte.Beschriftung_Gebäudewert, txtGebäudewert));

            // An unset date, DateTime.MinValue, is replaced by the current date and time when the
            // form is built.
            if (DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.Datum == DateTime.MinValue)
                DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.Datum = DateTime.Now;

            this.Content = pnlInhalt;
        }

        /// <summary>
        /// Focuses the activity picker to prompt a choice when nothing is selected in it. This also
        /// happens when the activity was typed as free text, because only the picker's selection is
        /// checked.
        /// </summary>
        public void CheckTätigkeitsEingabe()
        {
            if (cmbTätigkeit.SelectedItem == null)
                cmbTätigkeit.Focus();
        }

        DORRENIX_TIM_Stundenzettel TIM { get { return DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel; } }
        
        /// <summary>
        /// Clearing the selection stores an empty string rather than null.
        /// </summary>
        void Cmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (((GsComboxBox)sender).SelectedItem != null)
                DORRENIXStechuhrmanager.AktuellerStechuhrEintrag.TIM_Tätigkeit = ((GsComboxBox)sender).SelectedItem.ToString();
            else
                DORRENIXStechuhrmanager.AktuellerStechuhrEintrag.TIM_Tätigkeit = string.Empty;
        }

        /// <summary>
        /// Free text overwrites a list choice in TIM_Tätigkeit, and a null text becomes an empty
        /// string.
        /// </summary>
        void txt_TextChanged(object sender, EventArgs e)
        {
            if (((GsEntryBox)sender).Text != null)
                DORRENIXStechuhrmanager.AktuellerStechuhrEintrag.TIM_Tätigkeit = ((GsEntryBox)sender).Text;
            else
                DORRENIXStechuhrmanager.AktuellerStechuhrEintrag.TIM_Tätigkeit = string.Empty;
        }

        /// <summary>
        /// Trims whitespace and the current culture's currency-symbol characters from both ends,
        /// then parses the rest as a decimal, with a failed parse giving 0. Values above 0 and
        /// below 1000 are read as thousands, so typing 250 gives 250000. Zero, negative values and
        /// values of 1000 or more are kept as parsed. The result is shown in currency format
        /// without decimals and stored in Wert.
        /// </summary>
        void CheckGebäudewert()
        {
            string SecSymbol = NumberFormatInfo.CurrentInfo.CurrencySymbol;
            string Text = txtGebäudewert.Text.Trim();
            Text = Text.Trim(SecSymbol.ToCharArray()).Trim();

            decimal Wert = 0;

            if (Text.Length < 0 || !decimal.TryParse(Text, out Wert))
                Wert = 0;

            if (Wert > 0 && Wert < 1000)
                Wert *= 1000;

            txtGebäudewert.Text = Wert.ToString("C0");

            DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.Wert = Wert;
        }

        /// <summary>
        /// Leaving a field stores it: the building value goes through CheckGebäudewert, and the
        /// remark is copied as typed.
        /// </summary>
        void IntWert_Unfocused(object sender, FocusEventArgs e)
        {
            if (sender == txtGebäudewert)
                CheckGebäudewert();
            else if (sender == txtBeschreibung)
                DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.TIM_Tätigkeit_Bemerkung = txtBeschreibung.Text;
        }

        /// <summary>
        /// Pressing return stores the value in the same way as leaving the field.
        /// </summary>
        void IntWert_Completed(object sender, EventArgs e)
        {
            if (sender == txtGebäudewert)
                CheckGebäudewert();
            else if (sender == txtBeschreibung)
                DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.TIM_Tätigkeit_Bemerkung = txtBeschreibung.Text;
        }
    }
}
