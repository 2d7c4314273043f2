using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GeorgServer;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenhaltung.JsonDB;
using JallaTia.Data.Datenrücktransport;

namespace JallaTia.Tests
{
    /// <summary>
    /// A job's surroundings: the office server stand-in in-process on free loopback ports, and a device storage
    /// (JALLATIA_HOME) whose program parameters are the configuration that server hands the user at setup, saved
    /// as the setup saves them. Then the app is started on it through the launcher.
    ///   await using var u = await Umgebung.StartenAsync();            // sample data stubs/GeorgServer/daten.json
    ///   await using var u = await Umgebung.StartenAsync(json);        // the test's own data (same shape)
    ///   using var app = u.AppStarten();   u.Server.Speicher ...
    ///   using var app = u.AppStarten("go //Aufträge", "#lblGEORGAuftragsnummer: 250112");   // opened on that page
    /// </summary>
    public sealed class Umgebung : IAsyncDisposable
    {
        public GeorgServerInstanz Server { get; private set; }
        public string Home { get; } = Directory.CreateTempSubdirectory("jallatia-umgebung").FullName;
        public string Datenpfad => Path.Combine(Home, "files", "DORRENIX");

        public static string Beispieldaten
        {
            get
            {
                var ordner = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(ordner.FullName, "JallaTia.sln")))
                    ordner = ordner.Parent;
                return Path.Combine(ordner.FullName, "stubs", "GeorgServer", "daten.json");
            }
        }

        public static async Task<Umgebung> StartenAsync(string datenJson = null, string token = "tok-mlindner-7f3a9c", string benutzer = "mlindner", string echtername = "Martin Lindner", Action<string> dokumente = null)
        {
            var u = new Umgebung();
            string datei = Beispieldaten;
            if (datenJson != null)
            {
                datei = Path.Combine(u.Home, "daten.json");
                File.WriteAllText(datei, datenJson);
                // The server reads the orders' documents from dokumente/<order number>/ beside its data file at start.
                dokumente?.Invoke(Path.Combine(u.Home, "dokumente"));
            }
            u.Server = await GeorgServer.Program.StartenAsync(datei);

            using var verbindung = new GEORG_Connect(u.Server.HttpAdresse, new HttpClientHandler());
            verbindung.SetUserToken(token);
            byte[] konfiguration = await verbindung.GetKonfigAsync();
            var parameter = JsonDatenSpeicherung.FromByte<DORRENIX_Programmparameter>(ref konfiguration);
            parameter.GeorgOnlineUserToken = token;
            parameter.GeorgBenutzername = benutzer;
            parameter.GeorgEchtername = echtername;
            parameter.GEORGRücktransportAdresse = u.Server.HttpAdresse;

            Directory.CreateDirectory(u.Datenpfad);
            DATEN.Datenladen(u.Datenpfad);
            parameter.Speichern();
            DATEN.Datenbank.Close();
            DATEN.Programmparameter = null;
            return u;
        }

        /// <summary>Points the set-up app at another server address before it starts.</summary>
        public void ServerAdresseSetzen(string adresse)
        {
            DATEN.Datenladen(Datenpfad);
            DATEN.Programmparameter.JallaTiaServer = adresse;
            DATEN.Programmparameter.Speichern();
            DATEN.Datenbank.Close();
            DATEN.Programmparameter = null;
        }

        /// <summary>Starts the app; with a screen command (e.g. "go //Aufträge") it opens that page and waits until it shows every text.</summary>
        public AppTreiber AppStarten(string befehl = null, params string[] texte)
        {
            var app = AppTreiber.Starten(Home);
            if (befehl != null)
            {
                app.Befehl(befehl);
                app.ZeigenBis(texte);
            }
            return app;
        }

        /// <summary>Waits until the condition holds, e.g. the server has what the app sent.</summary>
        public static async Task WartenAsync(Func<bool> bedingung)
        {
            var bis = DateTime.UtcNow.AddSeconds(20);
            while (!bedingung())
            {
                if (DateTime.UtcNow > bis)
                    throw new TimeoutException("Bedingung nicht erreicht.");
                await Task.Delay(100);
            }
        }

        public async ValueTask DisposeAsync()
        {
            await Server.DisposeAsync();
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
