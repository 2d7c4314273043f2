using System.IO;
using System.Threading.Tasks;

using JallaTia.Converter;
using JallaTia.Data;
using JallaTia.Forms.Stechuhr.Auftrag;

using Serilog;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace JallaTia
{
    /// <summary>
    /// Die Anwendung: lädt die Daten des Geräts und zeigt AppShell, oder, solange keine
    /// Programmparameter eingerichtet sind, die Einrichtungsseite (frmNeuerAuftrag ohne manuelle
    /// Eingabe). Öffnet die Seiten für neue Aufträge und führt zur Stechuhr zurück.
    /// </summary>
    public class App : Xamarin.Forms.Application
    {
        private static readonly Serilog.ILogger log = Serilog.Log.ForContext<App>();

        public static App Instanz { get; private set; }

        public App()
        {
            Instanz = this;
            // Der Kontext der Aufgabenfabrik gehört zum Hauptthread, auf dem die App entsteht.
            _ = Konstanten.JoinableTaskFactory;

            Resources.Add("HatTextKonverter", new HatTextKonverter());
            Resources.Add("BooleanUmdrehenKonverter", new BooleanUmdrehenKonverter());

            string datenpfad = Path.Combine(FileSystem.AppDataDirectory, "DORRENIX");
            Directory.CreateDirectory(datenpfad);
            DATEN.Datenladen(datenpfad);
            Log.Logger = new LoggerConfiguration()
                .Enrich.FromLogContext()
                .WriteTo.File(Path.Combine(DATEN.GetLogPfad(), "JallaTia-.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
            // Die Stechuhr liegt in derselben Datenbank.
            Klassen.Stechuhr.Stechuhr.Instanz.Ersteinrichtung(datenpfad);

            if (DATEN.Programmparameter != null)
            {
                AppShellStarten();
            }
            else
            {
                log.Information("Keine Programmparameter: Einrichtung über den Einrichtungs-QR-Code");
                MainPage = new frmNeuerAuftrag(Konstanten.Texte.Titel_Einstellungen, Konstanten.Texte.Beschriftung_Willkommen, Konstanten.Texte.Dialoge_Nachricht_EinrichtungsQRCodeSchannen, false);
            }
        }

        /// <summary>
        /// Zurück im Vordergrund, etwa nach Office Lens: neue Scans kommen in die Fotos des Auftrags.
        /// </summary>
        protected override void OnResume()
        {
            Klassen.OfficeLensImporter.Current.DoAutoImport();
        }

        /// <summary>
        /// Zeigt AppShell als Hauptseite.
        /// </summary>
        public void AppShellStarten()
        {
            MainPage = new AppShell();
        }

        /// <summary>
        /// Schließt offene modale Seiten und zeigt die Stechuhr.
        /// </summary>
        public async Task ZurückZumStechuhrfenster()
        {
            while (MainPage.Navigation.ModalStack.Count > 0)
                await MainPage.Navigation.PopModalAsync();
            if (MainPage is Shell shell)
                await shell.GoToAsync("//Stundenzettel");
        }

        /// <summary>
        /// Öffnet die Seite für einen neuen Auftrag (QR-Code oder manuelle Eingabe) modal.
        /// </summary>
        public async Task NeuerAuftrag()
        {
            await MainPage.Navigation.PushModalAsync(new frmNeuerAuftrag(Konstanten.Texte.Titel_NeuerAuftrag, Konstanten.Texte.Text_NeuerAuftrag, Konstanten.Texte.Text_NeuerAuftragDurchQR, true));
        }

        /// <summary>
        /// Öffnet die manuelle Auftragsanlage; die modale Seite für neue Aufträge wird vorher geschlossen.
        /// </summary>
        /// <param name="NurFotos">Vorgabe für "nur Fotos, keine Zeiten"</param>
        public async Task NeuerManuellerAuftrag(bool NurFotos)
        {
            if (MainPage.Navigation.ModalStack.Count > 0)
                await MainPage.Navigation.PopModalAsync();
            await MainPage.Navigation.PushAsync(new frmManuellerNeuerAuftrag(NurFotos));
        }

        /// <summary>
        /// Ruft die Nummer an, mit der die App gestartet wurde (Extra "anruf").
        /// </summary>
        public void Telefonieren(string Nummer)
        {
            log.Information("Anruf " + Nummer);
            KonstantenUndFunktionen.TelefonnummerWählen(Nummer);
        }
    }
}
