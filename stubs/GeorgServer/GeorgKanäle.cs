// Part of the office server stand-in (see Program.cs): the JSON-RPC channel classes, one per channel
// interface of the client (003 JsonRpc/Kanäle), attached under the interface's name by KanalHost.
// Every call with a request header must carry a known user token; otherwise it is refused.
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Adresse;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Fahrtenbuch;
using JallaTia.Data.Datenhaltung.DORRENIX_Filter;
using JallaTia.Data.Datenhaltung.DORRENIX_Login;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenrücktransport;
using JallaTia.Data.Datenrücktransport.JsonRpc;
using JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle;
using JallaTia.Data.TIM.Zeitkonto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GeorgServer
{
    public abstract class GeorgKanal
    {
        protected readonly GeorgSpeicher Speicher;

        protected GeorgKanal(GeorgSpeicher speicher)
        {
            Speicher = speicher;
        }

        protected GeorgBenutzer Prüfen(RpcAnfrageHeader kopf) =>
            Speicher.BenutzerZuToken(kopf?.Authentication?.UserToken) ?? throw new UnauthorizedAccessException("Benutzertoken unbekannt");

        /// <summary>The answer to a call of the user the request header names (Prüfen refuses an unknown token).</summary>
        protected Task<T> AntwortAsync<T>(RpcAnfrageHeader kopf, Func<GeorgBenutzer, T> antwort) => Task.FromResult(antwort(Prüfen(kopf)));

        /// <summary>Channel name -> channel object, as the client opens them.</summary>
        public static IReadOnlyDictionary<string, object> Alle(GeorgSpeicher s) => new Dictionary<string, object>
        {
            ["INeutralKanal"] = new NeutralKanal(s),
            ["IAuthKanal"] = new AuthKanal(s),
            ["IAdressverwaltungKanal"] = new AdressverwaltungKanal(s),
            ["IAuftragsverwaltungKanal"] = new AuftragsverwaltungKanal(s),
            ["IDatenkarussellKanal"] = new DatenkarussellKanal(s),
            ["IFilterKanal"] = new FilterKanal(s),
            ["IKonfigurationKanal"] = new KonfigurationKanal(s),
            ["ITimKanal"] = new TimKanal(s),
            ["ILoginKanal"] = new LoginKanal(s),
            ["IStundenzettelImportKanal"] = new StundenzettelImportKanal(s),
            ["IFahrtenbuchKanal"] = new FahrtenbuchKanal(s),
        };
    }

    public class NeutralKanal : GeorgKanal, INeutralKanal
    {
        public NeutralKanal(GeorgSpeicher s) : base(s) { }
        public Task<bool> PINGAsync() => Task.FromResult(true);
        public Task<Version> VersionAsync() => Task.FromResult(Speicher.Version);
    }

    public class AuthKanal : GeorgKanal, IAuthKanal
    {
        public AuthKanal(GeorgSpeicher s) : base(s) { }
        public Task<bool> IstAuthentifiziertAsync(RpcAnfrageHeader rpcAnfrageHeader) =>
            Task.FromResult(Speicher.BenutzerZuToken(rpcAnfrageHeader?.Authentication?.UserToken) != null);
    }

    public class AdressverwaltungKanal : GeorgKanal, IAdressverwaltungKanal
    {
        public AdressverwaltungKanal(GeorgSpeicher s) : base(s) { }
        public Task<List<int>> SucheAsync(string Volltextsuchbegriff, bool PrivatAdressen, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.AdressenSuchen(Volltextsuchbegriff, PrivatAdressen));
        public Task<DORRENIX_Adresse> GetAdresseAsync(int AdrId, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetAdresse(AdrId));
        public Task<List<DORRENIX_Adresse>> GetAdresseGruppierungAsync(int AdrId, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetAdresseGruppierung(AdrId));
    }

    public class AuftragsverwaltungKanal : GeorgKanal, IAuftragsverwaltungKanal
    {
        public AuftragsverwaltungKanal(GeorgSpeicher s) : base(s) { }
        public Task<Dictionary<string, int>> GetAuftragExistAsync(IEnumerable<string> AuftragsNrIntern, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetAuftragExist(AuftragsNrIntern));
        public Task<Koordinate> GetAuftragKoordinateAsync(string AuftragsNrInter, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetAuftragKoordinate(AuftragsNrInter));
        public Task<string> PostAuftragAsync(string AuftragsNrIntern, DORRENIX_Datenrücktransport_Auftrag Data, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.PostAuftrag(AuftragsNrIntern, Data, b));
        public Task<string> PostAuftragsFotoAsync(string AuftragsNrIntern, DORRENIX_Auftrags_Foto Data, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.PostAuftragsFoto(AuftragsNrIntern, Data, b));
        public Task<DORRENIX_Auftrag> GetKurzAuftragAsync(string AuftragsNr, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetKurzAuftrag(AuftragsNr));
        public Task<DORRENIX_Auftrag> GetVorschauAuftragAsync(int AufId, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetVorschauAuftrag(AufId));
        public Task<DORRENIX_Auftrag> GetKurzAuftragAsync(int AufId, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetKurzAuftrag(AufId));
        public Task<DORRENIX_Auftrag> GetGeorgAuftragAsync(int AufId, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetGeorgAuftrag(AufId));
        public Task<byte[]> DownloadDokExFileAsync(int AufId, string File, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.DownloadDokExFile(AufId, File));
        public Task<byte[]> DownloadDokExFilePreviewAsync(int AufId, string File, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.DownloadDokExFile(AufId, File));
        public Task<DORRENIX_Auftrag_Sperrinformation> GetSperrinformationAsync(int AufId, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetSperrinformation(AufId));
        public Task<bool> UpdateAuftragAsync(DORRENIX_Auftrag Auftrag, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.UpdateAuftrag(Auftrag, b));
        public Task<int> AuftragSuchenAsync(string Suchbegriff, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.AuftragSuchen(Suchbegriff));
    }

    public class DatenkarussellKanal : GeorgKanal, IDatenkarussellKanal
    {
        public DatenkarussellKanal(GeorgSpeicher s) : base(s) { }
        public Task<List<string>> GetSucheGeoProjekteAsync(string AuftragsNrIntern, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetSucheGeoProjekte(AuftragsNrIntern));
        public Task<byte[]> GetGeoProjektAsync(string AuftragsNrIntern, string ProjektDatei, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetGeoProjekt(AuftragsNrIntern, ProjektDatei));
    }

    public class FilterKanal : GeorgKanal, IFilterKanal
    {
        public FilterKanal(GeorgSpeicher s) : base(s) { }
        public Task<List<DORRENIX_Filter>> GetFilterAsync(RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetFilter());
        public Task<List<int>> FilterAusführenNurAufIDsAsync(int FilterId, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.FilterAusführen(FilterId));
        public Task<List<DORRENIX_Filter_Ergebnis>> VolltextfilterAsync(string Suchbegriff, RpcAnfrageHeader rpcAnfrageHeader, int Limit = 50)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.Volltextfilter(Suchbegriff, Limit));
    }

    public class KonfigurationKanal : GeorgKanal, IKonfigurationKanal
    {
        public KonfigurationKanal(GeorgSpeicher s) : base(s) { }
        public Task<byte[]> GetKonfigAsync(RpcAnfrageHeader rpcAnfrageHeader) => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetKonfig(b));
    }

    public class TimKanal : GeorgKanal, ITimKanal
    {
        public TimKanal(GeorgSpeicher s) : base(s) { }
        public Task<List<ZeitkontoEintrag>> GetGeorgBenutzerAnwesenheitAsync(int MitarbeiterId, DateTime Datum, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetAnwesenheit(MitarbeiterId, Datum));
        public Task<int> AddOrUpdateBenutzerAnwesenheitAsync(ZeitkontoEintrag Eintrag, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.AddOrUpdateAnwesenheit(Eintrag));
    }

    public class LoginKanal : GeorgKanal, ILoginKanal
    {
        public LoginKanal(GeorgSpeicher s) : base(s) { }
        public Task<List<DORRENIX_Programmparameter_GEORG_Benutzer>> GetUserAsync() => Task.FromResult(Speicher.GetBenutzer());
        public Task<DORRENIX_Usertoken> LoginAsync(DORRENIX_Anmeldedaten Anmeldedaten) => Task.FromResult(Speicher.Login(Anmeldedaten));
    }

    public class StundenzettelImportKanal : GeorgKanal, IStundenzettelImportKanal
    {
        public StundenzettelImportKanal(GeorgSpeicher s) : base(s) { }
        public Task<string> StartTransaktionAsync(RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.StartTransaktion());
        public Task<string> CommitTransaktionAsync(string Transaktion, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.CommitTransaktion(Transaktion, b));
        public Task<bool> PostAuftragAsync(string Transaktion, DORRENIX_Datenrücktransport_Auftrag Data, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.TransaktionHinzufügen(Transaktion, GeorgSpeicher.NummerAus(Data), Data));
        public Task<bool> PostAuftragsFotoAsync(string Transaktion, DORRENIX_Auftrags_Foto Data, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.TransaktionHinzufügen(Transaktion, Data?.AuftragsNrIntern, Data));
    }

    public class FahrtenbuchKanal : GeorgKanal, IFahrtenbuchKanal
    {
        public FahrtenbuchKanal(GeorgSpeicher s) : base(s) { }
        public Task<List<DORRENIX_Fahrzeug>> GetFahrzeugeAsync(RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.GetFahrzeuge());
        public Task<bool> SetFahrzeugAsync(DORRENIX_Fahrzeug fahrzeug, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => Speicher.SetFahrzeug(fahrzeug));
        /// <summary>The logbook licence check stays in force: this stand-in holds no licence and always refuses.</summary>
        public Task<bool> IstLizenziertAsync(RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => false);
        /// <summary>Plain stand-in of the odometer reading: reads no number from the photo.</summary>
        public Task<int> TachostandAuswertenAsync(byte[] b, RpcAnfrageHeader rpcAnfrageHeader)
            => AntwortAsync(rpcAnfrageHeader, b => 0);
    }
}
