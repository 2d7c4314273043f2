/*
 * Opens a JSON-RPC connection to the host in BaseAddress and binds one typed proxy per named
 * server channel, exposing each as a property. MitVerbindungsServerVerbindenAsync first tries to
 * reuse a live connection by pinging through NeutralKanal. Otherwise it resolves the host,
 * connects, binds the channels in a fixed order and asks the server for its version. It binds
 * IFahrtenbuchKanal only on new enough servers. Failures are logged and reported as false instead
 * of thrown. Dispose releases the connection and clears the channel properties, and a later
 * connect call builds everything afresh.
 */
using JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle;
using IXRITRA.Funktionen.JsonRpc;
using IXRITRA.Logging;
using Serilog;
using System;
using System.Net;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc
{
    public class JsonRpcClient : IDisposable
    {
        private ILogger logger;

        public Uri BaseAddress { get; set; }

        public JsonRpcClient()
        {
            logger = SerilogExtension.Logger.ForContext<JsonRpcClient>();
        }

        /// <summary>
        /// Null until a connection attempt. Every fresh attempt replaces it, and it is reset to
        /// null when DNS returns no address or on Dispose.
        /// </summary>
        private KanalClient _client { get; set; } = null;

        public IAuthKanal AuthKanal { get; private set; }
        public INeutralKanal NeutralKanal { get; private set; }

        public IAdressverwaltungKanal AdressverwaltungKanal { get; private set; }

        public IAuftragsverwaltungKanal AuftragsverwaltungKanal { get; private set; }

        public IDatenkarussellKanal DatenkarussellKanal { get; private set; }

        public IFilterKanal FilterKanal { get; private set; }

        public IKonfigurationKanal KonfigurationKanal { get; private set; }

        public ITimKanal TimKanal { get; private set; }

        public ILoginKanal LoginKanal { get; private set; }
        public IStundenzettelImportKanal StundenzettelImportKanal { get; private set; }

        public IFahrtenbuchKanal FahrzeugverwaltungKanal { get; private set; }


        public async Task<bool> MitVerbindungsServerVerbindenAsync()
        {
            try
            {
                logger.TraceStart();

                // A connected socket is followed by a ping whose result is returned directly, so a
                // false ping does not trigger a reconnect.
                if (_client != null)
                {
                    if (this._client.TcpClient.Connected)
                    {
                        try
                        {
                            return await NeutralKanal.PINGAsync();
                        }

                        catch (StreamJsonRpc.ConnectionLostException lostConnect)
                        {
                            // Only a lost connection falls through to a full reconnect. Any other
                            // exception from the ping reaches the outer catch and returns false.
                            logger.Error(lostConnect, "MitVerbindungsServerVerbindenAsync1");
                            logger.Information("versuche Verbindung erneut aufzubauen");
                        }
                    }
                }

                logger.Information($"jsonrpc.ConnectAsync({BaseAddress})");


                // BaseAddress must be set before calling. If it is null, the DNS lookup below
                // throws and the method returns false.
                this._client = new KanalClient(eMessageFormatter.JsonSerializer);

                IPAddress[] adressen = await Dns.GetHostAddressesAsync(BaseAddress.DnsSafeHost);

                if (adressen.Length > 0)
                {
                    logger.Information("Start ConnectAsync(); Warte auf Ende");
                    // All resolved addresses are passed on; they are not filtered to IPv4.
                    await _client.ConnectAsync(adressen, BaseAddress.Port);
                    logger.Information("Ende ConnectAsync()");

                    logger.Information("Start Anfrage nach PRIRILOR RS Version");


                    #region Alle Kanäle laden
                    logger.Information("Start INeutralKanal(); Warte auf Ende");
                    // NeutralKanal is bound first because the version query and the final ping go
                    // through it. If any bind throws, the method returns false and the channels
                    // bound so far stay assigned.
                    this.NeutralKanal = await _client.VerbindeMitKanalAsync<INeutralKanal>("INeutralKanal");
                    logger.Information("Ende INeutralKanal()");

                    logger.Information("Start IAuthKanal(); Warte auf Ende");
                    this.AuthKanal = await _client.VerbindeMitKanalAsync<IAuthKanal>("IAuthKanal");
                    logger.Information("Ende IAuthKanal()");

                    logger.Information("Start IAdressverwaltungKanal(); Warte auf Ende");
                    this.AdressverwaltungKanal = await _client.VerbindeMitKanalAsync<IAdressverwaltungKanal>("IAdressverwaltungKanal");
                    logger.Information("Ende IAdressverwaltungKanal()");

                    logger.Information("Start IAuftragsverwaltungKanal(); Warte auf Ende");
                    this.AuftragsverwaltungKanal = await _client.VerbindeMitKanalAsync<IAuftragsverwaltungKanal>("IAuftragsverwaltungKanal");
                    logger.Information("Ende IAuftragsverwaltungKanal()");

                    logger.Information("Start IDatenkarussellKanal(); Warte auf Ende");
                    this.DatenkarussellKanal = await _client.VerbindeMitKanalAsync<IDatenkarussellKanal>("IDatenkarussellKanal");
                    logger.Information("Ende IDatenkarussellKanal()");

                    logger.Information("Start IFilterKanal(); Warte auf Ende");
                    this.FilterKanal = await _client.VerbindeMitKanalAsync<IFilterKanal>("IFilterKanal");
                    logger.Information("Ende IFilterKanal()");

                    logger.Information("Start IKonfigurationKanal(); Warte auf Ende");
                    this.KonfigurationKanal = await _client.VerbindeMitKanalAsync<IKonfigurationKanal>("IKonfigurationKanal");
                    logger.Information("Ende IKonfigurationKanal()");

                    logger.Information("Start ITimKanal(); Warte auf Ende");
                    this.TimKanal = await _client.VerbindeMitKanalAsync<ITimKanal>("ITimKanal");
                    logger.Information("Ende ITimKanal()");

                    logger.Information("Start ILoginKanal(); Warte auf Ende");
                    this.LoginKanal = await _client.VerbindeMitKanalAsync<ILoginKanal>("ILoginKanal");
                    logger.Information("Ende ILoginKanal()");

                    logger.Information("Start IStundenzettelImportKanal(); Warte auf Ende");
                    this.StundenzettelImportKanal = await _client.VerbindeMitKanalAsync<IStundenzettelImportKanal>("IStundenzettelImportKanal");
                    logger.Information("Ende IStundenzettelImportKanal()");
                    #endregion


                    Version version = await NeutralKanal.VersionAsync();
                    logger.Debug("PRIRILOR RS Version {@0}", version);

                    if (version >= new Version(25, 1, 21, 1))
                    {
                        logger.Information("Start IStundenzettelImportKanal(); Warte auf Ende");
                        this.FahrzeugverwaltungKanal = await _client.VerbindeMitKanalAsync<IFahrtenbuchKanal>("IFahrtenbuchKanal");
                        logger.Information("Ende IStundenzettelImportKanal()");
                    }



                    logger.Information("Frage PING an Server an");
                    // The ping result is not checked; reaching this line means the method returns
                    // true.
                    await NeutralKanal.PINGAsync();
                    return true;

                }
                else
                {
                    // DNS returned no address, so the new, unconnected client is dropped and the
                    // method returns false.
                    this._client = null;
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Failures in DNS lookup, connect, channel binding and the version query all end
                // here; the caller sees only false.
                logger.Error(ex, "MitVerbindungsServerVerbindenAsync2");
                return false;
            }
        }

        public void Dispose()
        {
            // A second call finds _client already null and skips disposal.
            if (this._client != null)
            {
                this._client.Dispose();
                this._client = null;
            }

            // AuthKanal and FahrzeugverwaltungKanal are not cleared here and keep their
            // references.
            this.AdressverwaltungKanal = null;
            this.AuftragsverwaltungKanal = null;
            this.DatenkarussellKanal = null;
            this.FilterKanal = null;
            this.KonfigurationKanal = null;
            this.NeutralKanal = null;
            this.TimKanal = null;
            this.LoginKanal = null;
            this.StundenzettelImportKanal = null;
        }
    }
}
