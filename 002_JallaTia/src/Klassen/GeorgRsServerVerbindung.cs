using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenhaltung.JsonDB;
using JallaTia.Data.Datenrücktransport;
using Serilog;
using System.Net.Http;
using System.Threading.Tasks;

namespace JallaTia.Klassen
{
    /// <summary>
    /// Fetches the configuration (program parameters) of a user from the office server.
    /// </summary>
    class GeorgRsServerVerbindung
    {
        private static ILogger log { get; } = Log.ForContext<GeorgRsServerVerbindung>();

        /// <summary>
        /// The user's configuration from the server at Adresse, or null when the server sends none.
        /// </summary>
        public static async Task<DORRENIX_Programmparameter?> GetDORRENIXEinstellungen(string Adresse, string UserToken)
        {
            using var verbindung = new GEORG_Connect(Adresse, new HttpClientHandler());
            verbindung.SetUserToken(UserToken);
            // Over rpc the channels exist only once the connection is made.
            if (!await verbindung.PINGAsync())
                return null;
            byte[]? konfiguration = await verbindung.GetKonfigAsync();
            if (konfiguration == null)
            {
                log.Warning("Keine Konfiguration von {Adresse}", Adresse);
                return null;
            }
            return JsonDatenSpeicherung.FromByte<DORRENIX_Programmparameter>(ref konfiguration);
        }
    }
}
