/*
 * Shows a vehicle logbook page: the user picks a vehicle, sees its last recorded odometer reading,
 * enters a new reading by hand or from a photo analysed on the server, and saves it. On appearing
 * and from the reset toolbar item, StartAsync checks the connection, server version and licence on
 * Konstanten.GeorgRS and then calls fahrzeugAuswählenAsync to load vehicles into cmbFahrzeuge. If
 * any check fails, the page shows an alert and switches to the Stundenzettel tab. The selection
 * and value handlers keep the labels and the save button's enabled state in line with the chosen
 * vehicle's KmStand. Saving sends the vehicle, remembers its name in FreieParameter.Fahrzeug and
 * reloads the list so that the same vehicle is selected again.
 */
using DevExpress.XamarinForms.Editors;
using IXRITRA.Funktionen;
using IXRITRA.Logging;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Funktionen;
using JallaTia.CompilerErweiterung;
using static JallaTia.Data.DATEN;
using JallaTia.Data.Datenhaltung.DORRENIX_Fahrtenbuch;
using JallaTia.Forms.Controls;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using static IXRITRA.XF.Funktionen.Kamera;
using Threading = System.Threading.Tasks.Task;

namespace JallaTia.Forms.Fahrzeugverwaltung
{
    internal class frmFahrzeugverwaltung : GsDORRENIXContentPage
    {
        private DateTime lastRefresh = DateTime.MinValue;
        private GsDORRENIXPapierHintergrund ctrlPapierhintergrund = new GsDORRENIXPapierHintergrund();
        private Grid ctrlMain = new Grid();
        private ILogger log = Log.Logger.ForContext<frmFahrzeugverwaltung>();

        /// <summary>
        /// Starts disabled. TxtaktuellerKmStand_ValueChanged enables it only while an entered
        /// reading gives a difference, and a successful save disables it again.
        /// </summary>
        private GsFloatingActionButtonExtended btnSpeichern = new GsFloatingActionButtonExtended(Konstanten.Icons.Speichern.Hell, Konstanten.Texte.Beschriftung_ExportStarten, Color.White, Konstanten.Farben.PrimaryColor, Konstanten.Farben.DetailColorDark)
        {
            Text = "Speichern",
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(8),
            Margin = new Thickness(0)
        };

        private GsFloatingActionButtonExtended btnKiFragen = new GsFloatingActionButtonExtended(Konstanten.Icons.Kamera.Hell, Konstanten.Texte.Beschriftung_ExportStarten, Color.White, Konstanten.Farben.PrimaryColor, Konstanten.Farben.DetailColorDark)
        {
            Text = "Tacho mit KI erfassen",
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(8),
            Margin = new Thickness(0, 20, 0, 0)
        };

        private StackLayout pnlButtons = new StackLayout() { Orientation = StackOrientation.Vertical };
        private StackLayout pnllabels = new StackLayout() { Orientation = StackOrientation.Vertical };
        /// <summary>
        /// Its items are the DORRENIX_Fahrzeug objects returned by GetFahrzeugeAsync; every handler
        /// casts SelectedItem back to that type.
        /// </summary>
        private ComboBoxEdit cmbFahrzeuge = new ComboBoxEdit();
      
        private GsLabel lblLetzterBekannterKmStand = new GsLabel()
        { Text = "letzter bekannter KM-Stand", HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 0) };

        private GsLabel lblKmStand = new GsLabel() { Text = "-", HorizontalTextAlignment = TextAlignment.Center };
        private GsLabel lblKmDifferenz = new GsLabel() { Text = "", HorizontalTextAlignment = TextAlignment.Center };
        private DateEdit dtDatum = new DateEdit();
        /// <summary>
        /// AllowNullValue lets the field hold no value; the selection handler relies on this when
        /// it clears the input after a vehicle switch.
        /// </summary>
        private NumericEdit txtaktuellerKmStand = new NumericEdit();

        public frmFahrzeugverwaltung()
        {
            // The reset item runs the whole StartAsync sequence again: connection, version and
            // licence checks, then a fresh load of the vehicle list.
            ToolbarItems.Add(new ToolbarItem(
                    Konstanten.Texte.TBI_RESET,
                    null,
                    async () =>
                    {
                        await StartAsync();
                    },
                    ToolbarItemOrder.Primary,
                    0));
            btnSpeichern.IsEnabled = false;
            cmbFahrzeuge.SelectionChanged += CmbFahrzeuge_SelectionChanged;
            Title = "Fahrtenbuch";

            Content = ctrlPapierhintergrund;
            ctrlPapierhintergrund.Content = ctrlMain;

            /********************** pnllabels ****************************/
            pnllabels.Children.Add(
            new GsLabel(eFont.Roboto_Regular, NamedSize.Title)

            {
                Text = "Gesamtfahrleistung",
                HorizontalTextAlignment = TextAlignment.Center,
            }
            );

            cmbFahrzeuge.LabelText = "Fahrzeug";
            cmbFahrzeuge.LabelColor = Konstanten.Farben.PrimaryColor;
            cmbFahrzeuge.FocusedLabelColor = Konstanten.Farben.PrimaryColor;
            cmbFahrzeuge.FocusedBorderColor = Konstanten.Farben.PrimaryColor;
            cmbFahrzeuge.TextFontFamily = GsControls.GetFontFamily(eFont.Roboto_Medium);
            cmbFahrzeuge.TextFontSize = GsControls.GetNamedSize(NamedSize.Subtitle, typeof(ComboBoxEdit));
            pnllabels.Children.Add(cmbFahrzeuge);

            pnllabels.Children.Add(lblLetzterBekannterKmStand);
            pnllabels.Children.Add(lblKmStand);

            dtDatum.LabelText = "aktuelles Datum";
            dtDatum.LabelColor = Konstanten.Farben.PrimaryColor;
            dtDatum.FocusedLabelColor = Konstanten.Farben.PrimaryColor;
            dtDatum.FocusedBorderColor = Konstanten.Farben.PrimaryColor;
            dtDatum.TextFontFamily = GsControls.GetFontFamily(eFont.Roboto_Medium);
            dtDatum.UseNativePicker = true;
            dtDatum.Date = DateTime.Now;
            dtDatum.DisplayFormat = "dd.MM.yyyy";
            pnllabels.Children.Add(dtDatum);

            txtaktuellerKmStand.LabelText = "KM-Stand";
            txtaktuellerKmStand.LabelColor = Konstanten.Farben.PrimaryColor;
            txtaktuellerKmStand.FocusedLabelColor = Konstanten.Farben.PrimaryColor;
            txtaktuellerKmStand.FocusedBorderColor = Konstanten.Farben.PrimaryColor;
            txtaktuellerKmStand.HelpTextColor = Konstanten.Farben.PrimaryColor;
            txtaktuellerKmStand.TextFontFamily = GsControls.GetFontFamily(eFont.Roboto_Medium);
            txtaktuellerKmStand.Suffix = "km";
            txtaktuellerKmStand.DisplayFormat = "N0";
            txtaktuellerKmStand.AllowNullValue = true;
            pnllabels.Children.Add(txtaktuellerKmStand);

            lblKmDifferenz.TextColor = Konstanten.Farben.PrimaryColor;
            pnllabels.Children.Add(lblKmDifferenz);

            pnllabels.Children.Add(btnKiFragen);

            /******************pnlButtons *******************/
            pnlButtons.Children.Add(btnSpeichern);

            /*************** ctrlMain *********************/
            ctrlMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(4, GridUnitType.Star) });
            // Rows are sized 4:1, so the input panel takes four fifths of the height.
            ctrlMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            ctrlMain.Children.Add(pnllabels, 0, 0);
            pnllabels.VerticalOptions = LayoutOptions.StartAndExpand;

            ctrlMain.Children.Add(pnlButtons, 0, 2);
            pnlButtons.VerticalOptions = LayoutOptions.EndAndExpand;

           
            btnKiFragen.IsEnabled = true;
            btnKiFragen.Clicked += BtnKiFragen_Clicked;
            btnSpeichern.Clicked += BtnSpeichern_Clicked;
            txtaktuellerKmStand.ValueChanged += TxtaktuellerKmStand_ValueChanged;
        }

        /// <summary>
        /// Lifted decimal? arithmetic gives null when the field is empty, which clears the label
        /// and disables saving. For example, KmStand 12000 with an entry of 12500 shows "+500 km",
        /// an entry of 11900 shows "-100 km", and 12000 shows "0 km". Saving is enabled whenever
        /// the difference is not null, including zero or negative values.
        /// </summary>
        private void TxtaktuellerKmStand_ValueChanged(object sender, EventArgs e)
        {
            if (sender != null && cmbFahrzeuge.SelectedItem != null)
            {
                DORRENIX_Fahrzeug f = (DORRENIX_Fahrzeug)cmbFahrzeuge.SelectedItem;
                decimal? dif = txtaktuellerKmStand.Value - f.KmStand;
                if (dif != null)
                {
                    if (dif > 0)
                    {
                        lblKmDifferenz.Text = $"+{dif} km";
                    }
                    else
                    {
                        lblKmDifferenz.Text = $"{dif} km";
                    }
                    btnSpeichern.IsEnabled = true;
                }
                else
                {
                    lblKmDifferenz.Text = string.Empty;
                    btnSpeichern.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// The newest entry by Datum supplies only the date text; the kilometres shown come from
        /// f.KmStand. The input is cleared only when the vehicle has at least one entry. Otherwise
        /// the labels fall back to their defaults and any typed value is kept.
        /// </summary>
        private void CmbFahrzeuge_SelectionChanged(object sender, EventArgs e)
        {
            if (sender != null && cmbFahrzeuge.SelectedItem != null)
            {
                DORRENIX_Fahrzeug f = (DORRENIX_Fahrzeug)cmbFahrzeuge.SelectedItem;
                DORRENIX_Fahrzeug.DORRENIX_Kilometereintrag letzterEintrag = f.KmEinträge.OrderByDescending(x => x.Datum).FirstOrDefault();
                if (letzterEintrag != null)
                {
                    lblLetzterBekannterKmStand.Text = "Stand vom " + letzterEintrag.Datum.ToString("dd.MM.yy");
                    lblKmStand.Text = f.KmStand.ToString("N0") + "km";
                    // Setting null can raise ValueChanged, and the handler then clears the
                    // difference label and disables saving.
                    txtaktuellerKmStand.Value = null;
                }
                else
                {
                    lblLetzterBekannterKmStand.Text = "letzter bekannter KM-Stand";
                    lblKmStand.Text = "keine KM erfasst";
                }
            }
        }

        private async void BtnKiFragen_Clicked(object sender, System.EventArgs e)
        {
            log.TraceStart("BtnKiFragen_Clicked");

            byte[] fotoBytes;
            // When IstVirtuell is true, a fixed sample photo is downloaded instead of using the
            // camera.
            if (IXRITRA.XF.Funktionen.Anwendung.IstVirtuell())
            {
                using (GsWebClient web = new GsWebClient())
                {
                    // für Demo nur ein generisches Foto des Fahrzeugs verwenden
                    fotoBytes = await web.DownloadDataTaskAsync("https://demo.example/img/dorrenix/tacho_vito.jpg");
                }
            }
            else
            {
                log.Information("starte Kamera");

                var fotoFileResult = await IXRITRA.XF.Funktionen.Kamera.FotoAufnehmenAsync(eAuflösung.WVGA, eJpgQualität.Gering);
                // A null result means the user cancelled the camera, so the handler returns
                // without changing the input.
                if (fotoFileResult == null)
                {
                    log.Warning("Abbruch durch Benutzer");
                    return;
                }

                fotoBytes = File.ReadAllBytes(fotoFileResult.FullPath);
            }

            log.Debug("FotoByteLength:{0} ", fotoBytes.Length);
            if (fotoBytes != null)
            {
                // The same token source goes to the progress form and to the connection check.
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                using (frmProgress frmp = new frmProgress(cancellationTokenSource))
                {
                    frmp.Show("Bitte warten, Foto wird analysiert.");
                    if (await Konstanten.GeorgRS.IstVerbundenAsync(cancellationTokenSource))
                    {
                        // serverseitige Fotoanalyse
                        int erfassterWert = await Konstanten.GeorgRS.Fahrtenbuch.TachostandAuswertenAsync(fotoBytes);
                        // Assigning the recognised reading raises ValueChanged just as typing
                        // would, so the difference and the save button update the same way.
                        txtaktuellerKmStand.Value = erfassterWert;
                    }
                    else
                    {
                        await DisplayAlert("", "Es konnte keine Verbdinung zum GEORG-Server aufgebaut werden", "OK");
                    }
                }
            }
        }

        // View Events

        private async void BtnSpeichern_Clicked(object sender, System.EventArgs e)
        {
            log.TraceStart("BtnSpeichern_Clicked");
            if (await Konstanten.GeorgRS.IstVerbundenAsync())
            {
                // If nothing is selected the cast gives null, and nothing is sent.
                DORRENIX_Fahrzeug fahrzeug = (DORRENIX_Fahrzeug)cmbFahrzeuge.SelectedItem;
                if (fahrzeug != null)
                {
                    // Convert.ToInt32 on an empty decimal? goes through the object overload and
                    // yields 0, so 0 > KmStand is false and no entry is added. Non-integer values
                    // are rounded to even: 12344.5 becomes 12344 and 12345.5 becomes 12346.
                    DORRENIX_Fahrzeug.DORRENIX_Kilometereintrag k = new DORRENIX_Fahrzeug.DORRENIX_Kilometereintrag()
                    {
                        Datum = (DateTime)dtDatum.Date,
                        KmStand = Convert.ToInt32(txtaktuellerKmStand.Value)
                    };
                    // Only readings above the current KmStand are appended, but the vehicle is
                    // sent to the server either way.
                    if (k.KmStand > fahrzeug.KmStand)
                    {
                        fahrzeug.KmEinträge.Add(k);
                    }
   
                    // zum Fahrtenbuch speichern
                    using (var frmp = new frmProgress())
                    {
                        frmp.Show("Datensatz wird gespeichert...");
                        await Konstanten.GeorgRS.Fahrtenbuch.SetFahrzeugAsync(fahrzeug);
                    }
                    // Stores the vehicle's name so that fahrzeugAuswählenAsync selects it again
                    // after the reload.
                    FreieParameter.Fahrzeug = fahrzeug.Bezeichnung;
                    await fahrzeugAuswählenAsync();
                    lblKmDifferenz.Text = string.Empty;
                    btnSpeichern.IsEnabled = false;
                }
            }
            else
            {
                await DisplayAlert("", "Es konnte keine Verbdinung zum GEORG-Server aufgebaut werden", "OK");
            }
        }

        /// <summary>
        /// First selects index 0 as a default, then scans every item for one whose Bezeichnung
        /// matches the stored name. The loop does not stop early, so the last match wins. With an
        /// empty list no item is selected.
        /// </summary>
        private async Task fahrzeugAuswählenAsync()
        {
            var q = await Konstanten.GeorgRS.Fahrtenbuch.GetFahrzeugeAsync();

            cmbFahrzeuge.ItemsSource = q;
            if (q.Any())
            {
                cmbFahrzeuge.SelectedIndex = 0;
                string vorbelegung = FreieParameter.Fahrzeug;
                if (!string.IsNullOrEmpty(vorbelegung))
                {
                    foreach (var item in q)
                    {
                        if (item.Bezeichnung == vorbelegung)
                        {
                            cmbFahrzeuge.SelectedItem = item;
                        }
                    }
                }
            }
        }

        private async void awc() => await StartAsync();

        protected override async void OnAppearing()
        {
            // StartAsync is awaited before the base call, so each time the page appears it runs
            // the full checks and reloads the vehicle list.
            await StartAsync();
            base.OnAppearing();
        }

        private async Threading StartAsync()
        {
            log.TraceStart("StartAsync");

            CancellationTokenSource cts = new CancellationTokenSource();
            // CancelAfter takes milliseconds, so 600000 limits the checks below to ten minutes.
            cts.CancelAfter(600000);

            using (var frmp = new frmProgress(cts))
            {
                frmp.Show(Konstanten.Texte.Dialoge_Fortschritt_WartenVerbinde);

                log.Information("Überprüfe GEORG RS Verbindung");
                if (await Konstanten.GeorgRS.IstVerbundenAsync(cts))
                {
                    log.Information("Überprüfe GEORG RS Version");
                    // The page runs only against a server at or above this version; an older
                    // server gets the same alert and tab switch as a missing connection.
                    if ((await Konstanten.GeorgRS.VersionAsync(cts)) >= new Version("25.1.21.1"))
                    {
                        // The licence check gets no token, so the ten-minute limit does not apply
                        // to it.
                        if (await Konstanten.GeorgRS.Fahrtenbuch.IstLizenziertAsync())
                        {
                            log.Information("Starte Fahrzeugverwaltung");

                            await fahrzeugAuswählenAsync();
                        }
                        else
                        {
                            // In each failure branch the progress form is closed before the alert
                            // is shown and the app switches to the Stundenzettel tab.
                            frmp.Close();
                            await DisplayAlert("", "Fahrtenbuch nicht lizensiert", "OK");
                            AppShell.Instanz.TabFensterZeigen("//Stundenzettel");
                        }
                    }
                    else
                    {
                        frmp.Close();
                        await DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeineServerVerbindungNetzwerkUndVersionFahrtenbuch, "OK");
                        AppShell.Instanz.TabFensterZeigen("//Stundenzettel");
                    }
                }
                else
                {
                    frmp.Close();
                    log.Information(Konstanten.Texte.Dialoge_Nachricht_KeineServerVerbindungNetzwerkUndVersionFahrtenbuch);
                    await DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeineServerVerbindungNetzwerkUndVersionFahrtenbuch, Konstanten.Texte.Dialoge_OK);
                    AppShell.Instanz.TabFensterZeigen("//Stundenzettel");
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
