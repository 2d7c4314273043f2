/*
 * Builds a settings page that asks the user to scan a setup QR code: a centered column with an
 * icon, a welcome line, an instruction line, a scan button and a hidden activity indicator.
 * Pressing the button swaps it for the running indicator. A scan then starts only when a Wi-Fi
 * connection profile is present; otherwise a no-Wi-Fi alert is shown. After either path, the
 * button comes back and the indicator is stopped and hidden.
 */
using DevExpress.XamarinForms.Editors;
using JallaTia.Forms.Controls;
using JallaTia.Klassen;
using IXRITRA.XF;
using IXRITRA.XF.Controls;
using Serilog;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JallaTia.Forms
{
    class frmEinstellungenScannen : ContentPage
    {
        /// <summary>
        /// These are kept as fields because the click handler toggles their visibility.
        /// </summary>
        private GsDORRENIXButton btnScanner;
        private ActivityIndicator ProgressBar;


        // ******************************
        // private Variablen
        // ******************************

        ILogger log { get; } = Serilog.Log.ForContext<frmEinstellungenScannen>();


        // ******************************
        // Konstruktor
        // ******************************

        public frmEinstellungenScannen()
        {
            Title = Konstanten.Texte.Titel_Einstellungen;

            Grid mainGrid = new Grid
            {
                BackgroundColor = Konstanten.Farben.DetailColor
            };

            // The negative top margin lifts the vertically centered column 100 units above the
            // center.
            StackLayout ScannenLayout = new StackLayout()
            {
                Margin = new Thickness(0, -100, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };

            Image ScannenImage = new Image()
            {
                Margin = new Thickness(0, 0, 0, 30),
                Source = Konstanten.Icons.IconDORRENIXWhite,
                WidthRequest = KonstantenUndFunktionen.GrößeBerechnen(33.3),
                HeightRequest = KonstantenUndFunktionen.GrößeBerechnen(33.3),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            ScannenLayout.Children.Add(ScannenImage);

            GsLabel WillkommenLabel = new GsLabel(eFont.Default, NamedSize.Subtitle)
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Konstanten.Texte.Beschriftung_Willkommen,
                TextColor = Color.White,
                FontSize = GsControls.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            ScannenLayout.Children.Add(WillkommenLabel);

            string info = Konstanten.Texte.Dialoge_Nachricht_EinrichtungsQRCodeSchannen;

            GsLabel QrCodeLabel = new GsLabel(eFont.Default, NamedSize.Subtitle)
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = info,
                TextColor = Color.White,
                FontSize = GsControls.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            ScannenLayout.Children.Add(QrCodeLabel);

            btnScanner = new GsDORRENIXButton();
            btnScanner.Text = Konstanten.Texte.TBI_QrCodeScannen;
            btnScanner.Icon = Konstanten.Icons.QRCodeScan;
            btnScanner.Clicked += BtnScanner_Clicked;
            btnScanner.TextColor = Color.White;
            btnScanner.BorderColor = Color.White;
            btnScanner.BorderThickness = 1;
            btnScanner.Margin = new Thickness(20, 70, 20, 0);
            btnScanner.BackgroundColor = Konstanten.Farben.DetailColorBright;
            ScannenLayout.Children.Add(btnScanner);

            // The indicator starts stopped and hidden; only the click handler turns it on while a
            // scan or alert is pending.
            ProgressBar = new ActivityIndicator();
            ProgressBar.IsRunning = false;
            ProgressBar.IsVisible = false;
            ProgressBar.HorizontalOptions = LayoutOptions.CenterAndExpand;
            ProgressBar.Color = Color.White;
            ScannenLayout.Children.Add(ProgressBar);

            mainGrid.Children.Add(ScannenLayout);
            this.Content = mainGrid;
        }

        /// <summary>
        /// The button is hidden first, so it can't be pressed again while the scan or the alert is
        /// awaited. As an async void handler, this method returns to its caller at the first await,
        /// and the rest runs when that task completes.
        /// </summary>
        private async void BtnScanner_Clicked(object sender, EventArgs e)
        {
            // UI anpassen und ProgressBar einblenden
            ProgressBar.IsRunning = true;
            ProgressBar.IsVisible = true;
            btnScanner.IsVisible = false;

            log.Debug("btnEinstellungsQrCodeScannen");

            // This only checks that Wi-Fi is among the active connection profiles, so a device on
            // mobile data alone gets the alert branch.
            if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
            {
                QrCodeScanner scanner = new QrCodeScanner();

                // An exception thrown here is logged, so the UI below is reset as well.
                try
                {
                    await scanner.ScanGeorgEinstellungen();
                }
                catch (Exception ex)
                {
                    log.Error(ex, "btnEinstellungsQrCodeScannen");
                }
            }
            else
            {
                log.Debug("btnEinstellungsQrCodeScannen; keine WLAN-Verbindung");

                // Hinweisfenster anzeigen
                await DisplayAlert(Konstanten.Texte.Dialoge_Titel_KeinWLAN, Konstanten.Texte.Dialoge_Nachricht_EinrichtungKeinWLAN, Konstanten.Texte.Dialoge_OK);
            }

            // UI wieder zurücksetzen
            btnScanner.IsVisible = true;
            ProgressBar.IsRunning = false;
            ProgressBar.IsVisible = false;
        }
    }
}
