/*
 * Lets the user edit the notes of the Auftrag held by the DORRENIXAuftragsprojektmanager
 * singleton. Saving writes the text into the Auftrag, asks the server whether the Auftrag is
 * locked, then uploads it and leaves the page. If the upload fails, the previous notes are put
 * back and an alert is shown.
 */
using System;

using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Manager;

using Serilog;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JallaTia.Forms.Auftrag.Notizen;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class frmAuftragsnotizenBearbeiten : ContentPage {
    private ILogger log { get; } = Log.ForContext<frmAuftragsnotizenBearbeiten>();

    public frmAuftragsnotizenBearbeiten() {
        InitializeComponent();

        this.Title = Konstanten.Texte.Titel_Notizen_Bearbeiten;
        // The save handler casts BindingContext back to DORRENIXAuftragsprojektmanager, so this
        // must stay that type.
        this.BindingContext = DORRENIXAuftragsprojektmanager.Instanz;

        Appearing += FrmAuftragsnotizenBearbeiten_Appearing;
    }

    private void FrmAuftragsnotizenBearbeiten_Appearing(object? sender, EventArgs e) {
        txtNotizen.Focus();
    }

    private async void btnSpeichern_Clicked(object? sender, EventArgs e) {
        log.Debug("Auftragsnotizen speichern");

        var ProjektManager = (DORRENIXAuftragsprojektmanager)this.BindingContext;
        var Auftrag = ProjektManager.Auftrag;
        // The old notes are kept so the Auftrag can be restored if the upload fails.
        var NotizAlt = Auftrag.Notizen;
        Auftrag.Notizen = txtNotizen.Text;
        log.Information("Bitte warten, Notiz wird gespeichert...");

        using IXRITRA.XF.Forms.Progress.frmProgress f = new();
        f.Titel = "Bitte warten, Notiz wird gespeichert...";
        var sperrInfo = await Konstanten.GeorgRS.Auftragsverwaltung.GetSperrinformationAsync(Auftrag.AufId);

        // GesperrtVon of -1 means no lock holder. Any other value shows the lock message and keeps
        // the page open without uploading.
        if (sperrInfo.GesperrtVon != -1) {
            f.Close();
            await KonstantenUndFunktionen.SperrMeldungAsync(sperrInfo);
        } else {
            log.Debug("Notiz " + txtNotizen.Text);

            // Notiz ändern & hochladen
            if (await Konstanten.GeorgRS.Auftragsverwaltung.UpdateAuftragAsync(Auftrag)) {
                log.Information("Notiz übertragen");
                f.Close();
            } else {
                Auftrag.Notizen = NotizAlt;
                log.Information("Notiz NICHT übertragen");
                f.Close();
                await DisplayAlert("", "Notizen konnten nicht erfolgreich übertragen werden", "OK");
            }
            // The page is left after both a successful and a failed upload.
            await Shell.Current.Navigation.PopAsync();
        }
    }

    private void btnAbbruch_Clicked(object? sender, EventArgs e) {
        Shell.Current.Navigation.PopAsync();
    }
}
