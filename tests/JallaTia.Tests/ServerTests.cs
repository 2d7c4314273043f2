/*
 * Checks GEORG_Connect against a server started on a minimal inline data set. IAsyncLifetime
 * writes the JSON to a temporary folder and starts the server before each test, then disposes it
 * and deletes the folder afterwards. The test pings, reads the version, confirms the token is
 * accepted and fetches order 7 with its participant.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GeorgServer;
using JallaTia.Data.Datenrücktransport;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>GEORG_Connect against the office server stand-in over rpc:// (issue 3); the app's jobs take the HTTP path.</summary>
    public class ServerTests : IAsyncLifetime
    {
        const string Daten = """
            { "Version": "26.1.1.1",
              "Benutzer": [ { "ID": 1, "Login": "anna", "Echtername": "Anna Berg", "Token": "tok-anna" } ],
              "Aufträge": [ { "Auftrag": { "AufId": 7, "AuftragsnummerIntern": "20250007", "Auftragsarten": [ { "Bezeichnung": "Gebäudeeinmessung" } ],
                  "Auftragsbeteiligte": [ { "Adresse": { "AdressId": 3, "natürlichePerson1": { "Anrede": "Herr", "Vorname": "Tom", "Nachname": "Weiß" } },
                                            "Felder": [ {}, {}, {}, {} ] } ] } } ] }
            """;

        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own folder.
        /// </summary>
        readonly string ordner = Directory.CreateTempSubdirectory("jallatia-server").FullName;
        GeorgServerInstanz server;

        public async Task InitializeAsync()
        {
            File.WriteAllText(Path.Combine(ordner, "daten.json"), Daten);
            server = await GeorgServer.Program.StartenAsync(Path.Combine(ordner, "daten.json"));
        }

        public async Task DisposeAsync()
        {
            // The server is disposed before its data file's folder is deleted.
            await server.DisposeAsync();
            Directory.Delete(ordner, true);
        }

        [Fact]
        public async Task VerbindungVersionUndAuftragMitBeteiligten()
        {
            using var c = new GEORG_Connect(server.RpcAdresse, new HttpClientHandler());
            c.SetUserToken("tok-anna");
            // "tok-anna" is the token of the only user in Daten.
            Assert.True(await c.PINGAsync());
            // The version comes from the "Version" field of Daten.
            Assert.Equal(new Version(26, 1, 1, 1), await c.VersionAsync());
            Assert.True(await c.IstAuthentifiziertAsync());

            // 7 is the AufId in Daten; the token source passed here is never cancelled.
            var auftrag = await c.Auftragsverwaltung.GetGeorgAuftragAsync(7, new CancellationTokenSource());
            Assert.Equal("20250007", auftrag.AuftragsnummerIntern);
            Assert.Equal("Weiß", auftrag.Auftragsbeteiligte.Single().Adresse.natürlichePerson1.Nachname);
        }
    }
}
