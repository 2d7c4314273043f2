/*
 * Builds the app's Shell and its flyout header: a logo, a settings icon and two labels showing
 * GeorgEchtername and Lizenznehmer from Programmparameter, where any tap opens the settings page.
 * The constructor publishes the instance in the static Instanz so other code can switch tabs,
 * refresh the header labels or set the order form's binding context. When the order tab appears
 * and the external-server setting is on, the order to display is looked up and reloaded from the
 * server if it differs from the one the project manager holds. Navigation to several server-backed
 * routes is cancelled while external access is off, and the user is offered a QR-code setup scan
 * instead.
 */
using JallaTia.CompilerErweiterung;
using JallaTia.Klassen;
using JallaTia.Manager;
using IXRITRA.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JallaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Xamarin.Forms.Shell
    {
        private static readonly Serilog.ILogger log = Serilog.Log.ForContext<AppShell>();
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed shell.
        /// </summary>
        public static AppShell Instanz;

        /// <summary>
        /// Created once and reused: the header template adds these same objects, so setting their
        /// Text in UpdateEinstellungen changes what the header shows.
        /// </summary>
        private IXRITRA.XF.Controls.GsLabel lblGeorgBenutzername = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.Bold, NamedSize.Medium);
        private IXRITRA.XF.Controls.GsLabel lblLizenznehmer = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.Regular, NamedSize.Body);
        
        public AppShell()
        {
            log.TraceStart();
            InitializeComponent();
            // Assigned after InitializeComponent, so code reaching the shell through Instanz finds
            // the XAML-defined tabs already created.
            Instanz = this;

            this.FlyoutBackdrop = Konstanten.Farben.Verläufe.AkzentFarbeVerlauf;
            // One recognizer is shared by the logo, the icon, the label stack and both labels, so
            // a tap anywhere on the header opens the settings page.
            TapGestureRecognizer tapEinstellungen = new TapGestureRecognizer();
            tapEinstellungen.Tapped += Einstellungen_Tapped;

            #region "Flyout"
            // Runs whenever the Shell builds the header; the label texts are read from
            // Programmparameter at that moment and stay empty while it is null.
            this.FlyoutHeaderTemplate = new DataTemplate(() =>
            {
                var flyoutHeader = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Konstanten.Farben.DetailColor
                };

                Grid LogoEinstellungen = new Grid();
                // The 4:1 star split puts the icon in the right fifth; for example, a 300-wide
                // header gives columns of 240 and 60.
                LogoEinstellungen.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }); //Einrückung
                LogoEinstellungen.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                LogoEinstellungen.HeightRequest = 180;
                LogoEinstellungen.Children.Add(new Xamarin.Forms.Image { Aspect = Aspect.AspectFill, Source = "dorrenix_splash_logo", Opacity = 1, GestureRecognizers = { tapEinstellungen } });
                LogoEinstellungen.Children.Add(new Xamarin.Forms.Image { Source = Konstanten.Icons.Einstellungen.Farbig, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 10, 10, 0) , GestureRecognizers = { tapEinstellungen }}); 
                // Children[0] is the logo and Children[1] the icon, by add order; the logo spans
                // both columns, so the icon is drawn over its right edge.
                Grid.SetColumn(LogoEinstellungen.Children[0], 0);
                Grid.SetColumnSpan(LogoEinstellungen.Children[0], 2);
                Grid.SetColumn(LogoEinstellungen.Children[1], 1);
                flyoutHeader.Children.Add(LogoEinstellungen);

                StackLayout gsLayoutLabels = new StackLayout();
                gsLayoutLabels.Orientation = StackOrientation.Vertical;
                gsLayoutLabels.HorizontalOptions = LayoutOptions.Fill;
                gsLayoutLabels.Padding = new Thickness(0);
                gsLayoutLabels.BackgroundColor = Konstanten.Farben.DetailColorDark;
                gsLayoutLabels.GestureRecognizers.Add(tapEinstellungen);

                lblGeorgBenutzername.FontAttributes = FontAttributes.Bold;
                lblGeorgBenutzername.Text = JallaTia.Data.DATEN.Programmparameter != null ? JallaTia.Data.DATEN.Programmparameter.GeorgEchtername : "";
                lblGeorgBenutzername.TextColor = Konstanten.Farben.TextKontrast;
                lblGeorgBenutzername.Margin = new Thickness(10, 14, 10, 0);
                lblGeorgBenutzername.VerticalOptions = LayoutOptions.EndAndExpand;
                lblGeorgBenutzername.HorizontalOptions = LayoutOptions.Start;
                lblGeorgBenutzername.LineBreakMode = LineBreakMode.TailTruncation;
                lblGeorgBenutzername.GestureRecognizers.Add(tapEinstellungen);
                gsLayoutLabels.Children.Add(lblGeorgBenutzername);

                lblLizenznehmer.Text = JallaTia.Data.DATEN.Programmparameter != null ? JallaTia.Data.DATEN.Programmparameter.Lizenz.Lizenznehmer : "";
                lblLizenznehmer.TextColor = Konstanten.Farben.TextKontrast;
                lblLizenznehmer.Margin = new Thickness(10, 0, 10, 10);
                lblLizenznehmer.VerticalOptions = LayoutOptions.StartAndExpand;
                lblLizenznehmer.GestureRecognizers.Add(tapEinstellungen);
                gsLayoutLabels.Children.Add(lblLizenznehmer);

                flyoutHeader.Children.Add(gsLayoutLabels);

                return flyoutHeader;
            });
            #endregion

            Shell.SetBackgroundColor(this, Konstanten.Farben.TitleBarColor);
            // Each time the order tab appears, its displayed order may be reloaded.
            this.tabAuftrag.Appearing += TabAuftrag_Appearing;
            this.btnMitarbeiterzeitkonto.IsVisible = true;
            log.TraceStop();
        }

        private void TabAuftrag_Appearing(object sender, EventArgs e)
        {
            // This handler checks Konstanten.Einstellung, while OnNavigating checks the flag in
            // Programmparameter.
            if(Konstanten.Einstellung.JallaTiaServerExtern)
            {
                // Nothing awaits the returned task, so every exception is caught and logged
                // inside.
                _ = Konstanten.JoinableTaskFactory.RunAsync(async () =>
                {
                    try
                    {
                        // Switches back to the tab's first sub-page before the order is loaded.
                        if (this.tabAuftrag.CurrentItem != this.tabAuftrag.Items[0])
                        {
                            this.tabAuftrag.CurrentItem = this.tabAuftrag.Items[0];
                        }

                        // One token source is handed to the progress form and to both server
                        // calls, and both are disposed when the block ends.
                        using (CancellationTokenSource tokenSource = new CancellationTokenSource())
                        using (IXRITRA.XF.Forms.Progress.frmProgress frm = new IXRITRA.XF.Forms.Progress.frmProgress(tokenSource))
                        {
                            var AktuellenAuftragAufId = getDisplayAuftrag(tokenSource);
                            // Loads only if an id was found and it differs from the manager's
                            // order; with no manager order the right side is null, so any found id
                            // loads. Example: manager holds 12, display id is 15, so order 15 is
                            // fetched.
                            if (AktuellenAuftragAufId != null && JallaTia.Manager.DORRENIXAuftragsprojektmanager.Instanz.Auftrag?.AufId != AktuellenAuftragAufId)
                            {
                                frm.Titel = Konstanten.Texte.Dialoge_Fortschritt_WartenLadeAuftrag;
                                if (!await Konstanten.GeorgRS.IstVerbundenAsync(tokenSource))
                                {
                                    // No alert is shown when the wait was cancelled.
                                    if(!tokenSource.IsCancellationRequested)
                                        await DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_ServerNichtErreichbar, Konstanten.Texte.Dialoge_OK);
                                }
                                else
                                {
                                    var x = await Konstanten.GeorgRS.Auftragsverwaltung.GetGeorgAuftragAsync(AktuellenAuftragAufId.Value, tokenSource);
                                    // The manager's order is replaced by whatever the server call
                                    // returned.
                                    JallaTia.Manager.DORRENIXAuftragsprojektmanager.Instanz.Auftrag = x;
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                });
            }
        }


        /// <summary>
        /// Picks the selected order of the time-clock manager first, then falls back to the order
        /// of the last time-clock entry; returns null when neither yields an id, including an empty
        /// entry list.
        /// </summary>
        public int? getDisplayAuftrag(CancellationTokenSource tokenSource)
        {
            int? AktuellenAuftragAufId = DORRENIXStechuhrmanager.AusgewählterAuftrag?.AufId;
            if (AktuellenAuftragAufId == null)
            {
                AktuellenAuftragAufId = Klassen.Stechuhr.Stechuhr.Instanz.StechuhrEinträge.LastOrDefault()?.GetAuftrag()?.AufId;
            }
            return AktuellenAuftragAufId;
        }

        public void AuftragsFensterZeigen()
        {
            log.TraceStart();
            // Makes the order tab the current item of the currently shown section.
            this.CurrentItem.CurrentItem = tabAuftrag;
            log.TraceStop();
        }

        /// <summary>
        /// Navigates with animation through the application's main page cast to Shell; callers
        /// cannot await completion.
        /// </summary>
        public async void TabFensterZeigen(Xamarin.Forms.ShellNavigationState state)
        {
            await ((Shell)Xamarin.Forms.Application.Current.MainPage).GoToAsync(state, true);
        }

        protected async override void OnNavigating(ShellNavigatingEventArgs args)
        {
            log.TraceStart();
            base.OnNavigating(args);
            // Each part of the target is checked for null before the route strings are compared.
            if (args != null && args.Target != null && args.Target.Location != null && args.Target.Location.OriginalString != null)
            {
                // Exact string comparison: other routes pass, and of the deeper routes only
                // //Aufträge/Stamm is matched.
                if (args.Target.Location.OriginalString == "//Aufträge" || args.Target.Location.OriginalString == "//Adressverwaltung" || args.Target.Location.OriginalString == "//Zeitkonto" || args.Target.Location.OriginalString == "//Stamm" || args.Target.Location.OriginalString == "//Aufträge/Stamm")
                {
                    if (!JallaTia.Data.DATEN.Programmparameter.JallaTiaServerExtern)
                    {
                        // Cancel has to run before the first await, because the async void handler
                        // returns to the Shell at that point and navigation would then continue.
                        args.Cancel();
                        // DisplayAlert returns true for the accept button, which starts the setup
                        // scan.
                        if (await DisplayAlert("", "Ihr GEORG Server ist nicht für den Externen-Zugriff über das Internet eingerichtet. Bitte richten Sie Ihr GEORG entsprechend ein und anschließend scannen Sie den GEORG Einrichtungs Qr-Code erneut.", "Einrichtungs Qr-Code scannen", "OK"))
                        {
                            QrCodeScanner oQrCodeScanner = new QrCodeScanner();
                            await oQrCodeScanner.ScanGeorgEinstellungen();
                        }
                    }
                }
            }
            log.TraceStop();
        }
        #region "Einstellungen"

        /// <summary>
        /// Refreshes the shared header labels, using empty text while Programmparameter is null.
        /// </summary>
        public void UpdateEinstellungen()
        {
            lblGeorgBenutzername.Text = JallaTia.Data.DATEN.Programmparameter != null ? JallaTia.Data.DATEN.Programmparameter.GeorgEchtername : "";
            lblLizenznehmer.Text = JallaTia.Data.DATEN.Programmparameter != null ? JallaTia.Data.DATEN.Programmparameter.Lizenz.Lizenznehmer : "";
        }
        #endregion"

        #region "Tap Events"
        private async void Einstellungen_Tapped(object sender, EventArgs e)
        {
            log.TraceStart();
            try
            {
                log.Information("Schließe FyloutPresenter");
                // The flyout is closed before the settings page is pushed.
                Xamarin.Forms.Shell.Current.FlyoutIsPresented = false;
                log.Information("Rufe frmEinstellungen auf.");
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new Forms.frmEinstellungen());
            }
            catch (Exception ex)
            {
                log.Error(ex);
              
            }

        }

        public ICommand QrCodeErneutScannen => new Command(async () =>
        {

            // Scanning is allowed on Wi-Fi or when external access is already set up; otherwise
            // the user is asked to join the office Wi-Fi.
            if (KonstantenUndFunktionen.ImWifi() || JallaTia.Data.DATEN.Programmparameter.JallaTiaServerExtern)
            {
                QrCodeScanner oQrCodeScanner = new QrCodeScanner();
                await oQrCodeScanner.ScanGeorgEinstellungen();
                // The header is refreshed so values from the scanned setup show right away.
                UpdateEinstellungen();
            }
            else
            {
                await DisplayAlert("", "Verbinden Sie sich mit dem WIFI-NETZ im Büro um den Einrichtungscode scannen zu können", "OK");
            }
        });
        #endregion





        #region "Aufträge"
        public void SetBindingContextFürAuftrag(JallaTia.Data.Datenhaltung.DORRENIX_Auftrag.DORRENIX_Auftrag AktuellerAuftrag)
        {
            log.TraceStart();
            // Binds the order form's static instance directly to the given order.
            Forms.Auftrag.frmAuftrag.Instanz.BindingContext = AktuellerAuftrag;
            log.TraceStop();
        }
        #endregion

        #region "Back Button"
        protected override bool OnBackButtonPressed()
        {
            log.TraceStart();
            // With only one page on the stack, back closes the application.
            if (Xamarin.Forms.Shell.Current.Navigation.NavigationStack.Count() == 1)
            {
                IXRITRA.XF.Funktionen.Anwendung.Close();
            }

            Xamarin.Forms.Shell.Current.Navigation.PopAsync(false);
            log.TraceStop();
            // Returning true tells the platform the back press was handled, so its default
            // handling does not run.
            return true;
        }
        #endregion

        #region "Fenster Einblenden&Ausblenden"
        /// <summary>
        /// Only adds tracing around the base call.
        /// </summary>
        protected async override void OnAppearing()
        {
            log.TraceStart();
            base.OnAppearing();
            log.TraceStop();
        }
        #endregion
    }
}
