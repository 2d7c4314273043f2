/*
 * Wraps the calls a client makes to the server behind one connection object that speaks either
 * plain HTTP with JSON or a JSON-RPC channel. The constructor picks the mode once, from the base
 * address: an "rpc:" prefix selects RPC. The outer class owns the transport state: the HttpClient
 * or JsonRpcClient, the RPC request header holding the user token, and the cached server version.
 * It offers private Get, Post and Put helpers that turn every HTTP failure into a default value.
 * Nested classes such as Auftragsverwaltung, Fahrtenbuch, TIM or Login keep a back-reference to
 * the connection and, per method, either call the matching RPC channel with the shared header or
 * build a versioned REST path and go through the helpers. Connect sets the user token right after
 * construction; with the plain constructor the caller sets it through SetUserToken.
 */
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Adresse;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_DokEx;
using JallaTia.Data.Datenhaltung.DORRENIX_Filter;
using JallaTia.Data.Datenhaltung.DORRENIX_Fahrtenbuch;
using JallaTia.Data.Datenhaltung.DORRENIX_Login;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenrücktransport.JsonRpc;
using JallaTia.Data.TIM.Zeitkonto;
using IXRITRA.Logging;
using Microsoft.VisualStudio.Threading;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport
{
    /// <summary>
    /// Klasse zur Verwaltung der Anfragen an GEORGonline
    /// </summary>
    public class GEORG_Connect : IDisposable
    {
        /// <summary>
        /// Static logger shared by all instances. The nested Adressverwaltung, Auftragsverwaltung,
        /// Filter and Stundenzettelimport classes write to it too, while the other nested classes
        /// have their own.
        /// </summary>
        internal static ILogger logger = Log.ForContext<GEORG_Connect>();

        /// <summary>
        /// Created only in RPC mode and null in HTTP mode. Several methods test "jsonRpcClient is
        /// not null" instead of the mode flag; both give the same answer because the constructor
        /// sets them together. Dispose sets it back to null.
        /// </summary>
        public JsonRpcClient jsonRpcClient;
        /// <summary>
        /// Kept so the webClient getter can build a fresh HttpClient on the same handler whenever
        /// the backing field is null.
        /// </summary>
        private HttpClientHandler _handler;
#pragma warning disable IDE1006 // Benennungsstile
        internal HttpClient? _webClient;
#pragma warning restore IDE1006 // Benennungsstile
        /// <summary>
        /// In HTTP mode the getter creates the client on demand, so it hands out a non-null client.
        /// In RPC mode it always returns null, and Dispose relies on that null to choose which
        /// client to release.
        /// </summary>
        internal HttpClient? webClient
        {
            get
            {
                if (_verbindungsArt == eGeorgVerbindungsArt.HTTP)
                {
                    if (_webClient == null)
                        webClient = new HttpClient(_handler);
                    return _webClient;
                }
                else
                    return null;

            }
            set
            {
                _webClient = value;
            }
        }
        /// <summary>
        /// Carries the Authentication token passed with each RPC channel call. It is created only
        /// in RPC mode, so it stays null on HTTP connections.
        /// </summary>
        RpcAnfrageHeader rpcAnfrageHeader { get; set; }
        /// <summary>
        /// Set in the constructor; it decides between the REST helpers and the RPC channels in
        /// VersionAsync, IstAuthentifiziertAsync, PINGAsync, GetKonfigAsync and the nested classes.
        /// </summary>
        internal eGeorgVerbindungsArt _verbindungsArt { get; set; }
        /// <summary>
        /// Shorthand the nested classes use to take the RPC branch.
        /// </summary>
        internal bool RpcModus => _verbindungsArt == eGeorgVerbindungsArt.RPC;

        /// <summary>
        /// Returns the address that Init stored in the client of the active mode, so it already
        /// ends with a slash.
        /// </summary>
        public string BaseAddress
        {
            get
            {
                if (_verbindungsArt == eGeorgVerbindungsArt.HTTP)
                    return webClient.BaseAddress.ToString();
                else
                    return jsonRpcClient.BaseAddress.ToString();
            }
        }
        /// <summary>
        /// Only the host name of that same stored address, without scheme, port or path.
        /// </summary>
        public string Host
        {
            get
            {
                if (_verbindungsArt == eGeorgVerbindungsArt.HTTP)
                    return webClient.BaseAddress.Host;
                else
                    return jsonRpcClient.BaseAddress.Host;
            }
        }

        ///<summary>
        /// Verbindungsaufbau
        ///</summary>
        ///<returns>null, wenn Programmparameter fehlen</returns>
        public static GEORG_Connect Connect(HttpClientHandler handler)
        {
            logger.TraceStart();

            // Returns null instead of throwing when the program parameters, the server address or
            // the user token are missing, so callers must check the result before use.
            if (DATEN.Programmparameter is not null)
            {
                var georgServer = DATEN.Programmparameter.JallaTiaServer;
                if (georgServer is not null && DATEN.Programmparameter.GeorgOnlineUserToken is not null)
                {
                    // The server parameter goes straight to the constructor. A value starting with
                    // "rpc:" therefore yields an RPC connection, and anything else yields an HTTP
                    // one.
                    var verbindung = new GEORG_Connect(georgServer, handler);
                    // The token from the program parameters goes into the RPC header or the Bearer
                    // header before the connection is handed out, so calls made right after
                    // Connect already carry it.
                    verbindung.SetUserToken(DATEN.Programmparameter.GeorgOnlineUserToken);
                    return verbindung;
                }
                else
                {
                    // Es fehlen Programmparameter;
                    return null;
                }
            }
            else
                return null;
        }

        // Nur gültige Zertifikate akzeptieren
        private bool NurGültigeZertifikateAkzeptieren(object sender, X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when TLS validation reported no policy error at all. A
            // name mismatch, an untrusted chain or a missing certificate each make it return
            // false, and the connection is then refused.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Relative prefixes joined with each request path. The general one serves version, ping
        /// and auth/check; the numbered ones address the server API versions used by the individual
        /// endpoints. Each ends with a slash, so "Präfix + Pfad" yields, for example,
        /// "api/dorrenix/v1/fahrtenbuch/".
        /// </summary>
        readonly string constPräfixAllgemein = "api/";
        readonly string constPräfixGTGV1 = "api/dorrenix/v1/";
        readonly string constPräfixGTGV2 = "api/dorrenix/v2/";
        readonly string constPräfixGTGV3 = "api/dorrenix/v3/";
        readonly string constPräfixGTGV4 = "api/dorrenix/v4/";
        readonly string constPräfixGTGV5 = "api/dorrenix/v5/";
        /// <summary>
        /// Verbindungsaufbau und Initialisierung
        /// </summary>
        /// <param name="baseAddress">URI zur API-Methoden bzw RPS-Mode rpc:localhost:1666</param>
        public GEORG_Connect(string baseAddress, HttpClientHandler handler)
        {

            // The handler belongs to the caller, so the revocation setting on the next line also
            // applies to any other HttpClient the caller builds on it.
            _handler = handler;
            // Asks the handler to check certificate revocation lists during TLS validation.
            handler.CheckCertificateRevocationList = true;

            // The "rpc:" scheme selects JSON-RPC, as in the parameter description; every other
            // address is treated as an HTTP base URI.
            if (baseAddress.StartsWith("rpc:"))
            {
                // Mode, header and RPC client are set together here. UserToken, SetUserToken, Init
                // and Dispose depend on jsonRpcClient being non-null exactly in this mode.
                _verbindungsArt = eGeorgVerbindungsArt.RPC;
                rpcAnfrageHeader = new RpcAnfrageHeader();
                jsonRpcClient = new JsonRpcClient();
                // Bei RPC gibt es derzeit keinen benötigten http-Client
            }
            else
            {
                // In HTTP mode no RPC header or RPC client is created, so rpcAnfrageHeader and
                // jsonRpcClient stay null.
                _verbindungsArt = eGeorgVerbindungsArt.HTTP;
                // Assigned through the property setter, which only fills _webClient.
                webClient = new HttpClient(handler);
            }
            // Init must run after the client of the chosen mode exists, because it writes the base
            // address and headers into that client.
            Init(baseAddress);

            // The nested service objects are built last. Each keeps a reference to this
            // connection, so all of them share its client, header, token and cached version.
            // Constructing TIM also replaces the global Datenbank.Current.
            this.Auftragsverwaltung = new GEORG_Connect_Auftragsverwaltung(this);
            this.StundenzettelExport = new GEORG_Connect_Stundenzettelimport(this);
            this.Adressverwaltung = new GEORG_Connect_Adressverwaltung(this);
            this.Fahrtenbuch = new GEORG_Connect_Fahrtenbuch(this);
            this.TIM = new GEORG_Connect_TIM(this);
            this.Login = new GEORG_Connect_Login(this);
            this.Datenkarussell = new GEORG_Connect_Datenkarussell(this);
        }

        /// <summary>
        /// Initialsiert den Http-Client bzw den rpc-Client
        /// </summary>
        /// <param name="baseAddress"></param>
        private void Init(string baseAddress)
        {

            // ServicePointManager is process-wide, so constructing any GEORG_Connect replaces the
            // server-certificate callback for the whole application with this instance's check.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = NurGültigeZertifikateAkzeptieren;
            // Serveradresse muss mit einem / beendet werden, damit die URL korrekt zusammengesetzt wird
            if (!baseAddress.EndsWith("/"))
                baseAddress = baseAddress + "/";
            // When the address ends with "dorrenix/api/", its last eight characters are cut off
            // before the client gets it.
            if (baseAddress.EndsWith("dorrenix/api/"))
                baseAddress = baseAddress.Remove(baseAddress.Length - 8);
            // The slash check is repeated because the cut above can leave an address without a
            // trailing slash. A base whose last path segment lacks the slash would have that
            // segment replaced when a relative request path is resolved against it.
            if (!baseAddress.EndsWith("/"))
                baseAddress = baseAddress + "/";

            // jsonRpcClient decides which client receives the address; the constructor has set it
            // only in RPC mode.
            if (jsonRpcClient is not null)
            {
                jsonRpcClient.BaseAddress = new Uri(baseAddress);
            }
            else
            {
                // Alle Header Einträge löschen
                webClient.DefaultRequestHeaders.Accept.Clear();
                // HTTP Anfragen als JSON anfordern
                webClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Adresse setzen
                webClient.BaseAddress = new Uri(baseAddress);
            }
        }


        /// <summary>
        /// Usertoken aus dem Header
        /// </summary>
        public string UserToken
        {
            get
            {
                // In RPC mode the token is read from the shared request header that SetUserToken
                // last replaced.
                if (jsonRpcClient is not null)
                {
                    return rpcAnfrageHeader.Authentication.UserToken;
                }
                else
                {
                    // In HTTP mode the token is the parameter of the Authorization header; for
                    // "Bearer abc" that is "abc". A missing header or a blank parameter yields an
                    // empty string rather than null.
                    if (webClient.DefaultRequestHeaders.Authorization is not null && !String.IsNullOrWhiteSpace(webClient.DefaultRequestHeaders.Authorization.Parameter))
                        return webClient.DefaultRequestHeaders.Authorization.Parameter;
                    else
                        // Kein Benutzertoken vorhanden
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Required: StundenzettelExport
        /// </summary>
        public GEORG_Connect_Stundenzettelimport StundenzettelExport { get; }

        /// <summary>
        /// Required: Auftragsverwaltung
        /// </summary>
        public GEORG_Connect_Auftragsverwaltung Auftragsverwaltung { get; }

        /// <summary>
        /// Required: Adressverwaltung
        /// </summary>
        public GEORG_Connect_Adressverwaltung Adressverwaltung { get; }

        /// <summary>
        /// Required: Fahrtenbuch
        /// </summary>
        public GEORG_Connect_Fahrtenbuch Fahrtenbuch { get; }

        /// <summary>
        /// Required: TIM
        /// </summary>
        public GEORG_Connect_TIM TIM { get; }
        /// <summary>
        /// Required: Datenkarussell
        /// </summary>
        public GEORG_Connect_Datenkarussell Datenkarussell { get; }
        /// <summary>
        /// Required: Login
        /// </summary>
        public GEORG_Connect_Login Login { get; }

        /// <summary>
        /// Setzt den Usertoken im Header
        /// </summary>
        /// <param name="Token"></param>
        public void SetUserToken(string Token)
        {
            // The new token replaces the old one for all later requests of this connection and of
            // all its nested service objects, since they share the header and the client.
            if (jsonRpcClient is not null)
            {
                // Neuer Token bei RPC
                rpcAnfrageHeader.Authentication = new AuthenticationToken { UserToken = Token };
            }
            else
            {
                // Alle Authentifizierungsheader löschen und den neuen setzen
                webClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            }
        }

        /// <summary>
        /// Asynchroner HTTP GET Request
        /// </summary>
        async Task<T?> Get<T>(string Präfix, string Pfad)
        {
            // Overload without external cancellation. The token source created here is never
            // cancelled, so the request ends only by completion, failure or the HttpClient
            // timeout.
            using (var tokenSource = new CancellationTokenSource())
            {
                return await Get<T>(Präfix, Pfad, tokenSource);
            }
        }

        /// <summary>
        /// Asynchroner HTTP GET Request
        /// </summary>
        async Task<T?> Get<T>(string Präfix, string Pfad, CancellationTokenSource tokenSource)
        {
            try
            {
                // Prefixes end with a slash, so a leading slash in the path is dropped to avoid a
                // double slash. For example, "/ping" under "api/" becomes "api/ping" instead of
                // "api//ping".
                if (Pfad.StartsWith("/"))
                    Pfad = Pfad.Remove(0, 1);

                logger.Information("GET-Anfrage an DORRENIXServer wird gestellt: {Anfrage}", Präfix + Pfad);

                // The REST helpers do not work over RPC. The exception thrown here is caught by
                // this method's own catch block, logged, and turned into a default result like any
                // other failure.
                if (jsonRpcClient is not null)
                {
                    throw new NotSupportedException("WebApi über RPC nicht möglich");
                }

                // The relative path is resolved against the BaseAddress set in Init. The JSON
                // Accept header and the Bearer header from DefaultRequestHeaders are sent along.
                HttpResponseMessage response = await webClient.GetAsync(Präfix + Pfad, tokenSource.Token);

                logger.Debug("Antwort Status {status} ReasonPhrase {ReasonPhrase}", response.IsSuccessStatusCode, response.ReasonPhrase);
                // Any non-success status, such as 401 or 404, returns default(T) without reading
                // the body. Callers then see null, false or 0 and cannot tell a refused request
                // from an empty answer.
                if (response.IsSuccessStatusCode)
                {
                    // ReadAsAsync deserializes the body with the System.Net.Http.Formatting
                    // formatters that match its content type. A JSON null body gives a null
                    // result, which is only logged here.
                    var antwort = await response.Content.ReadAsAsync<T>();
                    if (antwort is null)
                        logger.Warning("Ergebnis der Rückgabe ist NULL");

                    return antwort;
                }
                else
                {
                    // Verbindung klappt nicht
                    return default;
                }
            }
            catch (Exception ex)
            {
                // Exceptions that istStandardSocketFehler accepts are logged as a warning with
                // their full text; all others are logged as errors. Either way the method falls
                // through to the default result.
                if (ex.istStandardSocketFehler())
                {
                    logger.Warning(ex.ToString());
                }
                else
                    logger.Error(ex);
            }
            // Reached only after a caught exception. For T = bool this is false, and for T = int
            // it is 0.
            return default;
        }

        /// <summary>
        /// Asynchroner HTTP POST Request
        /// </summary>
        async Task<T?> Post<T>(string Präfix, string Pfad, object data)
        {
            // Same flow as Get, but without a cancellation token: leading slash removal, RPC
            // rejection, a JSON body, and a default value on a failure status or exception.
            try
            {
                if (Pfad.StartsWith("/"))
                    Pfad = Pfad.Remove(0, 1);

                logger.Information("Post-Anfrage an DORRENIXServer wird gestellt: {Anfrage}", Präfix + Pfad);

                if (jsonRpcClient is not null)
                {
                    throw new NotSupportedException("WebApi über RPC nicht möglich");
                }

                {
                    // PostAsJsonAsync serializes data with the JSON formatter. A plain string
                    // argument such as a file path is sent as a JSON string literal, and a byte[]
                    // as a Base64 string.
                    HttpResponseMessage response = await webClient.PostAsJsonAsync(Präfix + Pfad, data);
                    logger.Debug("Antwort Status {status} ReasonPhrase {ReasonPhrase}", response.IsSuccessStatusCode, response.ReasonPhrase);
                    if (response.IsSuccessStatusCode)
                    {
                        // Unlike Get, a null body here is returned without a warning.
                        return await response.Content.ReadAsAsync<T>();
                    }
                    else
                    {
                        // Verbindung klappt nicht
                        return default;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.istStandardSocketFehler())
                {
                    logger.Warning(ex.ToString());
                }
                else
                    logger.Error(ex);
            }

            return default;
        }

        /// <summary>
        /// PUT counterpart of Post. It is called only by UpdateAuftragAsync, which gets false
        /// whenever the server answers with a failure status or the request throws.
        /// </summary>
        async Task<T?> Put<T>(string Präfix, string Pfad, object data)
        {
            try
            {
                if (Pfad.StartsWith("/"))
                    Pfad = Pfad.Remove(0, 1);

                logger.Information("PUT-Anfrage an DORRENIXServer wird gestellt: {Anfrage}", Präfix + Pfad);

                if (jsonRpcClient is not null)
                {
                    throw new NotSupportedException("WebApi über RPC nicht möglich");
                }

                HttpResponseMessage response = await webClient.PutAsJsonAsync(Präfix + Pfad, data);
                logger.Debug("Antwort Status {status} ReasonPhrase {ReasonPhrase}", response.IsSuccessStatusCode, response.ReasonPhrase);


                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsAsync<T>();
                }
                else
                {
                    // Verbindung klappt nicht
                    return default;
                }
            }
            catch (Exception ex)
            {
                if (ex.istStandardSocketFehler())
                {
                    logger.Warning(ex.ToString());
                }
                else
                    logger.Error(ex);
            }

            return default;
        }

        /// <summary>
        /// Holt die aktuelle Version von der API
        /// </summary>
        public async Task<Version> VersionAsync()
        {
            // Version query without external cancellation; it delegates to the overload below,
            // which caches the result.
            using (var tokenSource = new CancellationTokenSource())
            {
                return await VersionAsync(tokenSource);
            }
        }

        /// <summary>
        /// Holt die aktuelle Version von der API
        /// </summary>
        public async Task<Version> VersionAsync(CancellationTokenSource token)
        {
            // The version is fetched once per connection and then served from georgversion.
            // Adressverwaltung compares it with a fixed version to choose between v1 and v2
            // endpoints, so only the first call pays for the extra request.
            if (georgversion == null)
            {
                logger.TraceStart();
                if (_verbindungsArt == eGeorgVerbindungsArt.RPC)
                {
                    // In RPC mode the channel delivers a Version object directly. WithCancellation
                    // only stops the await when the token fires; it does not stop the RPC call
                    // itself. If the channel returns null, nothing is cached and the next call
                    // asks again.
                    georgversion = await jsonRpcClient.NeutralKanal.VersionAsync().WithCancellation(token.Token);
                    return georgversion;
                }
                else
                {
                    // Get returns null on any failure, so a missing or unreachable version
                    // endpoint also ends in the fallback below.
                    var r = await Get<string>(constPräfixAllgemein, "version", token);
                    // Version.TryParse needs two to four numeric parts: "3.2" parses, while "3" or
                    // null do not.
                    if (!Version.TryParse(r, out georgversion))
                    {
                        georgversion = new Version(1, 0, 0, 0);
                    }
                }
                logger.TraceStop();
            }
            return georgversion;
        }
        /// <summary>
        /// Null until the first successful VersionAsync; all nested service objects share it
        /// through gc.
        /// </summary>
        private Version? georgversion;

        /// <summary>
        /// True wenn der Client von DORRENIXServer authentifiziert wurde
        /// </summary>
        public async Task<bool> IstAuthentifiziertAsync()
        {
            using (var tokenSource = new CancellationTokenSource())
            {
                return await IstAuthentifiziertAsync(tokenSource);
            }
        }

        /// <summary>
        /// True wenn der Client von DORRENIXServer authentifiziert wurde
        /// </summary>
        public async Task<bool> IstAuthentifiziertAsync(CancellationTokenSource token)
        {
            logger.TraceStart();
            // This method has no try block. In RPC mode, channel errors and an
            // OperationCanceledException from WithCancellation reach the caller, while HTTP errors
            // come back as false.
            if (_verbindungsArt == eGeorgVerbindungsArt.RPC)
            {
                return await jsonRpcClient.AuthKanal.IstAuthentifiziertAsync(rpcAnfrageHeader).WithCancellation(token.Token);
            }
            else
            {
                // GET api/auth/check. A failure status or exception gives false, so false means
                // either not authenticated or not reachable.
                return await Get<bool>(constPräfixAllgemein, "auth/check", token);
            }
        }

        /// <summary>
        /// Überprüft ob eine aktive Verbindung zum GEORGServer besteht
        /// </summary>
        /// <returns>True bei bestehender Verbindung, sonst false</returns>
        public async Task<bool> PINGAsync()
        {
            // Delegates with a token source that is never cancelled.
            using (var tokenSource = new CancellationTokenSource())
            {
                return await PINGAsync(tokenSource);
            }
        }

        /// <summary>
        /// Überprüft ob eine aktive Verbindung zum GEORGServer besteht
        /// </summary>
        /// <returns>True bei bestehender Verbindung, sonst false</returns>
        public async Task<bool> PINGAsync(CancellationTokenSource token)
        {
            logger.TraceStart();

            // Every path, including cancellation and other exceptions, ends in true or false;
            // nothing is thrown to the caller.
            try
            {
                if (_verbindungsArt == eGeorgVerbindungsArt.RPC)
                {
                    // In RPC mode the connection attempt MitVerbindungsServerVerbindenAsync itself
                    // serves as the ping; a false result is logged as an error.
                    if (await jsonRpcClient.MitVerbindungsServerVerbindenAsync().WithCancellation(token.Token))
                    {
                        return true;
                    }
                    else
                    {
                        // Keine Verbindung möglich
                        logger.Error("MitVerbindungsServerVerbindenAsync=FALSE");
                        return false;
                    }

                }
                else
                {
                    var antwort = await Get<string>(constPräfixAllgemein, "ping", token);
                    // Only the exact body "PONG" counts. A null answer from a failed Get becomes
                    // an empty string and gives false, as does "pong" in another letter case.
                    return (antwort ?? "") == "PONG";
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation through the token source is reported as not connected, without any
                // log entry.
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions accepted by istStandardSocketFehler are logged as warnings; all
                // others are logged as errors with the text "PING > FALSE". Both give false.
                if (ex.istStandardSocketFehler())
                {
                    logger.Warning(ex.ToString());
                }
                else
                {
                    logger.Error(ex, "PING > FALSE");
                }
                return false;
            }
        }

        /// <summary>
        /// Holt die Konfiguration vom DORRENIX
        /// </summary>
        public async Task<byte[]?> GetKonfigAsync()
        {
            logger.TraceStart();

            byte[]? r;

            // The configuration arrives as raw bytes. In HTTP mode the byte[] is read from the
            // JSON answer, where the formatter expects it as a Base64 string.
            if (_verbindungsArt == eGeorgVerbindungsArt.RPC)
            {
                // There is no try block here, so RPC errors reach the caller.
                r = await jsonRpcClient.KonfigurationKanal.GetKonfigAsync(rpcAnfrageHeader);
            }
            else
            {
                r = await Get<byte[]?>(constPräfixGTGV1, "konfiguration");
            }
            // A null result from either transport is only logged; callers receive null.
            if (r == null)
            {
                logger.Warning("Konfig NULL");
            }

            logger.Debug("Stop");
            return r;
        }

        /// <summary>
        /// Dispose der Verbindung
        /// </summary>
        public void Dispose()
        {
            // webClient is non-null only in HTTP mode, so this check picks the client the
            // constructor created; the else branch runs for RPC connections.
            if (webClient is not null)
            {
                webClient.Dispose();
                webClient = null;
            }
            else
            {
                // The RPC client is released and cleared. The field is public, so outside code
                // sees null from here on.
                jsonRpcClient.Dispose();
                jsonRpcClient = null;
            }
        }

        /// <summary>
        /// Adressverwaltung
        /// </summary>
        public class GEORG_Connect_Adressverwaltung
        {
            /// <summary>
            /// Back-reference to the owning connection. Because this is a nested class, it reaches
            /// the private helpers, the RPC client, the header and the version cache through gc.
            /// </summary>
            GEORG_Connect gc;
            /// <summary>
            /// The constructor is internal, so code outside this assembly gets instances only
            /// through the GEORG_Connect properties.
            /// </summary>
            internal GEORG_Connect_Adressverwaltung(GEORG_Connect gc)
            {
                this.gc = gc;
            }

            /// <summary>
            /// Sucht in den Auftraggeberdaten
            /// </summary>
            /// <param name="Volltextsuchbegriff">Suchbegriff</param>
            /// <param name="PrivatAdressen">Immer false, wird nicht mehr unterstützt</param>
            /// <returns>Liste der Auftraggeber-Id</returns>
            public async Task<List<int>?> SucheAsync(string Volltextsuchbegriff, bool PrivatAdressen)
            {
                logger.TraceStart();

                // Each method of the nested classes branches like this. RPC mode passes the
                // arguments and gc.rpcAnfrageHeader to the matching channel; HTTP mode builds a
                // relative path for gc.Get, gc.Post or gc.Put.
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AdressverwaltungKanal.SucheAsync(Volltextsuchbegriff, PrivatAdressen, gc.rpcAnfrageHeader);
                }
                else
                {
                    if (await gc.VersionAsync() > new Version(25, 11, 5, 1))
                        return await gc.Get<List<int>>(gc.constPräfixGTGV2, "adressen?q=" + Uri.EscapeDataString(Volltextsuchbegriff ?? "") + "&privat=" + PrivatAdressen.ToString());
                    else
                        return await gc.Get<List<int>>(gc.constPräfixGTGV1, "adressen/" + Volltextsuchbegriff + "?PrivatAdressen=" + PrivatAdressen.ToString());
                }
            }

            /// <summary>
            /// Fetches one address by id. The version check picks v2 or v1, and both use the same
            /// path "adressen/{AdrId}".
            /// </summary>
            public async Task<DORRENIX_Adresse?> GetAdresseAsync(int AdrId)
            {
                logger.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AdressverwaltungKanal.GetAdresseAsync(AdrId, gc.rpcAnfrageHeader);
                }
                else
                {
                    if (await gc.VersionAsync() > new Version(25, 11, 5, 1))
                        return await gc.Get<DORRENIX_Adresse>(gc.constPräfixGTGV2, "adressen/" + AdrId.ToString());
                    else
                        return await gc.Get<DORRENIX_Adresse>(gc.constPräfixGTGV1, "adressen/" + AdrId.ToString());
                }
            }

            /// <summary>
            /// Returns the group of addresses for AdrId. In HTTP mode both branches request the v2
            /// path "adressen/{AdrId}/gruppe", whatever the server version.
            /// </summary>
            public async Task<List<DORRENIX_Adresse>?> GetAdresseGruppierungAsync(int AdrId)
            {
                logger.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AdressverwaltungKanal.GetAdresseGruppierungAsync(AdrId, gc.rpcAnfrageHeader);
                }
                else
                {
                    if (await gc.VersionAsync() > new Version(25, 11, 5, 1))
                        return await gc.Get<List<DORRENIX_Adresse>>(gc.constPräfixGTGV2, "adressen/" + AdrId.ToString()+"/gruppe");
                    else
                        return await gc.Get<List<DORRENIX_Adresse>>(gc.constPräfixGTGV2, "adressen/" + AdrId.ToString() + "/gruppe");
                }
            }
        }

        /// <summary>
        /// Order-related calls against the server; this class also owns the Filter service, built
        /// on the same connection.
        /// </summary>
        public class GEORG_Connect_Auftragsverwaltung
        {
            GEORG_Connect gc;
            internal GEORG_Connect_Auftragsverwaltung(GEORG_Connect gc)
            {
                this.gc = gc;
                // The filter service is created together with this object and shares the
                // connection gc.
                Filter = new GEORG_Connect_Filter(gc);
            }

            /// <summary>
            /// Filter Verwaltung
            /// </summary>
            public GEORG_Connect_Filter Filter { get; }

            /// <summary>
            /// Prüfung ob ein Auftrag auf dem Server schon vorhanden ist.
            /// </summary>
            /// <param name="AuftragsNrIntern">Liste der Vorgangsnr</param>
            /// <returns>Liste mit allen NICHT vorhandenen AuftagsNr und deren AufId</returns>
            public async Task<Dictionary<string, int>> GetAuftragExistAsync(IEnumerable<string> AuftragsNrIntern)
            {
                // In HTTP mode the order numbers are posted as a JSON array to v2 "Auftrag/exist";
                // a failed HTTP request yields null.
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AuftragsverwaltungKanal.GetAuftragExistAsync(AuftragsNrIntern, gc.rpcAnfrageHeader);
                }
                else
                {
                    return await gc.Post<Dictionary<string, int>>(gc.constPräfixGTGV2, "Auftrag/exist", AuftragsNrIntern);
                }
            }

            /// <summary>
            /// The token source only reaches the HTTP request; the RPC branch does not use it. A
            /// failed HTTP request yields default(Koordinate).
            /// </summary>
            public async Task<Koordinate> GetAuftragKoordinateAsync(string AuftragsNrIntern, CancellationTokenSource tokenSource)
            {
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AuftragsverwaltungKanal.GetAuftragKoordinateAsync(AuftragsNrIntern, gc.rpcAnfrageHeader);
                }
                else
                {
                    return await gc.Get<Koordinate>(gc.constPräfixGTGV2, "Auftrag/" + AuftragsNrIntern + "/koordinate", tokenSource);
                }
            }

            /// <summary>
            /// Anlage eines Auftrags auf dem Server
            /// </summary>
            /// <param name="Data">DORRENIX DORRENIX_Auftrag</param>
            public async Task<string?> PostAuftragAsync(string AuftragsNrIntern, DORRENIX_Datenrücktransport_Auftrag Data)
            {
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AuftragsverwaltungKanal.PostAuftragAsync(AuftragsNrIntern, Data, gc.rpcAnfrageHeader);
                }
                else
                {
                    // Creates the order under its internal number on the v2 endpoint. The server's
                    // string answer is returned as it is, or null on failure.
                    return await gc.Post<string>(gc.constPräfixGTGV2, "Auftrag/" + AuftragsNrIntern, Data);
                }
            }

            /// <summary>
            /// Post Auftragsfoto
            /// </summary>
            public async Task<string?> PostAuftragsFotoAsync(string AuftragsNrIntern, DORRENIX_Auftrags_Foto Data)
            {
                logger.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AuftragsverwaltungKanal.PostAuftragsFotoAsync(AuftragsNrIntern, Data, gc.rpcAnfrageHeader);
                }
                else
                {
                    // Photo upload for an order number, posted as JSON to
                    // "Auftrag/{AuftragsNrIntern}/foto" on v2; null on failure.
                    return await gc.Post<string?>(gc.constPräfixGTGV2, "Auftrag/" + AuftragsNrIntern + "/foto", Data);
                }

            }

            /// <summary>
            /// Holt einen kurzen Auftrag
            /// </summary>
            /// <param name="AuftragsNr">Auftragsnr</param>
            /// <returns>INULL wenn der Auftrag nicht auf dem Server vorhanden ist</returns>
            public async Task<DORRENIX_Auftrag?> GetKurzAuftragAsync(string AuftragsNr, CancellationTokenSource tokenSource)
            {
                logger.TraceStart();

                DORRENIX_Auftrag? r;
                if (gc.RpcModus)
                {
                    r = await gc.jsonRpcClient.AuftragsverwaltungKanal.GetKurzAuftragAsync(AuftragsNr, gc.rpcAnfrageHeader).WithCancellation(tokenSource.Token);
                }
                else
                {
                    r = await gc.Get<DORRENIX_Auftrag?>(gc.constPräfixGTGV2, "auftrag/'" + AuftragsNr, tokenSource);
                }
                // After_DeserializeObject runs on every non-null result from either transport
                // before it is handed out, so both modes return the same post-processed object.
                r?.After_DeserializeObject();
                return r;
            }

            /// <summary>
            /// Convenience overload with a token source that is never cancelled.
            /// </summary>
            public async Task<DORRENIX_Auftrag?> GetKurzAuftragAsync(string AuftragsNr)
            {
                logger.TraceStart();
                using (var tokenSource = new CancellationTokenSource())
                {
                    return await GetKurzAuftragAsync(AuftragsNr, tokenSource);
                }
            }


            /// <summary>
            /// Preview of an order by id on v3. Only the HTTP branch sets IstVorschau on the
            /// result; the RPC result is returned as delivered. Neither branch calls
            /// After_DeserializeObject.
            /// </summary>
            public async Task<DORRENIX_Auftrag?> GetVorschauAuftragAsync(int AufId, CancellationTokenSource tokenSource)
            {
                logger.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AuftragsverwaltungKanal.GetVorschauAuftragAsync(AufId, gc.rpcAnfrageHeader).WithCancellation(tokenSource.Token);
                }
                else
                {
                    var auftrag = await gc.Get<DORRENIX_Auftrag?>(gc.constPräfixGTGV3, "auftrag/" + AufId.ToString() + "/vorschau", tokenSource);
                    if (auftrag is not null)
                    {
                        auftrag.IstVorschau = true;
                    }
                    return auftrag;
                }
            }

            /// <summary>
            /// Holt einen kurzen Auftrag per Auftragsid
            /// </summary>
            public async Task<DORRENIX_Auftrag?> GetKurzAuftragAsync(int AufId, CancellationTokenSource tokenSource)
            {
                // Same as the string overload, but addressed by the numeric AufId at v2
                // "auftrag/{AufId}".
                logger.TraceStart();

                DORRENIX_Auftrag? r;
                if (gc.RpcModus)
                {
                    r = await gc.jsonRpcClient.AuftragsverwaltungKanal.GetKurzAuftragAsync(AufId, gc.rpcAnfrageHeader).WithCancellation(tokenSource.Token);
                }
                else
                {
                    r = await gc.Get<DORRENIX_Auftrag?>(gc.constPräfixGTGV2, "auftrag/" + AufId.ToString(), tokenSource);
                }
                r?.After_DeserializeObject();
                return r;
            }

            /// <summary>
            /// Holt den kompletten GEORG-Auftrag
            /// </summary>
            public async Task<DORRENIX_Auftrag?> GetGeorgAuftragAsync(int AufId, CancellationTokenSource tokenSource)
            {
                logger.TraceStart();
                // Unlike the other order getters, the whole call sits in a try block. RPC errors
                // and a cancelled token therefore also end in null rather than an exception.
                try
                {
                    DORRENIX_Auftrag? r;
                    if (gc.RpcModus)
                    {
                        r = await gc.jsonRpcClient.AuftragsverwaltungKanal.GetGeorgAuftragAsync(AufId, gc.rpcAnfrageHeader).WithCancellation(tokenSource.Token);
                    }
                    else
                    {

                        // The query asks for process data, parcels and DokEx entries in one
                        // request.
                        r = await gc.Get<DORRENIX_Auftrag?>(gc.constPräfixGTGV3, "auftrag/" + AufId.ToString() + "?MitAblaufdaten=true&MitFlurstuecke=true&MitDokEx=true", tokenSource);
                    }
                    // The post-processing runs only when an order came back.
                    r?.After_DeserializeObject();
                    return r;
                }
                catch (Exception ex)
                {
                    if (ex.istStandardSocketFehler())
                    {
                        logger.Warning(ex.ToString());
                    }
                    else
                        logger.Error(ex);
                }

                // Reached only after a caught exception.
                return null;
            }

            /// <summary>
            /// Lädt eine DokEx-Datei des Auftrags vom Server herunter
            /// </summary>
            public async Task<byte[]?> DownloadDokExFileAsync(int AufId, DORRENIX_DokEx File)
            {
                // The DokEx entry is identified only by its Pfad. In HTTP mode that path string is
                // posted as the JSON body to v3 "auftrag/{AufId}/dokex/download", and the file
                // comes back as bytes, or null on failure.
                logger.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AuftragsverwaltungKanal.DownloadDokExFileAsync(AufId, File.Pfad, gc.rpcAnfrageHeader);
                }
                else
                {
                    return await gc.Post<byte[]?>(gc.constPräfixGTGV3, "auftrag/" + AufId.ToString() + "/dokex/download", File.Pfad);
                }
            }

            /// <summary>
            /// Same as DownloadDokExFileAsync, but for the preview endpoint. File must not be null,
            /// because both branches read its Pfad.
            /// </summary>
            public async Task<byte[]?> DownloadDokExFilePreviewAsync(int AufId, DORRENIX_DokEx File)
            {
                logger.TraceStart();
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AuftragsverwaltungKanal.DownloadDokExFilePreviewAsync(AufId, File.Pfad, gc.rpcAnfrageHeader);
                }
                else
                {
                    return await gc.Post<byte[]?>(gc.constPräfixGTGV3, $"auftrag/{AufId}/dokex/preview", File.Pfad);
                }
            }

            /// <summary>
            /// Holt die die Info zum Auftrag
            /// </summary>
            /// <param name="AufId"></param>
            public async Task<DORRENIX_Auftrag_Sperrinformation?> GetSperrinformationAsync(int AufId)
            {
                // Lock information of an order from v5 "auftrag/{AufId}/sperrinformation"; null on
                // HTTP failure.
                logger.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AuftragsverwaltungKanal.GetSperrinformationAsync(AufId, gc.rpcAnfrageHeader);
                }
                else
                {
                    return await gc.Get<DORRENIX_Auftrag_Sperrinformation>(gc.constPräfixGTGV5, "auftrag/" + AufId.ToString() + "/sperrinformation");
                }
            }

            /// <summary>
            /// Aktualisiert einen DORRENIX-Auftrag auf dem Server
            /// </summary>
            public async Task<bool> UpdateAuftragAsync(DORRENIX_Auftrag Auftrag)
            {
                // Sends the whole order with PUT to v5 "Auftrag" and returns the server's bool
                // answer; any HTTP failure also reads as false.
                logger.TraceStart();
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AuftragsverwaltungKanal.UpdateAuftragAsync(Auftrag, gc.rpcAnfrageHeader);
                }
                else
                {
                    return await gc.Put<bool>(gc.constPräfixGTGV5, "Auftrag", Auftrag);
                }
            }

            /// <summary>
            /// Sucht nach dem Auftrag und gibt die AufId zurück, wenn der suchbegriff eindeutig ist
            /// </summary>
            public async Task<int> AuftragSuchenAsync(string Suchbegriff)
            {
                // Returns the id found for the search term, appended to the v4 path
                // "auftrag/suchen/". Any HTTP failure yields 0, which callers cannot tell apart
                // from an id of 0.
                logger.TraceStart();
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.AuftragsverwaltungKanal.AuftragSuchenAsync(Suchbegriff, gc.rpcAnfrageHeader);
                }
                else
                {
                    return (await gc.Get<int>(gc.constPräfixGTGV4, "auftrag/suchen/" + Suchbegriff));
                }
            }
        }


        /// <summary>
        /// Datenkarussell
        /// </summary>
        public class GEORG_Connect_Datenkarussell
        {
            /// <summary>
            /// Back-reference as in the other nested classes; this class logs through its own
            /// logger.
            /// </summary>
            GEORG_Connect gc;
            internal GEORG_Connect_Datenkarussell(GEORG_Connect gc)
            {
                this.gc = gc;
            }

            internal static readonly ILogger log = Log.ForContext<GEORG_Connect_Datenkarussell>();
            /// <summary>
            /// Sucht die Datenkarussellprojekte zu einem Auftrag
            /// </summary>
            public async Task<List<string>?> GetSucheGeoProjekteAsync(string AuftragsNrIntern)
            {
                log.TraceStart();
                // Lists the Datenkarussell project files for an order number, from v5 in HTTP mode
                // or through DatenkarussellKanal with the shared header in RPC mode.
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.DatenkarussellKanal.GetSucheGeoProjekteAsync(AuftragsNrIntern, gc.rpcAnfrageHeader);
                }
                else
                {
                    return await gc.Get<List<string>>(gc.constPräfixGTGV5, "auftrag/'" + AuftragsNrIntern + "/datenkarussell/geoprojekte");
                }
            }

            /// <summary>
            /// Download eines Datenkarussellprojekts zu einem Auftrag
            /// </summary>
            public async Task<byte[]?> GetGeoProjektAsync(string AuftragsNrIntern, string ProjektDatei)
            {
                log.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.DatenkarussellKanal.GetGeoProjektAsync(AuftragsNrIntern, ProjektDatei, gc.rpcAnfrageHeader);
                }
                else
                {
                    // Downloads one project. The ProjektDatei string is posted as the JSON body,
                    // and the project comes back as bytes, or null on failure.
                    return await gc.Post<byte[]?>(gc.constPräfixGTGV5, "auftrag/'" + AuftragsNrIntern + "/datenkarussell/geoprojekte/download", ProjektDatei);
                }
            }
        }

        /// <summary>
        /// Fahrtenbuchverwaltung
        /// </summary>
        public class GEORG_Connect_Fahrtenbuch
        {
            GEORG_Connect gc;
            internal GEORG_Connect_Fahrtenbuch(GEORG_Connect gc)
            {
                this.gc = gc;
            }


            internal static readonly ILogger log = Log.ForContext<GEORG_Connect_Fahrtenbuch>();
            /// <summary>
            /// Path segment used by every HTTP request of this class; all of them go to the v1
            /// prefix.
            /// </summary>
            private static string constPfad = "fahrtenbuch";

            ///<summary>
            /// Anlage eines Fahrzeugs auf dem Server
            ///</summary>
            public async Task<bool> SetFahrzeugAsync(DORRENIX_Fahrzeug fahrzeug)
            {
                log.TraceStart();
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.FahrzeugverwaltungKanal.SetFahrzeugAsync(fahrzeug, gc.rpcAnfrageHeader);
                }
                else
                {
                    // Resolves to "api/dorrenix/v1/fahrtenbuch/" under the base address.
                    return await gc.Post<bool>(gc.constPräfixGTGV1, constPfad + "/", fahrzeug);
                }
            }

            /// <summary>
            /// Alle Fahrzeuge abfragen -> falls die Fahrzeugstammdaten auf dem DORRENIX gepflegt sind, werden diese automatisch in die Fahrzeugliste präpariert.
            /// </summary>
            public async Task<List<DORRENIX_Fahrzeug>?> GetFahrzeugeAsync()
            {
                log.TraceStart();
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.FahrzeugverwaltungKanal.GetFahrzeugeAsync(gc.rpcAnfrageHeader);
                }
                else
                {
                    // The trailing slash gives the path "api/dorrenix/v1/fahrtenbuch/", the same
                    // one SetFahrzeugAsync posts to; here it is read with GET.
                    return await gc.Get<List<DORRENIX_Fahrzeug>>(gc.constPräfixGTGV1, constPfad + "/");
                }
            }

            /// <summary>
            /// True, wenn das Fahrtenbuch und die Tachostandsermittlung bspw per OCR im DORRENIX lizenziert ist.
            /// </summary>
            public async Task<bool> IstLizenziertAsync()
            {
                log.TraceStart();
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.FahrzeugverwaltungKanal.IstLizenziertAsync(gc.rpcAnfrageHeader);
                }
                else
                {
                    // A failure status or exception gives false, so "not licensed" and "not
                    // reachable" look the same to the caller.
                    var r = await gc.Get<bool>(gc.constPräfixGTGV1, constPfad + "/istlizensiert");
                    return r;
                }
            }

            /// <summary>
            /// Tachostand aus übergebenem Foto auswerten und als int zurückgeben
            /// </summary>
            public async Task<int> TachostandAuswertenAsync(byte[] Foto)
            {
                log.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.FahrzeugverwaltungKanal.TachostandAuswertenAsync(Foto, gc.rpcAnfrageHeader);
                }
                else
                {
                    // The photo bytes travel as a Base64 string inside the JSON body; the reading
                    // comes back as an int, or 0 on any HTTP failure.
                    return await gc.Post<int>(gc.constPräfixGTGV1, constPfad + "/tachostandauswerten", Foto);
                }
            }
        }

        /// <summary>
        /// Order filter calls; created by Auftragsverwaltung and reached through its Filter
        /// property.
        /// </summary>
        public class GEORG_Connect_Filter
        {
            GEORG_Connect gc;
            internal GEORG_Connect_Filter(GEORG_Connect gc)
            {
                this.gc = gc;
            }

            /// <summary>
            /// Liefert eine Liste mit allen vorhandenen Auftragsfiltern bzw. allen die der Benutzer lesen darf.
            /// </summary>
            public async Task<List<DORRENIX_Filter>?> GetFilterAsync()
            {
                // Reads the filters from v3 "auftragsfilter/alle"; null on HTTP failure.
                logger.TraceStart();
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.FilterKanal.GetFilterAsync(gc.rpcAnfrageHeader);
                }
                else
                {
                    return await gc.Get<List<DORRENIX_Filter>>(gc.constPräfixGTGV3, "auftragsfilter/alle");
                }
            }


            /// <summary>
            /// Führt den Auftragsfilter aus und liefert die Liste der AufIds.
            /// </summary>
            public async Task<List<int>?> FilterAusführenNurAufIDsAsync(DORRENIX_Filter Filter)
            {
                logger.TraceStart();
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.FilterKanal.FilterAusführenNurAufIDsAsync(Filter.ID, gc.rpcAnfrageHeader);
                }
                else
                {
                    // Only Filter.ID is used in both branches. For example, a filter with ID 7
                    // requests "auftragsfilter/7/idexecute" on v3.
                    return await gc.Get<List<int>>(gc.constPräfixGTGV3, "auftragsfilter/" + Filter.ID.ToString() + "/idexecute");
                }
            }


            /// <summary>
            /// Volltextsuche über alle Aufträge
            /// </summary>
            /// <param name="Suchbegriff">Zeichenfolgen</param>
            /// <returns></returns>
            public async Task<List<DORRENIX_Filter_Ergebnis>?> VolltextfilterAsync(string Suchbegriff, int Limit = 50)
            {
                // Passes a token source that is never cancelled, together with the same Limit,
                // which defaults to 50.
                logger.TraceStart();
                using (var tokenSource = new CancellationTokenSource())
                {
                    return await VolltextfilterAsync(Suchbegriff, tokenSource, Limit);
                }
            }

            /// <summary>
            /// Volltextsuche über alle Aufträge
            /// </summary>
            /// <param name="Suchbegriff">Zeichenfolgen</param>
            /// <returns></returns>
            public async Task<List<DORRENIX_Filter_Ergebnis>?> VolltextfilterAsync(string Suchbegriff, CancellationTokenSource token, int Limit = 50)
            {
                logger.TraceStart();
                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.FilterKanal.VolltextfilterAsync(Suchbegriff, gc.rpcAnfrageHeader, Limit).WithCancellation(token.Token);
                }
                else
                {
                    // Search text and limit go into the v3 path. For example, "Haus" with the
                    // default limit becomes "auftragsfilter/volltextfilter/Haus?Limit=50".
                    return await gc.Get<List<DORRENIX_Filter_Ergebnis>?>(gc.constPräfixGTGV3, "auftragsfilter/volltextfilter/" + Suchbegriff + "?Limit=" + Limit.ToString(), token);
                }
            }
        }

        /// <summary>
        /// Login-related calls. In RPC mode both channel calls here are made without
        /// rpcAnfrageHeader, unlike those of the other nested classes.
        /// </summary>
        public class GEORG_Connect_Login
        {
            GEORG_Connect gc;
            internal GEORG_Connect_Login(GEORG_Connect gc)
            {
                this.gc = gc;
            }

            internal static readonly ILogger log = Log.ForContext<GEORG_Connect_Login>();
            /// <summary>
            /// Liefert die Liste der Benutzer.
            /// </summary>
            public async Task<List<DORRENIX_Programmparameter_GEORG_Benutzer>?> GetUserAsync()
            {
                log.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.LoginKanal.GetUserAsync();
                }
                else
                {
                    return await gc.Get<List<DORRENIX_Programmparameter_GEORG_Benutzer>?>(gc.constPräfixGTGV1, "login/getuser");
                }
            }

            /// <summary>
            /// Liefert den Usertoken, der bei jedem Request im Header zu schicken ist.
            /// </summary>
            public async Task<DORRENIX_Usertoken?> LoginAsync(DORRENIX_Anmeldedaten Anmeldedaten)
            {
                log.TraceStart();
                if (gc.RpcModus)
                {
                    // This method leaves the connection's token unchanged; the returned
                    // DORRENIX_Usertoken reaches the connection only through SetUserToken.
                    return await gc.jsonRpcClient.LoginKanal.LoginAsync(Anmeldedaten);
                }
                else
                {
                    // HTTP login posts the credentials as JSON to v1 "login"; null on failure.
                    return await gc.Post<DORRENIX_Usertoken?>(gc.constPräfixGTGV1, "login", Anmeldedaten);
                }
            }
        }


        /// <summary>
        /// StundenzettelImportverwaltung
        /// </summary>
        public class GEORG_Connect_Stundenzettelimport
        {
            /// <summary>
            /// StartTransaktionAsync returns a string; the other three methods of this class put
            /// their Transaktion argument into paths below "import/".
            /// </summary>
            GEORG_Connect gc;
            internal GEORG_Connect_Stundenzettelimport(GEORG_Connect gc)
            {
                this.gc = gc;
            }

            /// <summary>
            /// Stundenzettelimport
            /// </summary>
            public async Task<string?> StartTransaktionAsync()
            {
                logger.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.StundenzettelImportKanal.StartTransaktionAsync(gc.rpcAnfrageHeader);
                }
                else
                {
                    // In HTTP mode the transaction is opened with a GET on v1 "import"; null on
                    // failure.
                    return await gc.Get<string?>(gc.constPräfixGTGV1, "import");
                }
            }

            /// <summary>
            /// Stundenzettelimport
            /// </summary>
            public async Task<string?> CommitTransaktionAsync(string Transaktion)
            {
                logger.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.StundenzettelImportKanal.CommitTransaktionAsync(Transaktion, gc.rpcAnfrageHeader);
                }
                else
                {
                    // For example, Transaktion "T1" becomes a GET on v1 "import/T1/commit"; the
                    // server's string answer is returned.
                    return await gc.Get<string?>(gc.constPräfixGTGV1, "import/" + Transaktion + "/commit");
                }
            }

            /// <summary>
            /// Stundenzettelimport
            /// </summary>
            public async Task<bool> PostAuftragAsync(string Transaktion, DORRENIX_Datenrücktransport_Auftrag Data)
            {
                logger.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.StundenzettelImportKanal.PostAuftragAsync(Transaktion, Data, gc.rpcAnfrageHeader);
                }
                else
                {
                    // Posts an order into the transaction at "import/{Transaktion}/auftrag"; false
                    // on any HTTP failure.
                    return await gc.Post<bool>(gc.constPräfixGTGV1, "import/" + Transaktion + "/auftrag", Data);
                }
            }

            /// <summary>
            /// Stundenzettelimport
            /// </summary>
            public async Task<bool> PostAuftragsFotoAsync(string Transaktion, DORRENIX_Auftrags_Foto Data)
            {
                logger.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.StundenzettelImportKanal.PostAuftragsFotoAsync(Transaktion, Data, gc.rpcAnfrageHeader);
                }
                else
                {
                    // Same pattern for photos at "import/{Transaktion}/foto"; false on any HTTP
                    // failure.
                    return await gc.Post<bool>(gc.constPräfixGTGV1, "import/" + Transaktion + "/foto", Data);
                }
            }
        }

        /// <summary>
        /// Time-account calls; the class implements iGEORGRsVerbindung and registers itself in
        /// Datenbank.Current.
        /// </summary>
        public class GEORG_Connect_TIM : iGEORGRsVerbindung
        {
            GEORG_Connect gc;
            internal GEORG_Connect_TIM(GEORG_Connect gc)
            {
                this.gc = gc;
                // Each new GEORG_Connect builds one of these, so each new connection replaces
                // Datenbank.Current with its own TIM service. That reference stays set even after
                // the connection is disposed.
                Datenbank.Current = this;
            }

            internal static readonly ILogger log = Log.ForContext<GEORG_Connect_TIM>();

            /// <summary>
            /// Holt alle Zeitkontoeinträge
            /// </summary>
            public async Task<List<ZeitkontoEintrag>?> GetGeorgBenutzerAnwesenheitAsync(int MitarbeiterId, DateTime Datum)
            {
                log.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.TimKanal.GetGeorgBenutzerAnwesenheitAsync(MitarbeiterId, Datum, gc.rpcAnfrageHeader);
                }
                else
                {
                    // The date is written with ToShortDateString, so its text follows the current
                    // thread culture. The result is the list of time-account entries for the
                    // employee, or null on HTTP failure.
                    return await gc.Get<List<ZeitkontoEintrag>?>(gc.constPräfixGTGV1, $"tim/zeitkonto/{MitarbeiterId}?Datum={Datum.ToShortDateString()}");
                }
            }

            /// <summary>
            /// Hinzufügen oder Ändern eines Zeitkonto Eintrags
            /// </summary>
            public async Task<int> AddOrUpdateBenutzerAnwesenheitAsync(ZeitkontoEintrag Eintrag)
            {
                log.TraceStart();

                if (gc.RpcModus)
                {
                    return await gc.jsonRpcClient.TimKanal.AddOrUpdateBenutzerAnwesenheitAsync(Eintrag, gc.rpcAnfrageHeader);
                }
                else
                {
                    // Adds or updates one entry with a POST to v1 "tim/zeitkonto" and returns the
                    // int answer, or 0 on any HTTP failure.
                    return await gc.Post<int>(gc.constPräfixGTGV1, "tim/zeitkonto", Eintrag);
                }
            }
        }
    }
}
