// Part of the office server stand-in (see Program.cs): the one in-memory store behind the HTTP routes
// and the JSON-RPC channels. Read from the data file at start; uploads change it in memory only.
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Adresse;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_DokEx;
using JallaTia.Data.Datenhaltung.DORRENIX_Fahrtenbuch;
using JallaTia.Data.Datenhaltung.DORRENIX_Filter;
using JallaTia.Data.Datenhaltung.DORRENIX_Login;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenhaltung.JsonDB;
using JallaTia.Data.Datenrücktransport;
using JallaTia.Data.TIM.Zeitkonto;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace GeorgServer
{
    public class GeorgSpeicher
    {
        public static readonly JsonSerializerSettings JsonEinstellungen = new JsonSerializerSettings
        {
            Converters = { new VersionConverter() },
        };

        private readonly object _sperre = new object();
        private readonly GeorgDaten _daten;
        private readonly string _ordner;
        /// <summary>Documents per order number: relative path ("Fotos/a.jpg") -> content.</summary>
        private readonly Dictionary<string, SortedDictionary<string, GeorgDatei>> _dokumente = new();
        private readonly Dictionary<string, List<(string Nr, object Daten)>> _transaktionen = new();

        /// <summary>Every order upload received (time sheets, photos), newest last.</summary>
        public List<string> Rückmeldungen { get; } = new();

        /// <summary>Every time sheet uploaded with an order (time clock export), newest last: order number, the
        /// time sheet and the crew parameters sent with it (switch name -> value, e.g. AußendienstTrupp_Mitarbeiter1).</summary>
        public List<(string Nr, JallaTia.Data.Datenhaltung.DORRENIX_TIM_Stundenzettel.DORRENIX_TIM_Stundenzettel Stundenzettel, Dictionary<string, string> Parameter)> Stundenzettel { get; } = new();

        public Version Version { get; }

        /// <summary>The server's own HTTP address; the configuration hands it out as JallaTiaServer unless it names one.</summary>
        public string Adresse { get; set; }

        public GeorgSpeicher(GeorgDaten daten, string ordner, string version = null)
        {
            _daten = daten;
            _ordner = ordner;
            Version = System.Version.Parse(version ?? daten.Version ?? "26.1.1.1");
            foreach (var h in _daten.AnwesenheitenHeute)
                _daten.Anwesenheiten.Add(new ZeitkontoEintrag
                {
                    Id = _daten.Anwesenheiten.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1,
                    BenutzerId = h.BenutzerId, Start = DateTime.Today + h.Start, Ende = DateTime.Today + h.Ende, Tätigkeit = h.Tätigkeit, Pause = h.Pause,
                });
            foreach (var e in _daten.Aufträge)
                _dokumente[e.Auftrag.AuftragsnummerIntern] = DokumenteLesen(Path.Combine(_ordner, "dokumente", e.Auftrag.AuftragsnummerIntern));
        }

        public static GeorgSpeicher Laden(string datei, string version = null)
        {
            var daten = JsonConvert.DeserializeObject<GeorgDaten>(File.ReadAllText(datei), JsonEinstellungen);
            return new GeorgSpeicher(daten, Path.GetDirectoryName(Path.GetFullPath(datei)), version);
        }

        public record GeorgDatei(byte[] Daten, DateTime Datum);

        static SortedDictionary<string, GeorgDatei> DokumenteLesen(string ordner)
        {
            var r = new SortedDictionary<string, GeorgDatei>(StringComparer.OrdinalIgnoreCase);
            if (Directory.Exists(ordner))
                foreach (var f in Directory.EnumerateFiles(ordner, "*", SearchOption.AllDirectories))
                    r[Path.GetRelativePath(ordner, f).Replace('\\', '/')] = new GeorgDatei(File.ReadAllBytes(f), File.GetLastWriteTime(f));
            return r;
        }

        static T Kopie<T>(T o) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o, JsonEinstellungen), JsonEinstellungen);

        /// <summary>All words of the search text occur (case-insensitive) among the object's texts.</summary>
        static bool Passt(object o, string suchtext)
        {
            var wörter = (suchtext ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (wörter.Length == 0) return false;
            var text = string.Join("\n", JToken.FromObject(o, JsonSerializer.Create(JsonEinstellungen)).SelectTokens("..*")
                .OfType<JValue>().Where(v => v.Type == JTokenType.String || v.Type == JTokenType.Integer)
                .Select(v => v.ToString()).Where(s => s.Length < 500));
            return wörter.All(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));
        }

        #region Benutzer, Konfiguration

        public GeorgBenutzer BenutzerZuToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token)) return null;
            lock (_sperre)
            {
                return _daten.Benutzer.FirstOrDefault(b => b.Token == token);
            }
        }

        public List<DORRENIX_Programmparameter_GEORG_Benutzer> GetBenutzer()
        {
            lock (_sperre)
            {
                return _daten.Benutzer.Select(b => new DORRENIX_Programmparameter_GEORG_Benutzer { ID = b.ID, Login = b.Login, Echtername = b.Echtername, Administrator = b.Administrator }).ToList();
            }
        }

        public DORRENIX_Usertoken Login(DORRENIX_Anmeldedaten anmeldedaten)
        {
            lock (_sperre)
            {
                var b = _daten.Benutzer.FirstOrDefault(x => string.Equals(x.Login, anmeldedaten?.Login, StringComparison.OrdinalIgnoreCase) && x.Passwort == anmeldedaten?.Passwort);
                return b == null ? null : new DORRENIX_Usertoken { Token = b.Token };
            }
        }

        /// <summary>The user's configuration as UTF-8 JSON of DORRENIX_Programmparameter.</summary>
        public byte[] GetKonfig(GeorgBenutzer benutzer)
        {
            DORRENIX_Programmparameter p;
            lock (_sperre)
            {
                p = JsonConvert.DeserializeObject<DORRENIX_Programmparameter>(_daten.Konfiguration.ToString(), JsonEinstellungen);
            }
            p.GEORGVersion = Version;
            if (string.IsNullOrEmpty(p.JallaTiaServer))
                p.JallaTiaServer = Adresse;
            p.GeorgBenutzername = benutzer.Login;
            p.GeorgEchtername = benutzer.Echtername;
            p.GEORGBenutzer = GetBenutzer();
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(p, JsonEinstellungen));
        }

        #endregion

        #region Adressen

        /// <summary>Full-text search; a leading apostrophe marks the term as text. Private addresses are no longer kept (empty).</summary>
        public List<int> AdressenSuchen(string suchtext, bool privat = false)
        {
            if (privat) return new List<int>();
            suchtext = suchtext?.TrimStart('\'');
            lock (_sperre)
            {
                return _daten.Adressen.Where(a => Passt(a, suchtext)).Select(a => a.AdressId).ToList();
            }
        }

        public DORRENIX_Adresse GetAdresse(int id)
        {
            lock (_sperre)
            {
                return Kopie(_daten.Adressen.FirstOrDefault(a => a.AdressId == id));
            }
        }

        public List<DORRENIX_Adresse> GetAdresseGruppierung(int id)
        {
            lock (_sperre)
            {
                if (!_daten.Adressgruppen.TryGetValue(id, out var ids)) return new List<DORRENIX_Adresse>();
                return Kopie(_daten.Adressen.Where(a => ids.Contains(a.AdressId)).ToList());
            }
        }

        #endregion

        #region Aufträge

        GeorgAuftragEintrag Eintrag(int aufId) => _daten.Aufträge.FirstOrDefault(e => e.Auftrag.AufId == aufId);

        GeorgAuftragEintrag Eintrag(string nr) =>
            _daten.Aufträge.FirstOrDefault(e => e.Auftrag.AuftragsnummerIntern == nr)
            ?? _daten.Aufträge.FirstOrDefault(e => AnzeigeNummer(e.Auftrag) == nr);

        /// <summary>The order number as the client shows it (internal number without the year, as configured).</summary>
        string AnzeigeNummer(DORRENIX_Auftrag a)
        {
            var nr = a.AuftragsnummerIntern ?? "";
            if (a.PseudoAuftrag) return nr;
            int jahrLänge = (int?)_daten.Konfiguration.SelectToken("Grundeinstellungen.Auftragsnummerierung.AuftragsnummernJahrLänge") ?? 2;
            if (nr.StartsWith("1900") || jahrLänge == 0) return nr.Length > 4 ? nr.Substring(4) : nr;
            if (jahrLänge == 2) return nr.Length > 2 ? nr.Substring(2) : nr;
            return nr;
        }

        public Dictionary<string, int> GetAuftragExist(IEnumerable<string> nummern)
        {
            lock (_sperre)
            {
                return (nummern ?? Enumerable.Empty<string>()).Distinct().ToDictionary(n => n, n => _daten.Aufträge.FirstOrDefault(e => e.Auftrag.AuftragsnummerIntern == n)?.Auftrag.AufId ?? 0);
            }
        }

        public Koordinate GetAuftragKoordinate(string nr)
        {
            lock (_sperre)
            {
                return Kopie(Eintrag(nr)?.Auftrag.Koordinate);
            }
        }

        /// <summary>Short form of the entry's order: master data and parties, without process data, parcels and documents.</summary>
        static DORRENIX_Auftrag Kurz(GeorgAuftragEintrag e)
        {
            if (e == null) return null;
            var k = Kopie(e.Auftrag);
            k.Ablaufdaten = new();
            k.Flurstücke = new();
            k.RemoteDokEx = new();
            return k;
        }

        public DORRENIX_Auftrag GetKurzAuftrag(string nr)
        {
            lock (_sperre)
            {
                return Kurz(Eintrag(nr));
            }
        }

        public DORRENIX_Auftrag GetKurzAuftrag(int aufId)
        {
            lock (_sperre)
            {
                return Kurz(Eintrag(aufId));
            }
        }

        public DORRENIX_Auftrag GetVorschauAuftrag(int aufId)
        {
            var a = GetKurzAuftrag(aufId);
            if (a != null) a.IstVorschau = true;
            return a;
        }

        /// <summary>The full order: with process data, parcels and the document tree.</summary>
        public DORRENIX_Auftrag GetGeorgAuftrag(int aufId)
        {
            lock (_sperre)
            {
                var e = Eintrag(aufId);
                if (e == null) return null;
                var a = Kopie(e.Auftrag);
                a.RemoteDokEx = DokExBaum(_dokumente[a.AuftragsnummerIntern]);
                return a;
            }
        }

        static List<DORRENIX_DokEx> DokExBaum(SortedDictionary<string, GeorgDatei> dateien)
        {
            var wurzel = new List<DORRENIX_DokEx>();
            var ordner = new Dictionary<string, DORRENIX_DokEx>();
            foreach (var (pfad, datei) in dateien)
            {
                var liste = wurzel;
                var teile = pfad.Split('/');
                for (int i = 0; i < teile.Length - 1; i++)
                {
                    var op = string.Join("/", teile.Take(i + 1));
                    if (!ordner.TryGetValue(op, out var o))
                    {
                        o = new DORRENIX_DokEx { Pfad = op, Name = teile[i], Typ = DORRENIX_DokEx.SystemEntry.Ordner, Dt = datei.Datum };
                        ordner[op] = o;
                        liste.Add(o);
                    }
                    liste = o.Einträge;
                }
                liste.Add(new DORRENIX_DokEx { Pfad = pfad, Name = teile[^1], Typ = DORRENIX_DokEx.SystemEntry.Datei, Größe = datei.Daten.Length, Dt = datei.Datum });
            }
            return wurzel;
        }

        public byte[] DownloadDokExFile(int aufId, string pfad)
        {
            lock (_sperre)
            {
                var e = Eintrag(aufId);
                if (e == null || pfad == null) return null;
                return _dokumente[e.Auftrag.AuftragsnummerIntern].TryGetValue(pfad.Replace('\\', '/'), out var d) ? d.Daten : null;
            }
        }

        public DORRENIX_Auftrag_Sperrinformation GetSperrinformation(int aufId)
        {
            lock (_sperre)
            {
                var e = Eintrag(aufId);
                if (e == null) return null;
                var s = new DORRENIX_Auftrag_Sperrinformation { DatensatzID = aufId };
                if (e.Sperre != null)
                {
                    s.GesperrtVon = e.Sperre.GesperrtVon;
                    s.GesperrtDatum = e.Sperre.GesperrtDatum;
                    s.SetGesperrtRechner(_daten.Benutzer.FirstOrDefault(b => b.ID == e.Sperre.GesperrtVon)?.Rechner);
                }
                return s;
            }
        }

        /// <summary>Takes notes, post-it and master data of the sent order; refused while another user holds the lock.</summary>
        public bool UpdateAuftrag(DORRENIX_Auftrag auftrag, GeorgBenutzer benutzer)
        {
            lock (_sperre)
            {
                var e = auftrag == null ? null : Eintrag(auftrag.AufId);
                if (e == null) return false;
                if (e.Sperre != null && e.Sperre.GesperrtVon != benutzer.ID) return false;
                var a = e.Auftrag;
                a.Notizen = auftrag.Notizen;
                a.PostIt = auftrag.PostIt ?? "";
                if (auftrag.AuftragInfo1 != null) a.AuftragInfo1 = auftrag.AuftragInfo1;
                if (auftrag.AuftragInfo2 != null) a.AuftragInfo2 = auftrag.AuftragInfo2;
                if (auftrag.Stammdatenfelder?.Count > 0) a.Stammdatenfelder = auftrag.Stammdatenfelder;
                a.Bearbeitet = new ErstellerBearbeiter(DateTime.Now, benutzer.Echtername);
                return true;
            }
        }

        /// <summary>The AufId of the one order the search text names: by number first, else by its texts; 0 when none or several.</summary>
        public int AuftragSuchen(string suchtext)
        {
            lock (_sperre)
            {
                var e = Eintrag((suchtext ?? "").Trim());
                if (e != null) return e.Auftrag.AufId;
                var treffer = _daten.Aufträge.Where(x => Passt(x.Auftrag, suchtext)).ToList();
                return treffer.Count == 1 ? treffer[0].Auftrag.AufId : 0;
            }
        }

        /// <summary>Stores an uploaded order: a new number becomes a new order, a known one takes the time sheet.</summary>
        public string PostAuftrag(string nr, DORRENIX_Datenrücktransport_Auftrag daten, GeorgBenutzer benutzer)
        {
            if (daten?.Auftrag == null) return "Keine Auftragsdaten";
            var bytes = daten.Auftrag;
            DORRENIX_Auftrag hochgeladen;
            try { hochgeladen = JsonDatenSpeicherung.FromByte<DORRENIX_Auftrag>(ref bytes); }
            catch (Exception ex) { return "Auftragsdaten unlesbar: " + ex.Message; }
            if (hochgeladen == null) return "Auftragsdaten unlesbar";
            lock (_sperre)
            {
                var e = Eintrag(nr);
                if (e == null || e.Auftrag.AuftragsnummerIntern != nr)
                {
                    hochgeladen.AufId = _daten.Aufträge.Select(x => x.Auftrag.AufId).DefaultIfEmpty(0).Max() + 1;
                    hochgeladen.AuftragsnummerIntern = nr;
                    hochgeladen.Auftragfotos = null;
                    hochgeladen.Erstellt = new ErstellerBearbeiter(DateTime.Now, benutzer.Echtername);
                    _daten.Aufträge.Add(new GeorgAuftragEintrag { Auftrag = Kopie(hochgeladen) });
                    _dokumente[nr] = new SortedDictionary<string, GeorgDatei>(StringComparer.OrdinalIgnoreCase);
                }
                else
                {
                    e.Auftrag.TIM_Stundenzettel = Kopie(hochgeladen.TIM_Stundenzettel);
                    e.Auftrag.Bearbeitet = new ErstellerBearbeiter(DateTime.Now, benutzer.Echtername);
                }
                Rückmeldungen.Add($"{DateTime.Now:s} {benutzer.Login} Auftrag {nr} ({daten.Herkunft})");
                Stundenzettel.Add((nr, Kopie(hochgeladen.TIM_Stundenzettel), ParameterAus(daten)));
            }
            return "ok";
        }

        /// <summary>Stores an uploaded photo among the order's documents (folder "Fotos").</summary>
        public string PostAuftragsFoto(string nr, DORRENIX_Auftrags_Foto foto, GeorgBenutzer benutzer)
        {
            if (foto?.Daten == null || string.IsNullOrWhiteSpace(foto.Name)) return "Keine Fotodaten";
            lock (_sperre)
            {
                var e = Eintrag(nr);
                if (e == null) return "Auftrag " + nr + " unbekannt";
                _dokumente[e.Auftrag.AuftragsnummerIntern]["Fotos/" + Path.GetFileName(foto.Name)] = new GeorgDatei(foto.Daten, foto.CreationTimeUtc == default ? DateTime.Now : foto.CreationTimeUtc.ToLocalTime());
                Rückmeldungen.Add($"{DateTime.Now:s} {benutzer.Login} Foto {nr}/{foto.Name}");
            }
            return "ok";
        }

        #endregion

        #region Import-Transaktion

        public string StartTransaktion()
        {
            lock (_sperre)
            {
                var t = Guid.NewGuid().ToString("N");
                _transaktionen[t] = new();
                return t;
            }
        }

        public bool TransaktionHinzufügen(string transaktion, string nr, object daten)
        {
            lock (_sperre)
            {
                if (transaktion == null || !_transaktionen.TryGetValue(transaktion, out var l)) return false;
                if (daten is DORRENIX_Auftrags_Foto f && Eintrag(nr) == null && !l.Any(x => x.Nr == nr)) return false;
                l.Add((nr, daten));
                return true;
            }
        }

        /// <summary>Applies everything posted under the transaction, in order; "ok" when all went in.</summary>
        public string CommitTransaktion(string transaktion, GeorgBenutzer benutzer)
        {
            List<(string Nr, object Daten)> l;
            lock (_sperre)
            {
                if (transaktion == null || !_transaktionen.Remove(transaktion, out l)) return "Transaktion unbekannt";
            }
            foreach (var (nr, daten) in l)
            {
                var r = daten is DORRENIX_Auftrags_Foto f ? PostAuftragsFoto(nr, f, benutzer) : PostAuftrag(nr, (DORRENIX_Datenrücktransport_Auftrag)daten, benutzer);
                if (r != "ok") return r;
            }
            return "ok";
        }

        static Dictionary<string, string> ParameterAus(DORRENIX_Datenrücktransport_Auftrag daten)
        {
            try
            {
                var b = daten.Parameter;
                return b == null ? new() : JsonDatenSpeicherung.FromByte<Dictionary<string, string>>(ref b) ?? new();
            }
            catch { return new(); }
        }

        /// <summary>The order number inside an uploaded order (the import posts carry no number of their own).</summary>
        public static string NummerAus(DORRENIX_Datenrücktransport_Auftrag daten)
        {
            try
            {
                var b = daten?.Auftrag;
                return b == null ? null : JsonDatenSpeicherung.FromByte<DORRENIX_Auftrag>(ref b)?.AuftragsnummerIntern;
            }
            catch { return null; }
        }

        #endregion

        #region Datenkarussell

        string KarussellOrdner(string nr) => Path.Combine(_ordner, "datenkarussell", Path.GetFileName(nr ?? ""));

        public List<string> GetSucheGeoProjekte(string nr)
        {
            var o = KarussellOrdner(nr);
            return Directory.Exists(o) ? Directory.GetFiles(o).Select(Path.GetFileName).OrderBy(x => x).ToList() : new List<string>();
        }

        public byte[] GetGeoProjekt(string nr, string datei)
        {
            if (!GetSucheGeoProjekte(nr).Contains(datei)) return null;
            return File.ReadAllBytes(Path.Combine(KarussellOrdner(nr), datei));
        }

        #endregion

        #region Filter

        public List<DORRENIX_Filter> GetFilter()
        {
            lock (_sperre)
            {
                return _daten.Filter.Select(f => new DORRENIX_Filter { ID = f.ID, Bezeichnung = f.Bezeichnung, Ordner = f.Ordner, Favorit = f.Favorit }).ToList();
            }
        }

        public List<int> FilterAusführen(int filterId)
        {
            lock (_sperre)
            {
                var f = _daten.Filter.FirstOrDefault(x => x.ID == filterId);
                if (f == null) return null;
                return _daten.Aufträge.Select(e => e.Auftrag)
                    .Where(a => f.Auftragsart == null || (a.Auftragsarten.FirstOrDefault()?.Bezeichnung ?? "") == f.Auftragsart)
                    .Where(a => f.Erledigt == null || a.AuftragErledigtAm.HasValue == f.Erledigt)
                    .Where(a => f.Suchtext == null || Passt(a, f.Suchtext))
                    .Select(a => a.AufId).ToList();
            }
        }

        public List<DORRENIX_Filter_Ergebnis> Volltextfilter(string suchtext, int limit)
        {
            lock (_sperre)
            {
                return _daten.Aufträge.Select(e => e.Auftrag).Where(a => Passt(a, suchtext)).Take(limit > 0 ? limit : int.MaxValue)
                    .Select(a => new DORRENIX_Filter_Ergebnis
                    {
                        ID = a.AufId,
                        Auftragsnummer = AnzeigeNummer(a),
                        Auftragsart = string.Join(", ", a.Auftragsarten.Select(x => x.Bezeichnung)),
                        Beteiligte = string.Join("; ", a.Auftragsbeteiligte.Select(b => { try { return b.Adresse.AlsText; } catch { return ""; } })),
                    }).ToList();
            }
        }

        #endregion

        #region Fahrtenbuch

        public List<DORRENIX_Fahrzeug> GetFahrzeuge()
        {
            lock (_sperre)
            {
                return Kopie(_daten.Fahrzeuge);
            }
        }

        /// <summary>Adds (Id 0) or replaces a vehicle with its odometer readings; new readings get an Id.</summary>
        public bool SetFahrzeug(DORRENIX_Fahrzeug fahrzeug)
        {
            if (fahrzeug == null) return false;
            lock (_sperre)
            {
                fahrzeug = Kopie(fahrzeug);
                fahrzeug.KmEinträge ??= new();
                int nächsteKmId = _daten.Fahrzeuge.SelectMany(f => f.KmEinträge).Select(k => k.Id).DefaultIfEmpty(0).Max() + 1;
                foreach (var k in fahrzeug.KmEinträge.Where(k => k.Id == 0)) k.Id = nächsteKmId++;
                var i = _daten.Fahrzeuge.FindIndex(f => f.Id == fahrzeug.Id);
                if (fahrzeug.Id == 0 || i < 0)
                {
                    if (fahrzeug.Id == 0) fahrzeug.Id = _daten.Fahrzeuge.Select(f => f.Id).DefaultIfEmpty(0).Max() + 1;
                    _daten.Fahrzeuge.Add(fahrzeug);
                }
                else
                    _daten.Fahrzeuge[i] = fahrzeug;
                return true;
            }
        }

        #endregion

        #region Zeitkonto

        public List<ZeitkontoEintrag> GetAnwesenheit(int mitarbeiterId, DateTime datum)
        {
            lock (_sperre)
            {
                return Kopie(_daten.Anwesenheiten.Where(x => x.BenutzerId == mitarbeiterId && x.Start.Date == datum.Date).OrderBy(x => x.Start).ToList());
            }
        }

        /// <summary>Adds (Id 0) or changes an entry of a known employee; returns its Id, 0 when refused.</summary>
        public int AddOrUpdateAnwesenheit(ZeitkontoEintrag eintrag)
        {
            lock (_sperre)
            {
                if (eintrag == null || !_daten.Benutzer.Any(b => b.ID == eintrag.BenutzerId)) return 0;
                eintrag = Kopie(eintrag);
                var i = _daten.Anwesenheiten.FindIndex(x => x.Id == eintrag.Id);
                if (eintrag.Id == 0 || i < 0)
                {
                    eintrag.Id = _daten.Anwesenheiten.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1;
                    _daten.Anwesenheiten.Add(eintrag);
                }
                else
                    _daten.Anwesenheiten[i] = eintrag;
                return eintrag.Id;
            }
        }

        /// <summary>The client sends its device's short date: "14.12.2026" (German) or "12/14/2026" (invariant/US); ISO also works.</summary>
        public static DateTime DatumLesen(string text)
        {
            var kultur = (text ?? "").Contains('.') ? CultureInfo.GetCultureInfo("de-DE") : CultureInfo.InvariantCulture;
            return DateTime.Parse(text, kultur);
        }

        #endregion
    }
}
