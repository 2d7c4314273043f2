/*
 * Holds the program's settings as one object graph that is stored as the single file
 * Programmparameter.json in the database's file storage. Datenladen finds and deserializes that
 * file and returns null when it is absent. Speichern serializes the whole graph back, and logs and
 * returns false on any exception. Nested classes group rights, base settings with order types, TIM
 * settings and the GEORG users. The lookups for users, vehicles and materials search the lists of
 * the shared DATEN.Programmparameter instance, and the debug overrides act only while a debugger
 * is attached.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using IXRITRA.Funktionen.MVVM;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Serilog;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter
{
	[Serializable()]
	[DataContractAttribute]
	public class DORRENIX_Programmparameter : JsonDatenSpeicherung
	{
		[NonSerialized]
		internal static readonly ILogger log = Log.ForContext<DORRENIX_Programmparameter>();

		/// <summary>
		/// Backing store for JallaTiaServerExtern; the getter returns it only when no debug
		/// override applies.
		/// </summary>
		private bool _JallaTiaServerExtern;

		[DataMember]
		public Version GEORGVersion { get; set; }

		/// <summary>
		/// Netz parameter
		/// </summary>
		[DataMember]
		public string JallaTiaServer
		{
			get
			{
				return _jallaTiaServer;
			}
			set
			{
				_jallaTiaServer = value;
			}
		}

		[DataMember]
		public bool JallaTiaServerExtern
		{
			get
			{
				// The debug override applies only while a debugger is attached and
				// DebugForceJallaTiaServerExtern is set. Otherwise the stored value is
				// returned.
				if(Debugger.IsAttached)
				{
					if (DEBUG.DebugForceJallaTiaServerExtern != null)
						return (bool)DEBUG.DebugForceJallaTiaServerExtern;
				}
				return _JallaTiaServerExtern;
			}
			set
			{
				_JallaTiaServerExtern = value;
			}
		}

		/// <summary>
		/// Allgemeine Parameter
		/// </summary>
		[DataMember]
		public int MaxAufträgeImFilter { get; set; } = 500;

		/// <summary>
		/// RechteParameter
		/// </summary>
		[DataMember]
		public DORRENIX_Programmparameter_Rechte Rechte { get; set; } = new DORRENIX_Programmparameter_Rechte();

		/// <summary>
		/// Grundeinstellungen
		/// </summary>
		[DataMember]
		public DORRENIX_Programmparameter_Grundeinstellungen Grundeinstellungen { get; set; } = new DORRENIX_Programmparameter_Grundeinstellungen();

		/// <summary>
		/// TIM-Einstellungen
		/// </summary>
		[DataMember]
		public DORRENIX_Programmparameter_TIM_Einstellungen TIM { get; set; } = new DORRENIX_Programmparameter_TIM_Einstellungen();

		/// <summary>
		/// GEORG online benutzer
		/// </summary> 
		[DataMember]
		public List<DORRENIX_Programmparameter_GEORG_Benutzer> GEORGBenutzer { get; set; } = new List<DORRENIX_Programmparameter_GEORG_Benutzer>();

		/// <summary>
		/// Private temporaäre Objekte
		/// </summary>
		[JsonIgnore]
		public DORRENIX_DEBUG_Parameter DEBUG { get; set; } = new DORRENIX_DEBUG_Parameter();

		[DataMember]
		public string GEORGRücktransportAdresse { get; set; } = "";   // Rückmeldung an das SERVER System, welche Adresse der Mobil-Client hat
		[DataMember]
		public string GeorgOnlineUserToken { get; set; } = "";        // Sicherheitsschlüssel mit dem der Server die verbindung vom MobilClient akzeptiert
		/// <summary>
		/// Backing field of JallaTiaServer; it carries no DataMember itself, so it is persisted
		/// only through the property.
		/// </summary>
		private string _jallaTiaServer = "";
		/// <summary>
		/// Datenladen matches this name with a leading slash, as "/Programmparameter.json" in the
		/// storage root.
		/// </summary>
		public const string Dateiname = "Programmparameter.json";
		[DataMember]
		public string GeorgBenutzername { get; set; } = ""; // aktueller Benutzer
		[DataMember]
		public string GeorgEchtername { get; set; } = ""; // aktueller Benutzer

		[DataMember]
		public DORRENIX_Lizenzinformationen Lizenz { get; set; } = new DORRENIX_Lizenzinformationen();

		/// <summary>
		/// Gibt den aktuellen Benutzer anhand der eingestellten parameter zurück.
		/// </summary>
		[JsonIgnore]
		public DORRENIX_Programmparameter_GEORG_Benutzer AktuellerBenutzer
		{
			get
			{
				// Searches the user list of DATEN.Programmparameter by Login, which need not be
				// this instance's own GEORGBenutzer list.
				var Result = DORRENIX_Programmparameter_GEORG_Benutzer.LoadByPrimärschlüssel(GeorgBenutzername);
				// When no user matches, a transient user is built from the stored login and real
				// name with ID 0; it is not added to GEORGBenutzer, so each read creates a new
				// object.
				if (Result is null)
					Result = new DORRENIX_Programmparameter_GEORG_Benutzer() { Echtername = GeorgEchtername, Login = GeorgBenutzername, ID = 0 };
				return Result;
			}
		}
		public bool Speichern()
		{
			try
			{
				// The whole object, nested settings included, is turned into bytes by AsByte and
				// written under Dateiname; any failure in either step lands in the catch.
				DATEN.Datenbank.FileStorage.Upload(Dateiname, JsonDatenSpeicherung.AsByte(this));
				return true;
			}
			catch (Exception ex)
			{
				log.Error(ex, "Fehler speichern DORRENIX_Programmparameter");
				return false;
			}
		}

		public static DORRENIX_Programmparameter Datenladen()
		{

			// Lists the root of the file storage and compares FullName exactly with "/" plus
			// Dateiname; FirstOrDefault gives null when no file matches.
			var Dat = DATEN.Datenbank.FileStorage.GetFiles("").Where(x => x.FullName == ("/" + Dateiname)).FirstOrDefault();
			if (Dat is not null)
			{
				var bytes = Dat.ToArray();
				return JsonDatenSpeicherung.FromByte<DORRENIX_Programmparameter>(ref bytes);
			}
			// A missing file gives null rather than a default object, so callers must handle null.
			return null;
		}
	}



	[Serializable()]
	[DataContractAttribute]
	public class DORRENIX_Programmparameter_Rechte
	{
		[DataMember]
		public bool RechnungsInformationenAnzeigen { get; set; } // Als Schalter kann ich DokEx raushaun.
		/// <summary>
		/// Computed from the flag and not stored: 1 when it is true, 2 otherwise.
		/// </summary>
		public int RechnungsInformationenAnzeigeDokExSpan => RechnungsInformationenAnzeigen == true ? 1 : 2; // Er sorgt im Aufbau dafür, dass der Tab stimmt.
	}

	[Serializable()]
	[DataContractAttribute]
	public class DORRENIX_Lizenzinformationen
	{
		[DataMember]
		public string Lizenznehmer { get; set; }
		[DataMember]
		public string LizenzID { get; set; }
		
	}
	
	[Serializable()]
	[DataContractAttribute]
	public class DORRENIX_Programmparameter_Grundeinstellungen
	{
		[DataMember]
		public List<DORRENIX_Programmparameter_Auftragsart> Auftragsarten { get; set; } = new List<DORRENIX_Programmparameter_Auftragsart>();

		[DataMember]
		public DORRENIX_Programmparameter_Grundeinstellungen_Auftragsnummerierung Auftragsnummerierung { get; set; } = new DORRENIX_Programmparameter_Grundeinstellungen_Auftragsnummerierung();

		[DataMember]
		public Koordinate Bürokoordinate { get; set; }

		[DataMember]
		public string BüroKoordinateSuchbegriff { get; set; }
	}

	[Serializable()]
	[DataContractAttribute]
	public class DORRENIX_Programmparameter_Grundeinstellungen_Auftragsnummerierung
	{
		[DataMember]
		public int AuftragsnummernJahrLänge { get; set; }
	} // ENDE DORRENIX_Programmparameter_Grundeinstellungen_Auftragsnummerierung

	/// <summary>
	/// Debug switches live only in memory; this class has no DataContract attributes.
	/// </summary>
	public class DORRENIX_DEBUG_Parameter
	{
		/// <summary>
		/// null means no override; true or false replaces the stored JallaTiaServerExtern value,
		/// but only while a debugger is attached.
		/// </summary>
		public bool? DebugForceJallaTiaServerExtern { get; set; }

		private bool _DebugAuftragsKoordinatenVorExportLeeren = false;
		public bool DebugForceAuftragsKoordinateNachladen
		{
			get
			{
				// Without a debugger this reads false whatever was set, so the flag has no effect
				// in a normal run.
				return Debugger.IsAttached && _DebugAuftragsKoordinatenVorExportLeeren;
			}
			set
			{
				_DebugAuftragsKoordinatenVorExportLeeren = value;
			}
		}
	}

	[Serializable()]
	[DataContractAttribute]
	public class DORRENIX_Programmparameter_Auftragsart : iDORRENIXPrimärschlüssel
	{
		[DataMember]
		public string Bezeichnung { get; set; } = "";

		[DataMember]
		public string HexColor { get; set; } = "#00000000";

		public System.Drawing.Color GetColor()
		{
			// -1 marks a component that was not parsed; parsing stops at the first Substring or
			// Convert call that throws, and the empty catch swallows it.
			int[] farbwert = new int[] { -1, -1, -1, -1 };
			string hex = HexColor;
			if (hex.StartsWith("#")) hex = hex.Remove(0, 1);
			try
			{
				farbwert[0] = Convert.ToInt32(hex.Substring(0, 2), 16);
				farbwert[1] = Convert.ToInt32(hex.Substring(2, 2), 16);
				farbwert[2] = Convert.ToInt32(hex.Substring(4, 2), 16);
				farbwert[3] = Convert.ToInt32(hex.Substring(6, 2), 16);
			}
			catch (Exception)
			{ }

			// Six hex digits make only the fourth Substring fail, so the values shift into R, G
			// and B with full alpha: "#FF8000" parses to 255,128,0,-1 and becomes A255 R255 G128
			// B0. Eight digits are read as AARRGGBB, so the default "#00000000" is fully
			// transparent black.
			if (farbwert[3] == -1)
			{
				// wandel Farbe RGB in ARGB
				farbwert[3] = farbwert[2];
				farbwert[2] = farbwert[1];
				farbwert[1] = farbwert[0];
				farbwert[0] = 255;  // alpha = 255;
			}

			// Fewer than six valid digits leave -1 in a colour channel even after the shift, and
			// Color.FromArgb rejects that with an ArgumentException.
			return System.Drawing.Color.FromArgb(farbwert[0], farbwert[1], farbwert[2], farbwert[3]);
		}

		public void SetColor(System.Drawing.Color color)
		{
			// Always writes eight digits with alpha first, so GetColor reads a value written here
			// back through its ARGB branch.
			HexColor = "#" + color.A.ToString("X2") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
		}

		/// <summary>
		/// System-Farbindikator
		/// </summary>
		public System.Drawing.Color Farbe
		{
			get
			{
				return GetColor();
			}
		}

		/// <summary>
		/// System-Farbindikator für die WPF in KALENDER
		/// </summary>
		public System.Drawing.Color FarbeMitAlphaAnpassung
		{
			get
			{
				var FarbeIn = GetColor();
				// Keeps R, G and B of the stored colour and replaces its alpha with
				// Konstanten.AuftragsartAlpha.
				return System.Drawing.Color.FromArgb(Konstanten.AuftragsartAlpha, FarbeIn.R, FarbeIn.G, FarbeIn.B);
			}
		}

		/// <summary>
		/// System-Farbindikator für die WPF in KALENDER
		/// </summary>
		public System.Drawing.Color WPFFarbe
		{
			get
			{
				var FarbeIn = Farbe;
				// Gives the same result as FarbeMitAlphaAnpassung, only read through Farbe.
				return System.Drawing.Color.FromArgb(Konstanten.AuftragsartAlpha, FarbeIn.R, FarbeIn.G, FarbeIn.B);
			}
		}

		[DataMember]
		public List<DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung> Feldbeschriftungen { get; set; } = new List<DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung>();

		public DORRENIX_Programmparameter_Auftragsart()
		{
		}

		public DORRENIX_Programmparameter_Auftragsart(string Bez, string Farbe)
		{
			Bezeichnung = Bez;
			// Color.FromName yields all components zero for an unknown name, so SetColor then
			// stores "#00000000".
			SetColor(System.Drawing.Color.FromName(Farbe));
		}

		public DORRENIX_Programmparameter_Auftragsart(string Bez, System.Drawing.Color Farbe)
		{
			Bezeichnung = Bez;
			SetColor(Farbe);
		}

		/// <summary>
		/// HexColor keeps its default of transparent black.
		/// </summary>
		public DORRENIX_Programmparameter_Auftragsart(string Bez)
		{
			Bezeichnung = Bez;
		}

		public override string ToString()
		{
			return Bezeichnung;
		}

		public DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung Feldbeschriftung1
		{
			get
			{
				// With no entries, a fresh default label (visible, empty name) is returned; edits
				// to it are not kept in Feldbeschriftungen.
				if (Feldbeschriftungen.Any())
				{
					return Feldbeschriftungen[0];
				}
				else
				{
					return new DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung();
				}
			}
		}

		public DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung Feldbeschriftung2
		{
			get
			{
				// Needs at least two entries; otherwise it returns the same kind of fresh,
				// unlinked default.
				if (Feldbeschriftungen.Count > 1)
				{
					return Feldbeschriftungen[1];
				}
				else
				{
					return new DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung();
				}
			}
		}

		/// <summary>
		/// Order types are keyed by their display name Bezeichnung.
		/// </summary>
		public string Primärschlüssel => Bezeichnung;
	}

	[Serializable()]
	[DataContractAttribute]
	public class DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung : gsBindableBase
	{
		public DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung()
		{
			Visible = true;
			Bezeichnung = string.Empty;
		}

		public DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung(string Bezeichnung, string Auswahl)
		{
			this.Bezeichnung = Bezeichnung;
			// Splits on '|' and drops empty parts, so "Ja||Nein|" adds "Ja" and "Nein" and "" adds
			// nothing; a null Auswahl would throw here.
			DropDownFelder.AddRange(Auswahl.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList());
			Visible = true;
		}

		public DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung(string Bezeichnung) : this(Bezeichnung, "")
		{
		}

		private string _Bezeichnung;

		[DataMember]
		public string Bezeichnung
		{
			get
			{
				return _Bezeichnung;
			}

			set
			{
				SetProperty(ref _Bezeichnung, value);
			}
		}

		[DataMember]
		public List<string> DropDownFelder { get; set; } = new List<string>();

		[DataMember]
		public bool Visible { get; set; } = true;
	} // ENDE DORRENIX_Auftragsart_Feldbeschriftung

	[DataContractAttribute]
	public class DORRENIX_Programmparameter_GEORG_Benutzer : iDORRENIXPrimärschlüssel
	{
		public string Primärschlüssel => Login;

		[DataMember]
		public bool Administrator { get; set; }  // Administrator hat alle rechen im P7 und Mobil

		/// <summary>
		/// Compares Login with "Chef" exactly and case-sensitively, so a login "chef" needs the
		/// Administrator flag.
		/// </summary>
		public bool IstChefOrAdmin() => Login == "Chef" || Administrator;

		[DataMember]
		public string Login { get; set; } // Anmeldename
		[DataMember]
		public string Echtername { get; set; } // aktueller Benutzer

		[DataMember]
		public int ID { get; set; } // ID vom Benutzer

		public DORRENIX_Programmparameter_GEORG_Benutzer()
		{
		}

		public static DORRENIX_Programmparameter_GEORG_Benutzer LoadByPrimärschlüssel(string Schlüssel)
		{
			// A null key and a null Login both count as "", so they match each other. A missing
			// user gives null, as in the ID overload.
			var Result = DATEN.Programmparameter.GEORGBenutzer.Where(x => (x.Primärschlüssel ?? "") == (Schlüssel ?? "")).FirstOrDefault();
			if (Result == null)
			{
				return null;
			}

			return Result;
		}

		public static DORRENIX_Programmparameter_GEORG_Benutzer LoadByPrimärschlüssel(int ID)
		{
			// With duplicate IDs, the first user in list order wins; the fallback user from
			// AktuellerBenutzer has ID 0 but is not in this list.
			var Result = DATEN.Programmparameter.GEORGBenutzer.Where(x => x.ID == ID).FirstOrDefault();

			if (Result == null)
			{
				return null;
			}

			return Result;
		}


		public override string ToString() => Echtername;
	}

	[Serializable()]
	[DataContractAttribute]
	public class DORRENIX_Programmparameter_TIM_Einstellungen
	{
		[DataMember]
		public List<DORRENIX_Programmparameter_TIM_Einstellungen_Tätigkeit> TIMTätigkeiten { get; set; } = new List<DORRENIX_Programmparameter_TIM_Einstellungen_Tätigkeit>();
		[DataMember]
		public DORRENIX_Programmparameter_TIM_Einstellungen_PseudoAuftragsNr TIM_Pseudoaufträge { get; set; } = new DORRENIX_Programmparameter_TIM_Einstellungen_PseudoAuftragsNr();
		[DataMember]
		public List<DORRENIX_Programmparameter_TIM_Einstellungen_Fahrzeug> TIM_Fahrzeuge { get; set; } = new List<DORRENIX_Programmparameter_TIM_Einstellungen_Fahrzeug>();
		[DataMember]
		public List<DORRENIX_Programmparameter_TIM_Einstellungen_MitarbeiterSchablonen> TIM_Mitarbeiter_Schablonen { get; set; } = new List<DORRENIX_Programmparameter_TIM_Einstellungen_MitarbeiterSchablonen>();
		[DataMember]
		public List<DORRENIX_Programmparameter_TIM_Einstellungen_Material> TIM_Materialien { get; set; } = new List<DORRENIX_Programmparameter_TIM_Einstellungen_Material>();

		

		/// <summary>
		/// Each of these three filters runs anew on every access and returns a new list; Art is
		/// compared exactly, so an activity with any other code appears in none of them.
		/// </summary>
		public List<DORRENIX_Programmparameter_TIM_Einstellungen_Tätigkeit> TIM_AußendienstTätigkeiten => TIMTätigkeiten.Where(x => x.Art == "A").ToList();
		public List<DORRENIX_Programmparameter_TIM_Einstellungen_Tätigkeit> TIM_InnendienstTätigkeiten => TIMTätigkeiten.Where(x => x.Art == "I").ToList();
		public List<DORRENIX_Programmparameter_TIM_Einstellungen_Tätigkeit> TIM_OrganisationsTätigkeiten => TIMTätigkeiten.Where(x => x.Art == "O").ToList();

		public List<string> GetTimTätigkeiten(bool Außendienst, bool Innendienst, bool Organisation)
		{
			List<DORRENIX_Programmparameter_TIM_Einstellungen_Tätigkeit> Elemente = new List<DORRENIX_Programmparameter_TIM_Einstellungen_Tätigkeit>();
			if (Außendienst) Elemente.AddRange(TIM_AußendienstTätigkeiten);
			if (Innendienst) Elemente.AddRange(TIM_InnendienstTätigkeiten);
			if (Organisation) Elemente.AddRange(TIM_OrganisationsTätigkeiten);

			// Groups are appended in A, I, O order, and Distinct keeps the first of equal names:
			// "Montage" listed under both A and O appears once, at its A position.
			return Elemente.Select(x => x.Bezeichnung).Distinct().ToList();
		}
	}

	[DataContractAttribute]
	public class DORRENIX_Programmparameter_TIM_Einstellungen_Fahrzeug : iDORRENIXPrimärschlüssel
	{
		[DataMember]
		public int Sortierung { get; set; } = -1;
		[DataMember]
		public string Bemerkung { get; set; }
		[DataMember]
		public string Kennzeichen { get; set; }

		public string Primärschlüssel => Kennzeichen;

		public static DORRENIX_Programmparameter_TIM_Einstellungen_Fahrzeug LoadByPrimärschlüssel(string Schlüssel)
		{

			// A null key and a null Kennzeichen both compare as "". Unlike the user lookup, a
			// missing vehicle throws KeyNotFoundException, so callers need the key to exist.
			var Result = DATEN.Programmparameter.TIM.TIM_Fahrzeuge.Where(x => (x.Primärschlüssel ?? "") == (Schlüssel ?? "")).FirstOrDefault();
			if (Result == null)
			{
				throw new KeyNotFoundException("Es wurde kein Fahrzeug mit dem Schlüssel " + Schlüssel + " gefunden");
			}

			return Result;
		}
		public override string ToString()
		{
			// Falls back to Bemerkung and then to "unbekannt" whenever the earlier text is null or
			// whitespace.
			if (!string.IsNullOrWhiteSpace(Kennzeichen)) return Kennzeichen;
			if (!string.IsNullOrWhiteSpace(Bemerkung)) return Bemerkung;

			return "unbekannt";
		}
	}



	[DataContractAttribute]
	public class DORRENIX_Programmparameter_TIM_Einstellungen_Material : iDORRENIXPrimärschlüssel
	{
		[DataMember]
		public string BezeichnungSingular { get; set; }
		[DataMember]
		public string BezeichnungPlural { get; set; }
		[DataMember]
		public int Sortierung { get; set; }

		public override string ToString()
		{
			return BezeichnungSingular;
		}

		public string Primärschlüssel => BezeichnungSingular;


		public static DORRENIX_Programmparameter_TIM_Einstellungen_Material LoadByPrimärschlüssel(string Schlüssel)
		{
			// Keyed by the singular name, with null compared as ""; no match throws
			// KeyNotFoundException.
			var Result = DATEN.Programmparameter.TIM.TIM_Materialien.Where(x => (x.Primärschlüssel ?? "") == (Schlüssel ?? "")).FirstOrDefault();
			if (Result == null)
			{
				throw new KeyNotFoundException("Es konnte kein Material mit dem Schlüssel " + Schlüssel + " gefunden werden");
			}
			return Result;
		}
	}
}
