/*
 * Lets the user enter a kilometre total to spread across all orders, shows the computed driving
 * time, and lists each order in an editable row. Driven kilometres live on the shared Stechuhr
 * singleton. OnAppearing snapshots them, and OnDisappearing restores that snapshot unless
 * DialogResult was set true by the button, so edits last only when confirmed. The entry is bound
 * two-way to ZuverteilendeKM on the singleton. The reset toolbar item clears the static
 * lstAutoAnpassung list, recomputes driven kilometres and rebinds the list.
 */
using Serilog;
using System;
using System.Linq;
using JallaTia.Converter;
using JallaTia.Data;
using JallaTia.Klassen.Stechuhr;
using Xamarin.Forms;

using IXRITRA.XF.Controls;

namespace JallaTia.Forms
{
    internal class frmStreckeVerteilen : GsStandardContentPage
    {

        private GsFloatingActionButtonExtended btnSpeichern;
        private ListView lstItems;
        private GsEntryBox txtKmVerteilen;

        private ILogger log { get; } = Serilog.Log.ForContext<frmStreckeVerteilen>();

        public frmStreckeVerteilen()
        {
            btnSpeichern = new GsFloatingActionButtonExtended(
                Konstanten.Icons.Exportieren.Hell, Konstanten.Texte.Beschriftung_ExportStarten,
                Color.White, Konstanten.Farben.PrimaryColor, Konstanten.Farben.DetailColorDark)
            {
                Padding = new Thickness(8),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
            };
            Visual = VisualMarker.Default;
            log.Debug("frmStreckeVerteilen");
            // A fresh list replaces the static one on every construction, so entries from an
            // earlier visit to this page do not carry over into the row controls.
            ctrlStreckeVerteilenItem.lstAutoAnpassung = new System.Collections.Generic.List<string>();

            //Rahmen
            {
                // Reset throws away manual changes, recomputes the kilometres and reloads the rows
                // from the recalculated data.
                ToolbarItems.Add(new ToolbarItem(Konstanten.Texte.TBI_RESET, null, async () =>
                {
                    log.Debug("ToolbarItem->Reset");
                    log.Information("Gefahrene KM werden resetet und erenut gemittelt");
                    // Emptied before the recalculation, so rows recorded in lstAutoAnpassung are
                    // no longer treated specially when the values are averaged again.
                    ctrlStreckeVerteilenItem.lstAutoAnpassung.Clear();
                    await Klassen.Stechuhr.Stechuhr.Instanz.BerechneGefahreneKilometerAsync();
                    // Setting null first detaches the old rows before a new copy of the orders is
                    // bound, so the ListView rebuilds every cell with the recalculated values.
                    lstItems.ItemsSource = null;
                    lstItems.ItemsSource = DATEN.alleAufträge.ToList();
                }, ToolbarItemOrder.Default, 0));

                //Titel
                Title = Konstanten.Texte.Titel_KMVerteilen;

                //Rahmen
                {
                    Grid CONTENT = new()
                    {
                        Margin = new Thickness(0),
                    };
                    CONTENT.ColumnDefinitions.Add(new ColumnDefinition());
                    CONTENT.ColumnDefinitions.Add(new ColumnDefinition());
                    // Rows from top to bottom: 18-unit captions, the 45-unit input and time row, a
                    // 1-unit separator, the list taking the remaining space, and the button at its
                    // natural height.
                    CONTENT.RowDefinitions.Add(new RowDefinition() { Height = 18 });
                    CONTENT.RowDefinitions.Add(new RowDefinition() { Height = 45 });
                    CONTENT.RowDefinitions.Add(new RowDefinition() { Height = 1 });
                    CONTENT.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
                    CONTENT.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    {
                        // Titel
                        CONTENT.Children.Add(
                            new GsLabel
                            {
                                Text = Konstanten.Texte.Beschriftung_VerteilendeStrecke,
                                FontSize = GsControls.GetNamedSize(NamedSize.Small, typeof(GsLabel))
                            });

                        // Titel
                        CONTENT.Children.Add(
                            new GsLabel
                            {
                                Text = Konstanten.Texte.Beschriftung_VerteilendeFahrzeit,
                                FontSize = GsControls.GetNamedSize(NamedSize.Small, typeof(GsLabel))
                            },
                            1, 0);

                        //Stunden
                        StackLayout _sl = new()
                        {
                            Orientation = StackOrientation.Horizontal
                        };

                        txtKmVerteilen = new GsEntryBox(
                            eFont.Terminal12,
                            NamedSize.Medium)
                        {
                            Keyboard = Keyboard.Numeric
                        };
                        txtKmVerteilen.BindingContext = Klassen.Stechuhr.Stechuhr.Instanz;
                        txtKmVerteilen.HorizontalOptions = LayoutOptions.FillAndExpand;
                        txtKmVerteilen.MinimumWidthRequest = KonstantenUndFunktionen.GrößeBerechnen(25);
                        // Because the binding is two-way, typing writes straight into
                        // ZuverteilendeKM on the singleton, and changes made there show up in the
                        // box.
                        txtKmVerteilen.SetBinding(Entry.TextProperty, "ZuverteilendeKM", BindingMode.TwoWay);
                        txtKmVerteilen.Completed += TxtKmVerteilen_Completed;
                        _sl.Children.Add(txtKmVerteilen);
                        var lblKM = new GsLabel(
                                    eFont.Terminal12,
                                    NamedSize.Medium)
                        {
                            Text = Konstanten.Texte.Einheit_KM,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.End,
                        };
                        _sl.Children.Add(lblKM);
                        CONTENT.Children.Add(_sl);
                        Grid.SetRow(_sl, 1);

                        //Minuten
                        var lbl = new GsLabel(
                                    eFont.Terminal12,
                                    NamedSize.Medium)
                        {
                            HorizontalOptions = LayoutOptions.EndAndExpand
                        };
                        lbl.BindingContext = Klassen.Stechuhr.Stechuhr.Instanz;
                        // The driving time is computed once, when the page is built, and the label
                        // does not change afterwards.
                        var fz = Klassen.Stechuhr.Stechuhr.Instanz.BerechneFahrzeit();
                        // TotalMinutes is rounded and padded to two digits: 7.6 minutes gives
                        // "08", and 125 minutes stays "125". Math.Round rounds halves to even, so
                        // 2.5 gives "02".
                        lbl.Text = $"{Math.Round(fz.TotalMinutes).ToString().PadLeft(2, '0')} {Konstanten.Texte.Einheit_MinutenKurz}";
                        CONTENT.Children.Add(lbl);
                        Grid.SetColumn(lbl, 1);
                        Grid.SetRow(lbl, 1);

                        // A 1-unit label with a background colour acts as the divider line under
                        // the input row and spans both columns.
                        GsLabel line = new GsLabel() { HeightRequest = 1, Margin = new Thickness(20, 10, 20, 10), BackgroundColor = Konstanten.Farben.DetailColor };
                        CONTENT.Children.Add(line);
                        Grid.SetRow(line, 2);
                        Grid.SetColumnSpan(line, 2);

                        //ListView
                        lstItems = new ListView()
                        {
                            RowHeight = ctrlStreckeVerteilenItem.RowHeight,
                            ItemTemplate = new DataTemplate(() => new ctrlStreckeVerteilenItemView()),
                            VerticalOptions = LayoutOptions.FillAndExpand,
                        };
                        // ToList binds a copy, so the list does not track later additions to
                        // alleAufträge until it is rebound.
                        lstItems.ItemsSource = DATEN.alleAufträge.ToList();
                        lstItems.ItemSelected += LstItems_ItemSelected;

                        CONTENT.Children.Add(lstItems);
                        Grid.SetRow(lstItems, 3);
                        Grid.SetColumnSpan(lstItems, 2);

                        //Beenden
                        btnSpeichern.Clicked += BtnSpeichern_Clicked;
                        CONTENT.Children.Add(btnSpeichern);
                        Grid.SetRow(btnSpeichern, 4);
                        Grid.SetColumnSpan(btnSpeichern, 2);
                    }

                    // The grid is handed to GsDORRENIXPapierHintergrund.Erstellen, and its result
                    // becomes the page content.
                    Content = JallaTia.Forms.Controls.GsDORRENIXPapierHintergrund.Erstellen(CONTENT, true);

                }
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // A result that is null or false counts as cancelled, so the kilometres saved in
            // OnAppearing are put back.
            if (!DialogResult.HasValue || !DialogResult.Value)
            {
                Klassen.Stechuhr.Stechuhr.Instanz.GefahreneKmWiederherstellen();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The snapshot is taken each time the page shows, so it holds the state from before
            // this visit's edits.
            Klassen.Stechuhr.Stechuhr.Instanz.GefahreneKmZwischenSpeichern();
        }


        private void BtnSpeichern_Clicked(object sender, EventArgs e)
        {
            // A true result makes OnDisappearing skip the restore and keep the distributed
            // kilometres.
            DialogResult = true;
        }

        private void LstItems_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection right away stops rows from staying highlighted. Because the
            // handler runs again for the null value, this does not loop.
            lstItems.SelectedItem = null;
        }

        private void TxtKmVerteilen_Completed(object sender, EventArgs e)
        {
            // Focus returns to the entry after the user completes input.
            txtKmVerteilen.Focus();
            // The text is converted with KmTextKonverter.ToInt and assigned directly, so the
            // singleton gets the integer value even if the binding did not update it.
            Klassen.Stechuhr.Stechuhr.Instanz.ZuverteilendeKM = KmTextKonverter.ToInt(txtKmVerteilen.Text);
        }

        // Called when hardware Back Button is pressed.
        protected override bool OnBackButtonPressed()
        {
            // The back button adds no behaviour of its own. Leaving this way leaves DialogResult
            // unset, so OnDisappearing restores the snapshot.
            return base.OnBackButtonPressed();
        }
    }


}
