using System.IO;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>Start of the app through the Android launcher with saved program parameters (issue 5); without them EinrichtungTests start on the first-setup page.</summary>
    public class StartTests
    {
        [Fact]
        public void MitProgrammparameternZeigtAppShellMitBenutzerUndLizenznehmer()
        {
            string home = Directory.CreateTempSubdirectory("jallatia-start").FullName;
            try
            {
                // Saved as the program saves them: in the database of its data folder on the device.
                string datenpfad = Path.Combine(home, "files", "DORRENIX");
                Directory.CreateDirectory(datenpfad);
                DATEN.Datenladen(datenpfad);
                var parameter = new DORRENIX_Programmparameter { GeorgBenutzername = "mmuster", GeorgEchtername = "Max Muster" };
                parameter.Lizenz.Lizenznehmer = "Vermessung Beispiel";
                Assert.True(parameter.Speichern());
                DATEN.Datenbank.Close();
                DATEN.Programmparameter = null;

                using var app = AppTreiber.Starten(home);
                app.ZeigenBis("Flyout:", "#lblGeorgBenutzername: Max Muster", "#lblLizenznehmer: Vermessung Beispiel");
            }
            finally
            {
                Directory.Delete(home, true);
            }
        }
    }
}
