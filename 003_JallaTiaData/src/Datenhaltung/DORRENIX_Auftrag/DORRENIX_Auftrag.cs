/*
 * Holds one survey order and keeps it on disk as a JSON file named after AuftragsnummerIntern. The
 * file sits in a folder of the same name under DATEN.Datenpfad, with Fotos and Dokument-Explorer
 * folders beside it. The two non-default constructors build a fresh order with twelve empty
 * master-data fields, one default recipient and a single primary order type, create the folder and
 * write the file at once. Speichern, SpeichernAsync and a restartable 250 ms timer rewrite that
 * same file, and Laden reads it back. After_DeserializeObject copies the labels of the matching
 * configured order type onto the fields and turns auto-saving on. Renaming, moving to Papierkorb
 * and deleting all act on the whole folder, so every path here follows AuftragsnummerIntern.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Timers;
using JallaTia.Data.Datenhaltung.DORRENIX_Adresse;
using JallaTia.Data.Datenhaltung.DORRENIX_DokEx;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenhaltung.JsonDB;
using Serilog;


namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag
{
    /// <summary>
    /// Survey order kept as one JSON file "&lt;Nr&gt;/&lt;Nr&gt;.dorrenix" under DATEN.Datenpfad, with
    /// its photos and documents beside it in the same folder. Saves go straight to disk, so file
    /// and folder names follow AuftragsnummerIntern.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DORRENIX_Auftrag : JsonDatenSpeicherung, After_Json_DeserializeObject, Before_Json_SerializeObject
    {
        /// <summary>
        /// Backing field for the timerSpeicher property. It is only replaced through that property,
        /// so the Elapsed subscription always stays on the current timer.
        /// </summary>
        Timer _timerSpeicher;

        /// <summary>
        /// Used when reading JSON. Unlike the other two constructors, it creates no folder or file
        /// and leaves the lists at their initializer defaults.
        /// </summary>
        public DORRENIX_Auftrag() {}


        [JsonIgnore] public bool IstVorschau { get; set; }

        /// <summary>
        /// Gibt an, ob der Auftrag bereits in GEORG2Go angelegt ist
        /// </summary>
        [DataMember] public bool istInGeorg2GoAngelegt { get; set; }
        
        [DataMember] public List<DORRENIX_DokEx.DORRENIX_DokEx> RemoteDokEx { get; set; } = new List<DORRENIX_DokEx.DORRENIX_DokEx>();

        
        
        /// <summary>
        /// Dieser Auftrag dient nur zu speicherung der Daten
        /// </summary>
        [JsonIgnore] public bool Vollständig { get; set; }

        /// <summary>
        /// Auftragsart ist bei einem Pseudo-Auftrag nicht gesetzt, deshalb darf er auch an DORRENIX nicht exportiert werden
        /// </summary>
        [JsonIgnore] public bool FürDORRENIXVollständig
        {
            // Vollständig short-circuits every check. Otherwise the order needs a non-blank
            // Auftragsnummer and at least one order type, so an order with a number but an empty
            // type list gives false.
            get
            {
                if (Vollständig) return true;
                if (String.IsNullOrWhiteSpace(Auftragsnummer)) return false;
                if (Auftragsarten == null) return false;
                if (!Auftragsarten.Any()) return false;

                return true;
            }
        }

        public DORRENIX_Auftrag(bool Pseudoauftrag, string Nr, DORRENIX_Programmparameter_Auftragsart PrimärAuftragsart)
        {
            Start(Pseudoauftrag, Nr, PrimärAuftragsart);
        }

        /// <summary>
        /// Diese Konstrukteu sollte eigentlich nicht verwendet werden, da PseudoAuftrag offen lässt...
        /// </summary>
        /// <param name="Nr"></param>
        /// <param name="PrimärAuftragsart"></param>
        public DORRENIX_Auftrag(string Nr, DORRENIX_Programmparameter_Auftragsart PrimärAuftragsart)
        {
            Start(false, Nr, PrimärAuftragsart);
        }

        /// <summary>
        /// PseudoAuftrag is set before AuftragsnummerIntern because the number setter reads it to
        /// choose LaufendeNrDerAuftragsnummer. A null Nr throws at Trim. Twelve Stammdatenfelder
        /// are created because StammdatenfelderResetten and GetQrCodeAustausch index them up to 4.
        /// </summary>
        void Start(bool Pseudoauftrag, string Nr, DORRENIX_Programmparameter_Auftragsart PrimärAuftragsart)
        {
            PseudoAuftrag = Pseudoauftrag;
            Nr = Nr.Trim();
            istInGeorg2GoAngelegt = true;
            AuftragsnummerIntern = Nr;
            
            Stammdatenfelder = new List<DORRENIX_Auftrag_Stammdaten_Feld>();
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());
            Stammdatenfelder.Add(new DORRENIX_Auftrag_Stammdaten_Feld());

            // The folder must exist before the final write, because File.WriteAllBytes does not
            // create missing directories.
            String AufPfad = Path.Combine(DATEN.Datenpfad, AuftragsnummerIntern);
            if (!Directory.Exists(AufPfad))
                Directory.CreateDirectory(AufPfad);

            DORRENIX_Auftrag_Beteiligter.DORRENIX_Auftrag_Beteiligter Empfänger = new();
            // Four fields are needed because After_DeserializeObject labels Felder 0 to 3 of every
            // participant and would throw on fewer.
            Empfänger.Felder =
            [
                new DORRENIX_Auftrag_Stammdaten_Feld(),
                new DORRENIX_Auftrag_Stammdaten_Feld(),
                new DORRENIX_Auftrag_Stammdaten_Feld(),
                new DORRENIX_Auftrag_Stammdaten_Feld()
            ];
            Empfänger.Adresse = new DORRENIX_Adresse.DORRENIX_Adresse();
            Empfänger.Adresse.AdressArt = DORRENIX_Adresse.DORRENIX_Adresse.eAdressArt.juristischePerson;
            Empfänger.Adresse.JuristischePerson.Bezeichnung1 = "GEORG2Go Auftrag";

            Auftragsbeteiligte.Add(Empfänger);

            // AddPrimärauftragsart clears the list first, so a new order holds exactly this one
            // type.
            AddPrimärauftragsart(new DORRENIX_Auftrag_Auftragsart(PrimärAuftragsart));

            //alles ist angelegt und wird direkt gespeichert...
            File.WriteAllBytes(DORRENIXPfad, AsByte());
        }


        public byte[] AsByte()
        {
            return AsByte(this);
        }


        private List<DORRENIX_Auftrags_Foto> _Auftragfotos;
        [DataMember]
        public List<DORRENIX_Auftrags_Foto> Auftragfotos
        {
            get
            {
                // Created on first read, so callers and serialization never see a null list even
                // if the JSON set it to null.
                if (_Auftragfotos == null)
                    _Auftragfotos = new List<DORRENIX_Auftrags_Foto>();
                return _Auftragfotos;
            }
            set
            {
                _Auftragfotos = value;
            }
        }


        private DORRENIX_TIM_Stundenzettel.DORRENIX_TIM_Stundenzettel _stundenzettel;
        [DataMember]
        public DORRENIX_TIM_Stundenzettel.DORRENIX_TIM_Stundenzettel TIM_Stundenzettel
        {
            get
            {
                // Built lazily with a reference to this order, so the getter never returns null.
                // After_DeserializeObject relies on this.
                if (_stundenzettel == null)
                {
                    DORRENIX_Auftrag auftrag = this;
                    _stundenzettel = new DORRENIX_TIM_Stundenzettel.DORRENIX_TIM_Stundenzettel(ref auftrag);
                }
                return _stundenzettel;
            }
            set
            {
                _stundenzettel = value;
            }
        }


        /// <summary>
        /// Recomputed on every read, e.g. Datenpfad D and number "A-17" give D/A-17/A-17.dorrenix.
        /// After AuftragsnummerIntern changes, it points at the new name at once.
        /// </summary>
        [JsonIgnore] public string DORRENIXPfad => Path.Combine(DATEN.Datenpfad, AuftragsnummerIntern, AuftragsnummerIntern + ".dorrenix");

        [NonSerialized]
        internal static readonly ILogger log = Serilog.Log.ForContext<DORRENIX_Auftrag>();

        /// <summary>
        /// Moves the whole order folder into Papierkorb under Datenpfad and returns the target
        /// path. It returns "" when the move throws, and the text "True" when the folder does not
        /// exist.
        /// </summary>
        public string PapierkorbVerschieben()
        {
            log.Debug("Begin");

            var basis = Path.GetDirectoryName(DORRENIXPfad);
            log.Debug("PapierkorbVerschieben {DORRENIXPfad}",DORRENIXPfad);
            if (Directory.Exists(basis))
            {
                try
                {
                    string PapierkorbPfad = Path.Combine(DATEN.Datenpfad, "Papierkorb");
                    if (!Directory.Exists(PapierkorbPfad))
                    {
                        log.Information("Papierkorb wird angelegt {PapiekorbPfad}", PapierkorbPfad);
                        Directory.CreateDirectory(PapierkorbPfad);
                    }

                    string ziel = Path.Combine(PapierkorbPfad, AuftragsnummerIntern);
                    // Starts at 1 so the first fallback name uses suffix 2: "A-17", then "A-17-2",
                    // "A-17-3", until a free name is found.
                    int i = 1;
                    while (Directory.Exists(ziel))
                    {
                        i++;
                        ziel = Path.Combine(PapierkorbPfad, AuftragsnummerIntern + "-" + i);
                    }

                    log.Debug("Auftrag {aufnr} im Ordner {Basis} wir nach  {Ziel} verschoben", AuftragsnummerIntern, basis, ziel);
                    // Directory.Move takes the file, photos and documents along, because they all
                    // live inside this folder.
                    Directory.Move(basis, ziel);

                    log.Debug("End");
                    return ziel;

                }
                catch (Exception ex)
                {
                    log.Error(ex.ToString(), string.Empty);
                    log.Debug("End");
                    return "";
                }
            }
            log.Debug("End");
            // true.ToString() yields "True", so callers see a non-empty result even though nothing
            // was moved.
            return true.ToString();
        }

        public bool Löschen()
        {
            // Deletes the folder recursively. It returns true when the folder is gone or never
            // existed, and false only when the delete throws.
            var basis = Path.GetDirectoryName(DORRENIXPfad);
            if (Directory.Exists(basis))
            {
                try
                {
                    Directory.Delete(basis, true);
                    return true;
                }
                catch
                {
                    return false;
                }

            }
            return true;
        }

        

        /// <summary>
        /// Returns the first free photo path, e.g. "DORRENIX-12.jpg", then "DORRENIX-12_2.jpg",
        /// "DORRENIX-12_3.jpg". Only the existence check is done; nothing is reserved, so two quick
        /// calls can both return the same name.
        /// </summary>
        public string GetNächsterFreierFotoDateinamen(string Dateiname = null)
        {
            string Ext;

            if (Dateiname == null)
            {
                Dateiname = "DORRENIX-" + Auftragsnummer;
                Ext = ".jpg";
            }
            else
            {
                // A given name keeps its own extension, e.g. "Skizze.png" searches Skizze.png,
                // Skizze_2.png, and so on. GetFotos, however, only lists .jpg files.
                Ext = Path.GetExtension(Dateiname);
                Dateiname = Path.GetFileNameWithoutExtension(Dateiname);
            }

            // Starts at 2 because the unsuffixed name counts as the first copy.
            int i = 2;
            // Reading FotoPfad creates the photo folder if it is missing.
            String _Basis = FotoPfad;
            string neue_Datei = Path.Combine(_Basis, Dateiname + Ext);
            while (File.Exists(neue_Datei))
            {
                neue_Datei = Path.Combine(_Basis, Dateiname + "_" + i + Ext);
                i++;
            }

            return neue_Datei;
        }

        /// <summary>
        /// In diesem Pfad liegen die Fotos zu dem Auftrag (.jpg wird mitgeneriert!)
        /// </summary>
        [JsonIgnore]
        public string FotoPfad
        {
            get
            {
                // When the order folder exists, DokexPfad is <folder>/Dokument-Explorer, so
                // "..\Fotos" resolves to <folder>/Fotos. When it is missing, DokexPfad is the
                // folder itself, and the result becomes Datenpfad/Fotos.
                String _Basis = Path.GetFullPath(Path.Combine(DokexPfad, "..", "Fotos"));
                if (!Directory.Exists(_Basis))
                {
                    Directory.CreateDirectory(_Basis);
                }
                return _Basis;
            }
        }

        /// <summary>
        /// Liste der Fotos zum Auftrag die es gibt
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DORRENIX_Auftrags_Foto> GetFotos()
        {
            return GetFotos(true);
        }

        /// <summary>
        /// Liste der Fotos zum Auftrag die es gibt
        /// </summary>
        /// <returns>bMitDateninhalt wenn nicht nur die Bilddaten ab Lesen werden möchten für z.B. Geschwindigkeiten bei der Liste</returns>
        public IEnumerable<DORRENIX_Auftrags_Foto> GetFotos(bool MitDatenLaden)
        {
            // The file list is read at call time. The photo objects are created anew on each
            // enumeration, so iterating twice loads the data twice.
            return Directory.GetFiles(FotoPfad, "*.jpg").Select(x => new DORRENIX_Auftrags_Foto(AuftragsnummerIntern, x, MitDatenLaden));
        }

        public int GetAnzahlFotos()
        {
            // FotoPfad creates the folder when it is missing, so an order without photos counts 0
            // either way.
            if (!Directory.Exists(FotoPfad)) return 0;

            return Directory.GetFiles(FotoPfad, "*.jpg").Count();
        }        


        /// <summary>
        /// Liefert den Pfad der Dokumente-Explorer Liste zu diesem Geschäftsvorfall zurück
        /// </summary>
        [JsonIgnore]
        public string DokexPfad
        {
            get
            {
                // Returns the order folder itself rather than the Dokument-Explorer subfolder
                // while that folder does not exist. This is what shifts the base used by FotoPfad.
                if (!String.IsNullOrWhiteSpace(DORRENIXPfad))
                {
                    String _Basis = Path.GetDirectoryName(DORRENIXPfad);

                    if (Directory.Exists(_Basis))
                        return Path.Combine(_Basis, "Dokument-Explorer");
                    else
                        return _Basis;
                }
                return String.Empty;
            }
        }

        public override string ToString()
        {
            return Auftragsnummer;
        }

        public string AuftragsnummerMitErstenBeteiligten
        {
            get
            {
                // Example: "0815", first participant "Muster GmbH" and types "Teilung" give "0815
                // - Muster GmbH - Teilung". The parts with no participant or no type are dropped.
                var s = Auftragsnummer;
                if (Auftragsbeteiligte.Any())
                {
                    s += " - " + Auftragsbeteiligte[0].ToString();
                }
                if (!String.IsNullOrWhiteSpace(AuftragsartenBezeichnung))
                {
                    s += " - " + AuftragsartenBezeichnung;
                }
                return s;
            }
        }
        
        [DataMember] public int AufId { get; set; }

        /// <summary>
        /// Auftragsnummer ohne Jahr 
        /// </summary>
        [JsonIgnore]
        public string Auftragsnummer
        {
            get
            {
                // Pseudo orders show the internal number unchanged, whatever the numbering
                // setting.
                if(PseudoAuftrag)
                    return AuftragsnummerIntern;

                // Wird vom Online-Auftrags-Manager erzeugt, ist das Jahr im internen Auftragsnummernschlüssel nicht vorgesehen
                if (LaufendeNrDerAuftragsnummer == -2)
                {
                    // Numbers flagged -2 by the AuftragsnummerIntern setter begin with "1900", so
                    // "19000815" shows as "0815".
                    return AuftragsnummerIntern.Substring(4);
                }

                if (DATEN.Programmparameter != null)
                {
                    // Cuts the first characters of the internal number by the configured year
                    // length. For "240815", length 2 gives "0815", length 0 cuts 4 characters, and
                    // any other length keeps the whole number. A number shorter than the cut
                    // throws ArgumentOutOfRangeException.
                    switch (DATEN.Programmparameter.Grundeinstellungen.Auftragsnummerierung.AuftragsnummernJahrLänge)
                    {
                        case 0:
                            return AuftragsnummerIntern.Substring(4);

                        case 2:
                            return AuftragsnummerIntern.Substring(2);

                        default:
                            return AuftragsnummerIntern;
                    }
                }
                else
                {
                    // Without program parameters, two leading characters are dropped, as with year
                    // length 2.
                    return AuftragsnummerIntern.Substring(2);
                }
            }
        }

        [DataMember] public List<DORRENIX_Auftrag_Auftragsart> Auftragsarten { get; set; } = new();
        
        [DataMember] public List<DORRENIX_Auftrag_Flurstueck> Flurstücke { get; set; } = new();

        [DataMember] public Koordinate Koordinate { get; set; } = new(Koordinate.KoordSystem.ETRS);

        /// <summary>
        /// Vom DORRENIX gelieferte Daten
        /// </summary>
        [DataMember] public DORRENIX_Programmparameter_Vermessungsstelle Vermessungstelle { get; set; } = new();
        
        private string _AuftragsnummerIntern = "";
        [DataMember]
        public string AuftragsnummerIntern
        {
            get => _AuftragsnummerIntern; set
            {
                // The result depends on PseudoAuftrag at the moment of assignment: -3 for pseudo
                // orders, -2 for numbers starting with "1900", and 0 otherwise. A null value on a
                // non-pseudo order throws at StartsWith.
                if (!PseudoAuftrag)

                {
                    if (value.StartsWith("1900"))
                    {
                        LaufendeNrDerAuftragsnummer = -2;
                    }
                    else
                    {
                        LaufendeNrDerAuftragsnummer = 0;
                    }
                }
                else
                {
                    LaufendeNrDerAuftragsnummer = -3;
                }
                SetProperty(ref _AuftragsnummerIntern, value);
                // Auftragsnummer is derived from this value, so its change is announced too.
                RaisePropertyChanged(nameof(Auftragsnummer));
            }
        }

        /// <summary>
        /// Stays -1 only until AuftragsnummerIntern is assigned. The setter overwrites it with -3,
        /// -2 or 0.
        /// </summary>
        [DataMember] public int LaufendeNrDerAuftragsnummer { get; set; } = -1;
        
        [DataMember]
        public DateTime Auftragsdatum { get; set; }

        private String _Notizen;
        [DataMember]
        public string Notizen
        {
            get { return _Notizen; }
            set { SetProperty(ref _Notizen, value); }
        }

        

        public DORRENIX_Programmparameter_Auftragsart getPrimärAuftragsart()
        {
            try
            {
                // Matches the first order type against the configured types by Bezeichnung,
                // treating null as "". If there are no program parameters, or if Auftragsarten is
                // empty while configured types exist, the exception lands in the catch and gives
                // "Unbekannt".
                var primärAuftragsart = DATEN.Programmparameter.Grundeinstellungen.Auftragsarten.Where((DORRENIX_Programmparameter_Auftragsart x) => (x.Bezeichnung ?? "") == (Auftragsarten[0].Bezeichnung ?? ""))
                    .FirstOrDefault();

                
                // An order type that is not configured still yields a white type with its own
                // name. With an empty Auftragsarten and an empty configuration, null is returned.
                if (primärAuftragsart == null && Auftragsarten.Any())
                {
                    return new DORRENIX_Programmparameter_Auftragsart(Auftragsarten[0].Bezeichnung, Color.White);
                }
                else
                {
                    return primärAuftragsart;
                }
            }
            catch
            {
                // Any exception in the lookup yields a white placeholder type instead of
                // propagating.
                return new DORRENIX_Programmparameter_Auftragsart("Unbekannt", Color.White);
            }
        }
        
        
        [JsonIgnore]
        public Color Farbe
        {
            get
            {
                // Checked first, so the lookup only runs when there is at least one type.
                if (Auftragsarten.Any())
                {
                    return getPrimärAuftragsart().FarbeMitAlphaAnpassung;
                }
                return Color.White;
            }
        }

        [JsonIgnore]
        public string AuftragsartenBezeichnung
        {
            // Joins all type names, e.g. "Teilung, Grenzfeststellung". An empty list gives "",
            // which AuftragsnummerMitErstenBeteiligten then omits.
            get { return String.Join(", ", Auftragsarten.Select(x => x.Bezeichnung).ToArray()); }
        }

        [JsonIgnore]
        public string ErsteAuftragsart
        {
            get
            {
                if (Auftragsarten.Any())
                    return Auftragsarten[0].Bezeichnung;
                return "-";
            }
        }

        public bool Speichern(String DORRENIXDatei)
        {

            // Writes when the file does not exist yet, or when ZugriffVorhanden returns true for
            // it. The parent folder is created first, because WriteAllBytes needs it.
            if (!File.Exists(DORRENIXDatei) |  IXRITRA.Funktionen.Dateisystem.ZugriffVorhanden(DORRENIXDatei,true))
            {
                var AufPfad = Path.GetDirectoryName(DORRENIXDatei);
                if (!Directory.Exists(AufPfad))
                {
                    Directory.CreateDirectory(AufPfad);
                }

                if (Directory.Exists(Path.GetDirectoryName(DORRENIXDatei)))
                {
                    File.WriteAllBytes(DORRENIXDatei, AsByte());
                }
            }

            // Returns true whether or not the file was written, so callers cannot detect a skipped
            // save from this value.
            return true;
        }

        private bool _PseudoAuftrag;
        /// <summary>
        /// Gibt an, ob der Auftrag in DORRENIX erstellt wurde, oder nicht
        /// </summary>
        [DataMember]
        public bool PseudoAuftrag
        {
            get { return _PseudoAuftrag; }
            set { _PseudoAuftrag = value; }
        }

        /// <summary>
        /// Renames by moving the folder. The old .dorrenix file is deleted after the move and then
        /// rewritten under the new name by Speichern. If the target folder already exists, nothing
        /// changes and false is returned.
        /// </summary>
        public bool AuftragsnummerÄndern(string NeueAuftragsnummer)
        {
            // Null and "" count as equal here, so an unchanged number only saves.
            if ((NeueAuftragsnummer??"") == (AuftragsnummerIntern??"")) // wenn Sie die Nummer nicht ändern
            {
                Speichern();
                return true;
            }
                                                        
            var basis = Path.Combine(DATEN.Datenpfad,NeueAuftragsnummer);
            // An existing target folder aborts with false and leaves the folder, file and number
            // untouched.
            if (!Directory.Exists(basis))
            {
                // The move must happen before the number changes, because DORRENIXPfad is still
                // derived from the old number at this point.
                Directory.Move(Path.GetDirectoryName(DORRENIXPfad), basis);
                // Removes the old-named .dorrenix that moved along with the folder. The setter
                // below then redirects DORRENIXPfad to the new file name, which Speichern writes.
                File.Delete(Path.Combine(basis, Path.GetFileName(DORRENIXPfad)));
                AuftragsnummerIntern = NeueAuftragsnummer;

                Speichern();

                return true;
            }
            return false;
        }
        public void AddPrimärauftragsart(DORRENIX_Auftrag_Auftragsart Auftragsart)
        {
            // Replaces all existing types, so a previous primary type is not kept as a secondary
            // one.
            Auftragsarten.Clear();
            Auftragsarten.Add(Auftragsart);
            RaisePropertyChanged(nameof(AuftragsartenBezeichnung));
        }

        public void StammdatenfelderResetten()
        {
            // Requires at least five Stammdatenfelder, as created by Start. A shorter list throws
            // ArgumentOutOfRangeException.
            Stammdatenfelder[0].Wert = "-"; //Land
            Stammdatenfelder[1].Wert = "-"; //Kreis
            Stammdatenfelder[2].Wert = ""; //Gemeinde
            Stammdatenfelder[3].Wert = ""; //Gemarkung
            Stammdatenfelder[4].Wert = "-"; //Flur
            AuftragInfo1.Wert = string.Empty;
            AuftragInfo2.Wert = string.Empty;
        }

        [DataMember]
        public List<DORRENIX_Auftrag_Stammdaten_Feld> Stammdatenfelder { get; set; } = new List<DORRENIX_Auftrag_Stammdaten_Feld>();

        [DataMember]
        public DORRENIX_Auftrag_Stammdaten_Feld AuftragInfo1 { get; set; } = new DORRENIX_Auftrag_Stammdaten_Feld();

        [DataMember]
        public DORRENIX_Auftrag_Stammdaten_Feld AuftragInfo2 { get; set; } = new DORRENIX_Auftrag_Stammdaten_Feld();


        [DataMember] public List<DORRENIX_Auftrag_Beteiligter.DORRENIX_Auftrag_Beteiligter> Auftragsbeteiligte { get; set; } = new();


        [DataMember] public List<DORRENIX_Ablaufdaten.DORRENIX_Ablaufdaten_Seite> Ablaufdaten { get; set; } = new();


        [DataMember] public string PostIt { get; set; } = string.Empty;

        /// <summary>
        /// Rechnungsjournal für diesen Auftrag
        /// </summary>
        [DataMember] public List<DORRENIX_Auftrag_Rechnung> Rechnungen { get; set; } = new();


        [DataMember] public ErstellerBearbeiter Erstellt { get; set; } = new();
        [DataMember] public ErstellerBearbeiter Bearbeitet { get; set; } = new();
        
        

        /// <summary>
        /// Speichert Änderungen des Auftrages
        /// </summary>
        /// <returns></returns>
        public bool Speichern()
        {
            return Speichern(DORRENIXPfad);
        }
        public async Task<bool> SpeichernAsync()
        {
            // Runs the synchronous save on a thread-pool thread, with the same write conditions
            // and the same always-true result.
            return await Task.Run(() => Speichern(DORRENIXPfad));
        }

        [JsonIgnore]
        public bool AutomatischesSpeichernErlauben { get; set; }

        public void AutomatischesSpeichern()
        {
            // Does nothing until AutomatischesSpeichernErlauben is true; After_DeserializeObject
            // sets it when it finds a primary type.
            if (AutomatischesSpeichernErlauben)
            {
                if (timerSpeicher == null)
                    timerSpeicher = new Timer(250);

                // Stop followed by Start restarts the 250 ms wait. Calls at 0, 100 and 200 ms
                // therefore produce one save at about 450 ms.
                timerSpeicher.Stop();
                timerSpeicher.Start();
            }
        }

        [JsonIgnore]
        private Timer timerSpeicher
        {
            // The Synchronized attribute locks on the instance for each get and set, so concurrent
            // callers do not interleave the handler swap.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return _timerSpeicher;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // The handler is detached from the old timer before replacing it, so a replaced
                // timer can no longer trigger saves.
                if (_timerSpeicher != null)
                    _timerSpeicher.Elapsed -= timerSpeicher_Elapsed;
                
                _timerSpeicher = value;
                
                if (_timerSpeicher != null)
                    _timerSpeicher.Elapsed += timerSpeicher_Elapsed;
            }
        }

        void timerSpeicher_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so each burst of changes saves once. Elapsed runs on a thread-pool
            // thread, so Speichern runs there too.
            timerSpeicher.Stop();
            Speichern();
        }

        public static DORRENIX_Auftrag Laden(string DORRENIXDatei)
        {
            // Reads the whole file into memory, then goes through the byte overload.
            return Laden(File.ReadAllBytes(DORRENIXDatei));
        }

        public static DORRENIX_Auftrag Laden(byte[] b)
        {
            return FromByte<DORRENIX_Auftrag>(ref b);
        }
        [DataMember]
        public DateTime? AuftragErledigtAm { get; set; }

        public bool IstErledigt()
        {
            // Only the presence of a completion date counts; its value is not checked.
            return AuftragErledigtAm.HasValue;
        }

        public void After_DeserializeObject()
        {
            // A null primary type skips everything below, including the labels, the timesheet
            // check and enabling auto-save.
            var primärAuftragsart = getPrimärAuftragsart();

            if (primärAuftragsart != null)
            {
                //2025-07: Feldbeschriftungen wird an DORRENIX_Auftrag_Stammdatenfelder, AuftragInfo1/2 & Empfänger (Auftragsinformation) weitergereicht

                if (primärAuftragsart.Feldbeschriftungen.Count > 0)
                {
                    //AuftragInfo1
                    AuftragInfo1.SetFeldbeschriftung(primärAuftragsart.Feldbeschriftungen[0]);

                    //AuftragInfo2
                    if (primärAuftragsart.Feldbeschriftungen.Count > 1) AuftragInfo2.SetFeldbeschriftung(primärAuftragsart.Feldbeschriftungen[1]);

                    //Stammdatenfelder
                    for (int i = 0; i <= Stammdatenfelder.Count - 1 && i + 2 < primärAuftragsart.Feldbeschriftungen.Count; i++)
                    {
                        // The labels are offset by two: with five labels, 0 and 1 go to
                        // AuftragInfo1 and AuftragInfo2, and 2 to 4 go to Stammdatenfelder 0 to 2.
                        // The loop stops at whichever list ends first.
                        Stammdatenfelder[i].SetFeldbeschriftung(primärAuftragsart.Feldbeschriftungen[i + 2]);
                    }
                }

                //Auftragsbeteiligte
                for (int i = 0; i <= Auftragsbeteiligte.Count - 1; i++)
                {
                    // Every participant must have at least four Felder, as Start creates them, or
                    // this throws.
                    Auftragsbeteiligte[i].Felder[0].SetFeldbeschriftung(new DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung("Zeichen"));
                    Auftragsbeteiligte[i].Felder[1].SetFeldbeschriftung(new DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung("Auftragsbestätigung"));
                    Auftragsbeteiligte[i].Felder[2].SetFeldbeschriftung(new DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung("Vermessungsantrag"));
                    Auftragsbeteiligte[i].Felder[3].SetFeldbeschriftung(new DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung("Vermessungsantrag erhalten"));
                }

                // The getter creates a timesheet when none was stored, so it is not null here and
                // gets this order as its owner.
                TIM_Stundenzettel.Auftrag = this;
                if (TIM_Stundenzettel != null)
                {
                    if (TIM_Stundenzettel.hatStartZeitUhrZeitDefiniert & TIM_Stundenzettel.Stunden == 0 & TIM_Stundenzettel.Minuten == 0)
                    {
                        TIM_Stundenzettel.BerechneDauerAusUhrzeiten();
                    }
                }

                // Auto-saving is only switched on here, after the labels are applied.
                AutomatischesSpeichernErlauben = true;
            }
        }
        
        public void Before_SerializeObject()
        {
            if (TIM_Stundenzettel != null)
            {
                //Wenn Zeiten angegeben sind und die Dauer noch auf 0 ist, dann rechnen wir die Dauer aus den Zeiten
                if (TIM_Stundenzettel.hatStartZeitUhrZeitDefiniert & TIM_Stundenzettel.Stunden == 0 & TIM_Stundenzettel.Minuten == 0)
                {
                    TIM_Stundenzettel.BerechneDauerAusUhrzeiten();
                }
            }
        }

        /// <summary>
        /// Liefert wahr, wenn der Auftrag eine Lage hat (für Anzeige im Bild der Fotos)
        /// </summary>
        /// <returns></returns>
        public bool HatLage()
        {
            return !string.IsNullOrWhiteSpace(GetLage());
        }
        /// <summary>
        /// Gibt die Lage des Objektes zurück, falls gsetzt (für Label in Fotos)
        /// </summary>
        /// <returns></returns>
        public string GetLage()
        {
            string lage = null;
            // The location is the value of the first master-data field, and null when there are
            // none. HatLage also treats a blank value as no location.
            var feld = Stammdatenfelder.FirstOrDefault();
            if (feld is object)
            {
                lage = feld.Wert;
            }

            return lage;
        }

        public string GetQrCodeAustausch()
        {
            // Copies five Stammdatenfelder, so at least five are required.
            var qr = new DORRENIX_QrCodeBuilder(DORRENIX_QrCodeBuilder.eDORRENIXVersion.Vollständig);

            qr.AufID = AufId;
            qr.Aufinfo1 = Stammdatenfelder[0].Wert;
            qr.Aufinfo2 = Stammdatenfelder[1].Wert;
            qr.Aufinfo3 = Stammdatenfelder[2].Wert;
            qr.Aufinfo4 = Stammdatenfelder[3].Wert;
            qr.Aufinfo5 = Stammdatenfelder[4].Wert;
            qr.AuftragsartenBezeichnung = AuftragsartenBezeichnung;
            qr.AuftragsnummerIntern = AuftragsnummerIntern;
            qr.LaufendeNrDerAuftragsnummer = LaufendeNrDerAuftragsnummer;
            qr.Koordinate = Koordinate;
            qr.ObjektInfo1 = AuftragInfo1.Wert;
            qr.ObjektInfo2 = AuftragInfo2.Wert;
            // VorlagenId is set to -1 and passed to the builder, which GetData then serializes.
            qr.VorlagenId = -1;

            return qr.GetData();
        }
    }
}
