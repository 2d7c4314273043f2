/*
 * Renders one order row in a list where a total distance is split across orders by km, and keeps
 * that split in the shared Stechuhr instance. The cell wraps a grid whose combo box offers 0 up to
 * ZuverteilendeKM. Choosing a value stores it in dictVerteilteKM under the order number and shows
 * the share as a percentage plus the matching part of the travel time. A choice made by the user
 * marks the order in the static lstAutoAnpassung and spreads the km still left evenly over the
 * unmarked orders, telling each affected row through MessagingCenter to reselect its new value.
 * The choices are rebuilt whenever ZuverteilendeKM changes on the Stechuhr instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JallaTia.Converter;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Klassen.Stechuhr;
using IXRITRA.XF.Controls;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JallaTia.Forms
{
    /// <summary>
    /// Gives the list a cell whose view is a fresh ctrlStreckeVerteilenItem; the row's data arrives
    /// later through the binding context.
    /// </summary>
    class ctrlStreckeVerteilenItemView : ViewCell
    {
        public ctrlStreckeVerteilenItemView()
        {
            View = new ctrlStreckeVerteilenItem();
        }
    }
    partial class ctrlStreckeVerteilenItem : Grid
    {
        #region Variables

        /// <summary>
        /// Shared by all rows; scaled by GrößeBerechnen from a base of 27 and computed once when
        /// the class is first used.
        /// </summary>
        public static int RowHeight = KonstantenUndFunktionen.GrößeBerechnen(27);
        /// <summary>
        /// Order numbers whose km value was chosen by the user; these are left alone when the
        /// remaining km are spread over the other orders.
        /// </summary>
        public static List<string> lstAutoAnpassung;

        #endregion
        #region Controls

        GsLabel lblText;
        GsLabel lblBeschreibung;
        GsComboxBox cmbAuswahl;
        GsLabel lblAnteil;
        GsLabel lblStop;
        GsLabel lblStartBez;
        GsLabel lblStopBez;
        Image img;

        #endregion
        #region Konstruktor

        private static readonly ILogger log = Serilog.Log.ForContext<ctrlStreckeVerteilenItem>();

        /// <summary>
        /// Guards the redistribution in CmbAuswahl_SelectedIndexChanged: false until the first
        /// binding has set its initial value, and turned off briefly while a message from another
        /// row sets the selection, so that neither counts as a user choice.
        /// </summary>
        bool AutoVerteilungAktiv = false;
        /// <summary>
        /// Total travel time, read once at construction; the duration label shows the share of it
        /// that matches the chosen km.
        /// </summary>
        TimeSpan GesamtZeit;

        /// <summary>
        /// lstAutoAnpassung is static, and all rows that are alive share it; the page starts it
        /// empty, and a new row only creates it when there is none yet.
        /// </summary>
        public ctrlStreckeVerteilenItem()
        {
            if (lstAutoAnpassung == null) lstAutoAnpassung = new List<string>();
            // The row listens to the shared Stechuhr instance so it can rebuild its km choices
            // when the distance to allocate changes.
            Klassen.Stechuhr.Stechuhr.Instanz.PropertyChanged += Instanz_PropertyChanged;
            GesamtZeit = Klassen.Stechuhr.Stechuhr.Instanz.BerechneFahrzeit();
            Margin = new Thickness(5, 0, 30, 0);
            // Three columns: a fixed icon column, the order text and captions, and the combo box
            // with share and duration; two rows, with a gray separator along the bottom of the
            // second.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition());

            img = new Image();
            img.Source = Konstanten.Icons.Auftrag.Farbig;
            img.HorizontalOptions = LayoutOptions.CenterAndExpand;
            img.VerticalOptions = LayoutOptions.CenterAndExpand;

            Children.Add(img);
            SetRowSpan(img, 2);

            StackLayout Beschreibung = new StackLayout();
            Beschreibung.Orientation = StackOrientation.Vertical;
            Beschreibung.HorizontalOptions = LayoutOptions.StartAndExpand;

            lblText = new GsLabel(eFont.RobotoMedium, NamedSize.Medium);
            lblText.SetBinding(Label.TextProperty, nameof(DORRENIX_Auftrag.Auftragsnummer));
            lblText.VerticalOptions = LayoutOptions.End;
            lblText.HorizontalOptions = LayoutOptions.StartAndExpand;
            lblText.VerticalTextAlignment = TextAlignment.End;
            lblText.Margin = new Thickness(0, 5, 0, 0);
            lblText.LineBreakMode = LineBreakMode.TailTruncation;
            Beschreibung.Children.Add(lblText);

            lblBeschreibung = new GsLabel(eFont.RobotoRegular, NamedSize.Medium);
            lblBeschreibung.SetBinding(Label.TextProperty, nameof(DORRENIX_Auftrag.AuftragsartenBezeichnung));
            lblBeschreibung.VerticalOptions = LayoutOptions.Center;
            lblBeschreibung.VerticalTextAlignment = TextAlignment.Start;
            lblBeschreibung.LineBreakMode = LineBreakMode.TailTruncation;
            Beschreibung.Children.Add(lblBeschreibung);

            Children.Add(Beschreibung);
            SetColumn(Beschreibung, 1);

            GsLabel lblTrennerH = new GsLabel();
            lblTrennerH.BackgroundColor = Color.LightGray;
            lblTrennerH.HeightRequest = 1;
            lblTrennerH.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblTrennerH.VerticalOptions = LayoutOptions.End;
            Children.Add(lblTrennerH);
            SetRow(lblTrennerH, 1);
            SetColumnSpan(lblTrennerH, 3);

            cmbAuswahl = new GsComboxBox(eFont.RobotoRegular, NamedSize.Small);
            cmbAuswahl.HorizontalOptions = LayoutOptions.StartAndExpand;
            cmbAuswahl.VerticalOptions = LayoutOptions.Start;
            cmbAuswahl.SetFont(eFont.RobotoRegular, NamedSize.Small);
            Children.Add(cmbAuswahl);
            SetColumn(cmbAuswahl, 2);


            // Caption placed right-aligned in the middle column, next to the combo box in the same
            // row.
            lblStartBez = new GsLabel(eFont.RobotoRegular, NamedSize.Micro);
            lblStartBez.Text = Konstanten.Texte.Beschriftung_Entfernung;
            lblStartBez.HorizontalOptions = LayoutOptions.End;
            lblStartBez.VerticalOptions = LayoutOptions.Center;
            Children.Add(lblStartBez);
            SetColumn(lblStartBez, 1);

            lblAnteil = new GsLabel(eFont.RobotoRegular, NamedSize.Micro);
            lblAnteil.FontAttributes = FontAttributes.Italic;
            // The percentage is rotated to run vertically and spans both rows at the right of the
            // last column.
            lblAnteil.Rotation = 90;
            lblAnteil.TextColor = Konstanten.Farben.DetailColor;
            lblAnteil.Margin = new Thickness(0, 10, 15, 0);
            lblAnteil.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblAnteil.HorizontalOptions = LayoutOptions.End;
            lblAnteil.HeightRequest = KonstantenUndFunktionen.GrößeBerechnen(17);
            lblAnteil.LineBreakMode = LineBreakMode.WordWrap;
            Children.Add(lblAnteil);
            SetColumn(lblAnteil, 2);
            SetRowSpan(lblAnteil, 2);

            lblStop = new GsLabel(eFont.RobotoRegular, NamedSize.Small);
            lblStop.SetBinding(TimePicker.TimeProperty, nameof(ZeitstrahlItem.StopZeit));
            lblStop.VerticalOptions = LayoutOptions.Center;
            lblStop.HorizontalOptions = LayoutOptions.Start;
            lblStop.SetFont(eFont.RobotoRegular, NamedSize.Small);
            Children.Add(lblStop);
            SetColumn(lblStop, 2);
            SetRow(lblStop, 1);

            lblStopBez = new GsLabel(eFont.RobotoRegular, NamedSize.Micro);
            lblStopBez.Text = Konstanten.Texte.Beschriftung_Dauer;
            lblStopBez.HorizontalOptions = LayoutOptions.End;
            lblStopBez.VerticalOptions = LayoutOptions.Center;
            Children.Add(lblStopBez);
            SetColumn(lblStopBez, 1);
            SetRow(lblStopBez, 1);

            // The list is filled before the SelectedIndexChanged handler is attached, so building
            // it does not write any value into dictVerteilteKM.
            AuswahlAufbauen();

            cmbAuswahl.SelectedIndexChanged += CmbAuswahl_SelectedIndexChanged;

        }

        private void Instanz_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only a change of the distance to allocate rebuilds the choices; other properties
                // are ignored.
                case nameof(Klassen.Stechuhr.Stechuhr.ZuverteilendeKM):
                    AuswahlAufbauen();
                    break;
            }
        }

        #endregion
        #region gsProperty 

        /// <summary>
        /// The order shown by this row, taken from the binding context; null until a context is
        /// set, which makes the selection handler do nothing.
        /// </summary>
        DORRENIX_Auftrag _AktuellerAuftrag;
        DORRENIX_Auftrag AktuellerAuftrag => _AktuellerAuftrag;

        #endregion
        #region gsMethod, gsEvents


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                // The context must be a DORRENIX_Auftrag; any other type makes the cast throw.
                _AktuellerAuftrag = (DORRENIX_Auftrag)BindingContext;
                // The message name carries the order number, so another row can address this row
                // alone after it has changed this order's km.
                MessagingCenter.Subscribe<ctrlStreckeVerteilenItem>(this, "VerteilteKmLaden_" + AktuellerAuftrag.Auftragsnummer, (sender) =>
                {
                    if (Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.ContainsKey(AktuellerAuftrag.Auftragsnummer))
                    {
                        var ValueString = KmTextKonverter.ToString(Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM[AktuellerAuftrag.Auftragsnummer]);

                        // The combo box is changed on the main thread; the guard is cleared around
                        // the assignment so the handler it triggers stores the value and updates
                        // the labels but does not start another round of redistribution.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Setting the same text again is skipped, so an unchanged value causes
                            // no extra work.
                            if (cmbAuswahl.SelectedItem == null || ValueString != cmbAuswahl.SelectedItem.ToString())
                            {
                                AutoVerteilungAktiv = false;
                                cmbAuswahl.SelectedItem = ValueString;
                                AutoVerteilungAktiv = true;
                            }
                        });
                    }
                });

                // Restores this order's stored km, or 0 when the order has none yet; only after
                // that is the guard set, so on the first binding this initial selection is not
                // treated as a user choice.
                int km;
                if (Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.TryGetValue(AktuellerAuftrag.Auftragsnummer, out km))
                {
                    SetKmValue(km);
                }
                else
                {
                    SetKmValue(0);
                }
                AutoVerteilungAktiv = true;
            }
        }

        /// <summary>
        /// Selects value in the combo box, clamped to the last and largest entry: with choices 0 to
        /// 30, a value of 45 selects 30. Nothing happens while the list is null or empty.
        /// </summary>
        private void SetKmValue(int value)
        {
            var liste = (List<string>)cmbAuswahl.ItemsSource;

            if (liste != null && liste.Any())
            {
                var Maxwert = KmTextKonverter.ToInt(liste.Last());
                if (value <= Maxwert)
                {
                    cmbAuswahl.SelectedItem = KmTextKonverter.ToString(value);
                }
                else
                {
                    cmbAuswahl.SelectedItem = liste.Last();
                }
            }
        }


        /// <summary>
        /// Stores the chosen km for the current order, updates the share and duration labels and,
        /// for a user choice, redistributes the rest. Any exception is logged and not passed on.
        /// </summary>
        private void CmbAuswahl_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (AktuellerAuftrag == null) return;
                var selectedValue = cmbAuswahl.SelectedItem;
                if (selectedValue !=null)
                {
                    int SelectedKM = KmTextKonverter.ToInt((string)selectedValue);
                    double Gesamt = Klassen.Stechuhr.Stechuhr.Instanz.ZuverteilendeKM;
                    // Only its sign is used, to check that both the total and the choice are above
                    // zero.
                    double GewählteStrecke = Gesamt * SelectedKM;

                    if (Klassen.Stechuhr.Stechuhr.Instanz.ZuverteilendeKM > 0 && GewählteStrecke > 0)
                    {
                        // Share of the total: 10 km of 40 gives 0.25, shown as 25 % with P0, and
                        // 60 minutes of travel time become 15 minutes, shown as 15 Min.; PadLeft
                        // makes 5 minutes read 05 Min.
                        double proz = (1.0 / Gesamt * SelectedKM);
                        lblAnteil.Text = proz.ToString("P0");

                        TimeSpan ts = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(GesamtZeit.TotalMilliseconds * proz));
                        lblStop.Text = Math.Round(ts.TotalMinutes).ToString().PadLeft(2, '0') + " Min.";
                    }
                    else
                    {
                        // With 0 km chosen or nothing to allocate, the share shows 0 % and the
                        // duration shows the whole travel time.
                        lblAnteil.Text = (0.ToString("P0"));
                        lblStop.Text= Math.Round(GesamtZeit.TotalMinutes).ToString().PadLeft(2, '0') + " Min.";
                    }

                    // The order's entry is created on its first selection and overwritten
                    // afterwards.
                    if (Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.ContainsKey(AktuellerAuftrag.Auftragsnummer))
                    {
                        Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM[AktuellerAuftrag.Auftragsnummer] = SelectedKM;
                    }
                    else
                    {
                        Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.Add(AktuellerAuftrag.Auftragsnummer, SelectedKM);
                    }

                    // Only a user choice (an event from the combo box while the guard is set)
                    // redistributes; values set through messages or the first binding do not.
                    if (sender != null && AutoVerteilungAktiv)
                    {
                        if (!lstAutoAnpassung.Contains(AktuellerAuftrag.Auftragsnummer))
                        {
                            lstAutoAnpassung.Add(AktuellerAuftrag.Auftragsnummer);
                        }

                        // Number of orders whose km were not chosen by the user, e.g. 4 stored
                        // orders with 1 marked leaves 3. When every order is marked, nothing is
                        // redistributed.
                        var andere = Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.Count - lstAutoAnpassung.Count;
                        if (andere > 0)
                        {
                            // Sum of the km fixed by the user across all marked orders.
                            var bereitsVerteilt = Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM.Where(x => lstAutoAnpassung.Contains(x.Key)).Sum(x => x.Value);
                            // Integer division drops the remainder, e.g. 10 km left over 3 jobs
                            // gives 3 km each and 1 km stays unassigned. If the fixed jobs already
                            // exceed the total, the rest is 0.
                            var restKm = Math.Max(0, Klassen.Stechuhr.Stechuhr.Instanz.ZuverteilendeKM - bereitsVerteilt);
                            restKm = restKm / andere;
                            // The unmarked keys are collected first and updated in a separate
                            // loop, apart from enumerating the dictionary.
                            var listaktuell = new List<string>();
                            foreach (var item in Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM)
                            {
                                if (!lstAutoAnpassung.Contains(item.Key))
                                {
                                    listaktuell.Add(item.Key);
                                }
                            }

                            // Worked example: total 40, order A set by the user to 10, orders B, C
                            // and D unmarked: restKm is (40 - 10) / 3 = 10, each gets 10 and its
                            // row is told to reselect.
                            foreach (var item in listaktuell)
                            {
                                Klassen.Stechuhr.Stechuhr.Instanz.dictVerteilteKM[item] = restKm;
                                MessagingCenter.Send<ctrlStreckeVerteilenItem>(this, "VerteilteKmLaden_" + item);
                            }
                        }
                    }




                }

            }
            catch (Exception ex)
            {
                log.Error(ex, "StreckeVerteilenItem->SelctedIndexChanged");
            }

        }

        /// <summary>
        /// Reads the km of the current selection by index from the items list; returns 0 when
        /// nothing is selected.
        /// </summary>
        private int GetValue()
        {
            var liste = (List<string>)cmbAuswahl.ItemsSource;
            if (cmbAuswahl.SelectedIndex >= 0)
            {
                return KmTextKonverter.ToInt(liste[cmbAuswahl.SelectedIndex]);
            }
            else return 0;
        }

        /// <summary>
        /// Rebuilds the choices as 0 up to ZuverteilendeKM inclusive (31 entries for 30 km) and
        /// keeps the previous value where it still fits.
        /// </summary>
        private void AuswahlAufbauen()
        {
            // Read before the items are replaced, since replacing them may drop the selection.
            var tempWert = GetValue();
            List<string> GesamtEntfernung = new List<string>();

            for (int i = 0; i <= Klassen.Stechuhr.Stechuhr.Instanz.ZuverteilendeKM; i++)
            {
                GesamtEntfernung.Add(KmTextKonverter.ToString(i));
            }

            cmbAuswahl.ItemsSource = GesamtEntfernung;

            // A value above the new total is cut down to the largest entry, e.g. 40 selected when
            // the total falls to 30 selects 30; with an empty list (a negative total) nothing is
            // selected.
            if (tempWert > Klassen.Stechuhr.Stechuhr.Instanz.ZuverteilendeKM)
            {
                if (GesamtEntfernung.Any())
                {
                    cmbAuswahl.SelectedItem = GesamtEntfernung.Last();
                }
            }
            else
            {
                var km = KmTextKonverter.ToString(tempWert);
                if (cmbAuswahl.SelectedItem == null || km != cmbAuswahl.SelectedItem.ToString())
                {
                    cmbAuswahl.SelectedItem = km;
                }
            }


        }
        #endregion
    }
}
