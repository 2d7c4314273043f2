/*
 * Shows the notes of the current order, whose data comes from the shared project manager instance
 * set as binding context. The edit button first asks the server for its version and stops with a
 * hint to update if it is below a fixed minimum. It then fetches the order's lock information and
 * opens the edit page as a modal only when nobody holds the lock; otherwise it shows the lock
 * message. A progress overlay covers these server calls and is closed on each branch before any
 * dialog or navigation.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Forms.Auftrag.Notizen;
using JallaTia.Forms.Controls;
using JallaTia.Manager;
using IXRITRA.Logging;
using IXRITRA.XF.Forms.Progress;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JallaTia.Forms.Auftrag
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmAuftragNotizen : GsDORRENIXContentPage
    {
        private static readonly Serilog.ILogger log = Serilog.Log.ForContext<frmAuftragNotizen>();

        ctrlAuftragToolbar toolbar;

        public frmAuftragNotizen()
        {
            InitializeComponent();

            Title = Konstanten.Texte.Titel_Notizen;

            // The click handler casts BindingContext back to this manager type, so it must stay
            // that type.
            this.BindingContext = DORRENIXAuftragsprojektmanager.Instanz;

            toolbar = new ctrlAuftragToolbar(this);
            toolbar.SetToolbarItems();
        }

        private async void btnBearbeiten_Clicked(object sender, EventArgs e)
        {
            // Without a current order the click does nothing and no overlay appears.
            if (((DORRENIXAuftragsprojektmanager)this.BindingContext).Auftrag != null)
            {
                IXRITRA.XF.Forms.Progress.frmProgress progress = new();
                try
                {
                    progress.Show("Bitte warten...");

                    Version minimumVersion = new("21.9.28.1");

                    log.TraceStart(nameof(btnBearbeiten_Clicked));

                    log.Information("Notiz bearbeiten");

                    log.Information("Büro GEORG Verison wird angefragt.");
                    log.Debug($"Mindestversion: {minimumVersion}");

                    var version = await Konstanten.GeorgRS.VersionAsync();

                    log.Debug($"Version: {version}");

                    if (version >= minimumVersion)
                    {
                        progress.Titel = "Überprüfe Auftrags Sperrstatus";

                        var vonAuId = ((DORRENIXAuftragsprojektmanager)this.BindingContext).Auftrag.AufId;

                        var sperrInfos = await Konstanten.GeorgRS.Auftragsverwaltung.GetSperrinformationAsync(vonAuId);

                        if (sperrInfos != null)
                        {
                            log.Debug($"Sperrinfo: {sperrInfos}");

                            // A value of -1 marks an order that nobody has locked; any other value
                            // leads to the lock message.
                            if (sperrInfos.GesperrtVon == -1)
                            {
                                //Auftrag ist nicht gesperrt

                                var page = new frmAuftragsnotizenBearbeiten() { BindingContext = this.BindingContext };

                                // The edit page shares this page's binding context, so both work
                                // on the same order object.
                                var navPage = new NavigationPage(page);

                                navPage.BarBackgroundColor = Konstanten.Farben.DetailColor;

                                progress.Close();
                                await Shell.Current.Navigation.PushModalAsync(navPage, true);
                            }
                            else
                            {
                                log.Debug("Auftrag ist gesperrt");

                                progress.Close();

                                await KonstantenUndFunktionen.SperrMeldungAsync(sperrInfos);
                            }
                        }
                        else
                        {
                            // If no lock information comes back, the overlay closes and nothing
                            // else happens.
                            progress.Close();
                        }
                    }
                    else
                    {
                        progress.Close();

                        await DisplayAlert("", "Bitte aktualisieren Sie Ihr Büro-GEORG um diese Funktion verwenden zu können.", "OK");
                    }
                }
                finally
                {
                    // Runs even when a server call throws, so the overlay is always released.
                    progress?.Dispose();
                }
            }
        }
    }
}
