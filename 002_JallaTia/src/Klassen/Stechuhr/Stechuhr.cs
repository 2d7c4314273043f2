/*
 * Keeps one day's time line of day start and end, order and pause entries in a shared observable
 * list, mirrors it into a LiteDB collection, and derives working, travel and per-order times from
 * it. It also offers the actions that fit the current last entry and splits the day's driven
 * kilometres across the orders used. Ersteinrichtung must run first, because it binds
 * _liteCollection and migrates an old JSON file; Laden then fills the list from the database. Each
 * change to an entry's start, stop or activity, and each action, rewrites the whole stored
 * collection through Speichern under one lock. AktionStartenAsync runs the texts that
 * GetMöglicheAktionen offers, so both must use the same strings.
 */
using JallaTia.CompilerErweiterung;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;

using JallaTia.Forms;
using GsActionSheet = JallaTia.Forms.GsActionSheet;
using JallaTia.Klassen.Routenplaner;
using IXRITRA.Logging;
using IXRITRA.XF;
using IXRITRA.XF.Forms.Progress;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JallaTia.Klassen.Stechuhr
{
	/// <summary>
	/// Bindable so that ZuverteilendeKM raises change notifications through SetProperty.
	/// </summary>
	public class Stechuhr : IXRITRA.Funktionen.MVVM.gsBindableBase
	{
		/// <summary>
		/// Action texts are shown in the action sheet and matched exactly in AktionStartenAsync, so
		/// changing one changes both the offered item and the branch it runs.
		/// </summary>
		public const string constTagStart = "Außendienst starten";
		public const string constTagStoppen = "Außendienst stoppen";
		public const string constPauseStart = "Pause starten";
		public const string constPauseStoppen = "Pause beenden";
		public const string constAuftragScannenUndÖffen = "Neuen Auftrag starten";
		public const string constNavigationStarten = "Navigation starten";
		public const string constNavigationStartenBüro = "Navigation nach Hause starten";
		/// <summary>
		/// Entry texts: Start and Ende mark the day entries, and HatAktiveEinträge, GPSStoppen and
		/// Laden compare against them.
		/// </summary>
		public const string constStartBezeichnung = "Start";
		public const string constEndeBezeichnung = "Ende";
		public const string constPause = "Pause";

		private ILogger log { get; } = IXRITRA.Logging.SerilogExtension.Logger.ForContext<Stechuhr>();

		/// <summary>
		/// This is the shared instance; all state below belongs to each object, but LockSpeichern
		/// is static, so saves from any instance wait for each other.
		/// </summary>
		public static Stechuhr Instanz = new Stechuhr();

		/// <summary>
		/// This stays null until DatenbankVerbinden runs, and Speichern, Laden and the migration
		/// dereference it.
		/// </summary>
		private LiteDB.ILiteCollection<ZeitstrahlItem> _liteCollection = null;

		/// <summary>
		/// The time line has the day start first, then orders and pauses, and the day end last;
		/// many members read First() and Last() and rely on this order.
		/// </summary>
		public ObservableCollection<ZeitstrahlItem> StechuhrEinträge { get; } = new ObservableCollection<ZeitstrahlItem>();
		/// <summary>
		/// Maps a visible order number to kilometres; BerechneGefahreneKilometerAsync fills it and
		/// the interim save and restore methods copy it.
		/// </summary>
		public Dictionary<string, int> dictVerteilteKM = new Dictionary<string, int>();

		/// <summary>
		/// Holds the order entry that was stopped when a pause started; ending the pause adds a new
		/// entry for that order and clears this field.
		/// </summary>
		private ZeitstrahlItem _AuftragAutomatischWiederStarten = null;

		private static object LockSpeichern = new object();

		public Stechuhr()
		{
			StechuhrEinträge.CollectionChanged += StechuhrEinträge_CollectionChanged;
		}

		/// <summary>
		/// Only Add actions hook items; removing the handler first means an item that is added
		/// again is still subscribed only once.
		/// </summary>
		private void StechuhrEinträge_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			log.Information("StechuhrEinträge_CollectionChanged {0}", e.Action.ToString());
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (ZeitstrahlItem itm in e.NewItems)
				{
					itm.PropertyChanged -= Itm_PropertyChanged;
					itm.PropertyChanged += Itm_PropertyChanged;
				}
			}
		}

		/// <summary>
		/// Saves on every change to start, stop or activity, so such edits are stored at once;
		/// other properties are written only by the next save.
		/// </summary>
		private void Itm_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ZeitstrahlItem.StartZeit) ||
				e.PropertyName == nameof(ZeitstrahlItem.StopZeit) ||
				e.PropertyName == nameof(ZeitstrahlItem.TIM_Tätigkeit))
			{
				Speichern();
			}
		}

		/// <summary>
		/// Reads the older JSON store once and replaces the database content with its items; if
		/// parsing fails the collection is emptied instead, and the file is deleted either way, so
		/// the migration never runs twice.
		/// </summary>
		private void StechuhrJsonMigrieren(string Verzeichnis)
		{
			string pfad = System.IO.Path.Combine(Verzeichnis, "Stechuhr.json");
			if (System.IO.File.Exists(pfad))
			{
				//json datenbank laden
				byte[] byt = Encoding.UTF8.GetBytes(System.IO.File.ReadAllText(pfad));

				try
				{
					List<ZeitstrahlItem> StechuhreinträgeJsonMigration = JallaTia.Data.Datenhaltung.JsonDB.JsonDatenSpeicherung.FromByte<List<ZeitstrahlItem>>(ref byt);

					_liteCollection.DeleteAll();
					_liteCollection.InsertBulk(StechuhreinträgeJsonMigration);
				}
				catch (Exception ex)
				{
					log.Error(ex);
					_liteCollection.DeleteAll();
				}
				System.IO.File.Delete(pfad);
			}
		}

		/// <summary>
		/// Binds to the shared database's collection for ZeitstrahlItem; every method that reads or
		/// writes storage needs this call first.
		/// </summary>
		public void DatenbankVerbinden()
		{
			_liteCollection = DATEN.Datenbank.GetCollection<ZeitstrahlItem>();
		}

		/// <summary>
		/// Connecting comes before the migration because the migration writes into the collection.
		/// </summary>
		public void Ersteinrichtung(string Verzeichnis)
		{
			log.TraceStart();

			DatenbankVerbinden();
			StechuhrJsonMigrieren(Verzeichnis);

			log.TraceStop();
		}

		/// <summary>
		/// With tracking enabled, the tracker stops only when the list is empty or the last entry
		/// is the day end, so an open day keeps tracking; with tracking disabled it always stops.
		/// Errors are logged and swallowed.
		/// </summary>
		public void GPSStoppen()
		{
			try
			{
				if (Einstellungen.GPSTrackerVerwenden)
				{
					if (StechuhrEinträge == null || !StechuhrEinträge.Any())
					{
						KonstantenUndFunktionen.GPSTrackerStoppen();
					}
					else if (StechuhrEinträge.Any() && StechuhrEinträge.Last().Text == constEndeBezeichnung)
					{
						KonstantenUndFunktionen.GPSTrackerStoppen();
					}
				}
				else
				{
					KonstantenUndFunktionen.GPSTrackerStoppen();
				}
			}
			catch (Exception ex)
			{
				log.Error(ex, nameof(GPSStoppen));
			}
		}

		/// <summary>
		/// True for an empty list and for any list whose last entry is not the day end, so a fresh
		/// day also counts as active.
		/// </summary>
		public bool HatAktiveEinträge()
		{
			if (StechuhrEinträge.Count == 0 || StechuhrEinträge.Last().Text != constEndeBezeichnung)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes the entries as bytes into the Papierkorb folder under the data path, named
		/// Stechuhr plus a yyyy-MM-dd HH.mm.ss timestamp, so every call makes a new file; the list
		/// itself is not changed.
		/// </summary>
		public void InDenPapierkorbSpeichern()
		{
			log.Information("InDenPapierkorbKopieren");
			string papierkorbPfad = System.IO.Path.Combine(DATEN.Datenpfad, "Papierkorb", "Stechuhr" + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"));
			log.Debug("papierkorbPfad " + papierkorbPfad);
			System.IO.File.WriteAllBytes(papierkorbPfad, JallaTia.Data.Datenhaltung.JsonDB.JsonDatenSpeicherung.AsByte(StechuhrEinträge));
		}

		/// <summary>
		/// Clear raises no per-item events, so the explicit save is what empties the database.
		/// </summary>
		public void Reset()
		{
			log.Information("Stechuhr Reset");

			StechuhrEinträge.Clear();
			Speichern();
		}

		/// <summary>
		/// Replaces the whole stored collection by deleting everything and bulk-inserting the
		/// current list; an empty list leaves the store empty.
		/// </summary>
		public void Speichern()
		{
			lock (LockSpeichern)
			{
				_liteCollection.DeleteAll();
				log.Debug("Anzahl Einträge: {0}", StechuhrEinträge.Count());

				_liteCollection.InsertBulk(StechuhrEinträge.ToList());
			}
		}

		/// <summary>
		/// True when the first entry is an order, meaning work began without a day start entry.
		/// </summary>
		public bool OhneTagesStart
		{
			get
			{
				if (StechuhrEinträge.Any() && StechuhrEinträge.First().Typ == ZeitstrahlItem.eTyp.Auftrag)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns zero when the list is empty or does not begin with a day entry.
		/// </summary>
		public TimeSpan Start
		{
			get
			{
				ZeitstrahlItem StartEintrag = StechuhrEinträge.FirstOrDefault();
				if (StartEintrag != null && StartEintrag.Typ == ZeitstrahlItem.eTyp.TagesStartStop)
				{
					return StartEintrag.StartZeit;
				}
				return TimeSpan.Zero;
			}
		}

		/// <summary>
		/// Needs more than one entry, so a lone day start yields zero; GetMöglicheAktionen treats
		/// zero as a day that is still open.
		/// </summary>
		public TimeSpan Ende
		{
			get
			{
				ZeitstrahlItem EndeEintrag = StechuhrEinträge.LastOrDefault();
				if (EndeEintrag != null && StechuhrEinträge.Count > 1 && EndeEintrag.Typ == ZeitstrahlItem.eTyp.TagesStartStop)
				{
					return EndeEintrag.StopZeit;
				}
				return TimeSpan.Zero;
			}
		}

		/// <summary>
		/// Seconds are dropped before subtracting; for example, a start of 07:45:50 and an end of
		/// 16:10:05 give 8:25.
		/// </summary>
		public TimeSpan BerechneArbeitsZeitMitFahrzeit()
		{
			return new TimeSpan(Ende.Hours, Ende.Minutes, 0).Subtract(new TimeSpan(Start.Hours, Start.Minutes, 0));
		}

		/// <summary>
		/// Travel time is the day span minus all order and pause spans, each taken to whole
		/// minutes. For example, a day from 8:00 to 16:00 with orders from 9:00 to 11:00 and 12:00
		/// to 15:00 and a 30-minute pause gives 8:00 minus 5:30, which is 2:30. Without a leading
		/// day entry the result is zero.
		/// </summary>
		public TimeSpan BerechneFahrzeit()
		{
			if (StechuhrEinträge.Any() && StechuhrEinträge.First().Typ == ZeitstrahlItem.eTyp.TagesStartStop)
			{
				TimeSpan ArbeitsZeitMitFahrzeit = BerechneArbeitsZeitMitFahrzeit();
				TimeSpan ArbeitsZeitOhneFahrzeit = new TimeSpan();

				foreach (var ze in StechuhrEinträge)
				{
					switch (ze.Typ)
					{
						case ZeitstrahlItem.eTyp.Auftrag:
						case ZeitstrahlItem.eTyp.Pause:
							ArbeitsZeitOhneFahrzeit += new TimeSpan(ze.StopZeit.Hours, ze.StopZeit.Minutes, 0) - new TimeSpan(ze.StartZeit.Hours, ze.StartZeit.Minutes, 0);
							break;
					}
				}
				return ArbeitsZeitMitFahrzeit - ArbeitsZeitOhneFahrzeit;
			}

			return new TimeSpan(0);
		}

		/// <summary>
		/// Sums stop minus start for every finished entry with this internal number, whatever its
		/// type; entries still running (stop zero) are skipped.
		/// </summary>
		public TimeSpan GetAuftragsDauer(string AuftragsnummerIntern)
		{
			TimeSpan AuftragsDauer = new TimeSpan();

			foreach (ZeitstrahlItem item in StechuhrEinträge.Where(x => x.AuftragsnummerIntern == AuftragsnummerIntern && x.StopZeit > TimeSpan.Zero))
			{
				AuftragsDauer += item.StopZeit - item.StartZeit;
			}
			return AuftragsDauer;
		}

		/// <summary>
		/// Returns the order entries in time line order, including repeats of the same order.
		/// </summary>
		public List<ZeitstrahlItem> GetAuftragsZeitstrahlItems()
		{
			List<ZeitstrahlItem> zeitstrahlItems = new List<ZeitstrahlItem>();

			foreach (var ze in StechuhrEinträge)
			{
				if(ze.Typ == ZeitstrahlItem.eTyp.Auftrag)
				{
					zeitstrahlItems.Add(ze);
				}
			}

			return zeitstrahlItems;
		}

		/// <summary>
		/// Collects one order per internal number; entries whose order can no longer be found are
		/// skipped.
		/// </summary>
		public List<DORRENIX_Auftrag> GetVerwendeteAufträge()
		{
			log.TraceStart();

			Dictionary<string, DORRENIX_Auftrag> Aufträge = new Dictionary<string, DORRENIX_Auftrag>();

			foreach (var ze in StechuhrEinträge)
			{
				if (ze.Typ == ZeitstrahlItem.eTyp.Auftrag)
				{
					DORRENIX_Auftrag a = ze.GetAuftrag();

					if (a != null && !Aufträge.ContainsKey(a.AuftragsnummerIntern))
					{
						Aufträge.Add(a.AuftragsnummerIntern, a);
					}
				}
			}

			return Aufträge.Values.ToList();
		}

		/// <summary>
		/// When entries are already in memory they are only re-sorted and updated; the database is
		/// read only for an empty list.
		/// </summary>
		public void Laden()
		{
			if (StechuhrEinträge != null && StechuhrEinträge.Any())
			{
				List<ZeitstrahlItem> StechuhrItems = StechuhrEinträge.OrderBy(x => x.ZeitZumSortieren()).ToList();
				// Clearing and re-adding raises Add events, so every item gets its property hook
				// again.
				StechuhrEinträge.Clear();
				foreach (var eintrag in StechuhrItems)
				{
					eintrag.Update();//weil der gesamttext erst nach dem laden auf die einträge zugreifen kann
					StechuhrEinträge.Add(eintrag);
				}
			}
			else
			{
				try
				{
					StechuhrEinträge.Clear();
					// The database content is read sorted by ZeitZumSortieren, so entries come in
					// time order.
					foreach (ZeitstrahlItem itm in _liteCollection.FindAll().OrderBy(x => x.ZeitZumSortieren()))
					{
						if (itm.Typ == ZeitstrahlItem.eTyp.Auftrag && itm.GetAuftrag() == null)
						{
							// Der Auftrag gibt es nicht mehr
							try
							{
								// The recreated order gets the entry's internal number and the
								// first configured order type, or null when no type exists.
								DORRENIX_Auftrag a = new DORRENIX_Auftrag(itm.AuftragsnummerIntern, DATEN.Programmparameter.Grundeinstellungen.Auftragsarten.FirstOrDefault());
								a.Speichern();
								DATEN.alleAufträge.Add(a);
							}
							catch (Exception ex)
							{
								// der Eintrag bleibt, sonst löscht das nächste Speichern ihn
								log.Error(ex, "Auftrag wiederherstellen");
							}
						}

						// A day start entry goes to the front whatever its sort key, because
						// Start, Ende and other members read the first entry.
						if (itm.Typ == ZeitstrahlItem.eTyp.TagesStartStop && itm.Text == constStartBezeichnung)
							StechuhrEinträge.Insert(0, itm);
						else
							StechuhrEinträge.Add(itm);
					}
				}
				catch (Exception ex)
				{
					// Load errors are only logged, and entries added before the failure stay in
					// the list.
					log.Error(ex, "Stechuhreinträge laden");
				}
			}
		}

		/// <summary>
		/// Renames the matching order entries: all of them, or only the one at
		/// index_zeitstrahlItem. With alleAufträgeÄndern false and index -1 nothing is renamed, but
		/// the list is still saved. The closing Speichern persists the number, text and
		/// description, which the property hook does not cover.
		/// </summary>
		public void AuftragsnummerÄndern(string AlteAuftragsNummerIntern, DORRENIX_Auftrag NeuerAuftrag, bool alleAufträgeÄndern = true, int index_zeitstrahlItem = -1)
		{
			void EintragUmbenennen(ZeitstrahlItem eintrag)
			{
				if (eintrag != null && eintrag.Typ == ZeitstrahlItem.eTyp.Auftrag && eintrag.AuftragsnummerIntern == AlteAuftragsNummerIntern)
				{
					eintrag.AuftragsnummerIntern = NeuerAuftrag.AuftragsnummerIntern;
					eintrag.Text = NeuerAuftrag.Auftragsnummer;
					eintrag.Beschreibung = NeuerAuftrag.getPrimärAuftragsart().Bezeichnung;
				}
			}

			if (alleAufträgeÄndern)
			{
				log.Information("alle aufträge umbennennen");
				foreach (ZeitstrahlItem eintrag in StechuhrEinträge)
				{
					EintragUmbenennen(eintrag);
				}
			}
			else if (index_zeitstrahlItem != -1)
			{
				// The index is used as given and must lie within the list.
				ZeitstrahlItem eintrag = StechuhrEinträge[index_zeitstrahlItem];
				log.Information("ausgewählten Auftrag umbennenen");
				EintragUmbenennen(eintrag);
			}

			Speichern();
		}

		/// <summary>
		/// Toggles an order. The first entry with its internal number and stop zero is stopped now;
		/// otherwise a new order entry starts at GetBesteUhrzeit. Returns the entry that was
		/// stopped or added.
		/// </summary>
		public ZeitstrahlItem AuftragStartenOderStoppen(DORRENIX_Auftrag Auftrag)
		{
			log.Information(Auftrag.AuftragsnummerIntern);

			foreach (ZeitstrahlItem item in StechuhrEinträge)
			{
				if (item.AuftragsnummerIntern == Auftrag.AuftragsnummerIntern && item.StopZeit == TimeSpan.Zero)
				{
					item.StopZeit = DateTime.Now.TimeOfDay;
					Speichern();
					return item;
				}
			}

			TimeSpan BesteUhrzeit = GetBesteUhrzeit();

			StechuhrEinträge.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.Auftrag)
			{
				AuftragsnummerIntern = Auftrag.AuftragsnummerIntern,
				Text = Auftrag.Auftragsnummer,
				Beschreibung = Auftrag.getPrimärAuftragsart().Bezeichnung,
				StartZeit = BesteUhrzeit,
				TIM_Tätigkeit = Auftrag.TIM_Stundenzettel.TIM_Tätigkeit
			});

			Speichern();
			// The new entry is the last one because Add appends it.
			return StechuhrEinträge[StechuhrEinträge.Count - 1];
		}

		/// <summary>
		/// Gives the start time for a new entry: now, or the last entry's stop time if that lies at
		/// or after now. For example, a last stop of 10:15 and a current time of 10:12 give 10:15,
		/// so entries never start before the previous one ended.
		/// </summary>
		private TimeSpan GetBesteUhrzeit()
		{
			TimeSpan Uhrzeit = DateTime.Now.TimeOfDay;
			ZeitstrahlItem item = StechuhrEinträge.LastOrDefault();
			if (item != null && item.StopZeit > TimeSpan.Zero && item.StopZeit >= Uhrzeit)
			{
				Uhrzeit = item.StopZeit;
			}

			return Uhrzeit;
		}

		/// <summary>
		/// The leading Speichern stores pending edits before any branch runs, and each branch that
		/// changes the list saves again.
		/// </summary>
		public async Task AktionStartenAsync(string Aktion)
		{
			log.Information(Aktion);
			Speichern();

			if (Aktion == constTagStart)
			{
				StechuhrEinträge.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.TagesStartStop) { Text = constStartBezeichnung, StartZeit = DateTime.Now.TimeOfDay });
				Speichern();
			}
			else if (Aktion == constTagStoppen)
			{
				// The day end entry carries only a stop time, which Ende reads; GetBesteUhrzeit
				// keeps it from lying before the last stop.
				StechuhrEinträge.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.TagesStartStop) { Text = constEndeBezeichnung, StopZeit = GetBesteUhrzeit() });
				Speichern();
			}
			else if (Aktion == constAuftragScannenUndÖffen)
			{
				await App.Instanz.NeuerAuftrag();
			}
			else if (Aktion == constNavigationStarten)
			{
				// A direct result opens in the map app, while a point list in Result2 opens its
				// own page.
				var result = await new QrCodeScanner().ScanGEORGAuftrag();
				if (result != null)
				{
					if (result.Result != null && result.Result != null)
					{
						await KonstantenUndFunktionen.InGoogleMapsAnzeigenAsync(result.Result);
					}
					else if (result.Result2 != null && result.Result2.GetType() == typeof(GEO8PktListe))
					{
						GEO8PktListe pliste = result.Result2 as GEO8PktListe;
						frmGEO8PktLst frmGEO8PktLst = new frmGEO8PktLst() { BindingContext = pliste };
						await AppShell.Instanz.Navigation.PushAsync(frmGEO8PktLst);
					}
				}
			}
			else if (Aktion == constNavigationStartenBüro)
			{
				if (Konstanten.Einstellung.Grundeinstellungen.Bürokoordinate.istOKUndKoordinateVorhanden())
				{
					await KonstantenUndFunktionen.InGoogleMapsAnzeigenAsync(DATEN.Programmparameter.Lizenz.Lizenznehmer, Konstanten.Einstellung.Grundeinstellungen.Bürokoordinate);
				}
			}
			else if (Aktion.StartsWith("Auftrag ") && Aktion.EndsWith(" stoppen"))
			{
				var start = Aktion.Remove(0, 8);
				var ende = start.Remove(start.Length - 8, 8);
				// The last entry is stopped; this text is offered only while the last entry is a
				// running order.
				StechuhrEinträge.Last().StopZeit = DateTime.Now.TimeOfDay;
				Speichern();
			}
			else if (Aktion.StartsWith("Auftrag ") && Aktion.EndsWith(" starten"))
			{
				// Strips the 8-character prefix "Auftrag " and the 8-character suffix " starten",
				// so "Auftrag 4711 starten" gives 4711, which is matched against the visible
				// number, not the internal one.
				var Auftragsnummerstart = Aktion.Remove(0, 8);
				var Auftragsnummer = Auftragsnummerstart.Remove(Auftragsnummerstart.Length - 8, 8);
				var auftrag = DATEN.alleAufträge.Where(a => a.Auftragsnummer == Auftragsnummer).FirstOrDefault();
				AuftragStartenOderStoppen(auftrag);
			}
			else if (Aktion == constPauseStart)
			{
				// A running order is stopped now and remembered so that ending the pause can
				// resume it; in every other case nothing is remembered.
				var ZeitstrahlAuftrag = StechuhrEinträge.LastOrDefault();
				if (ZeitstrahlAuftrag != null && ZeitstrahlAuftrag.Typ == ZeitstrahlItem.eTyp.Auftrag)
				{
					if (ZeitstrahlAuftrag.StopZeit == TimeSpan.Zero)
					{
						//der letzte Eintrag mit der Zeit stoppen
						ZeitstrahlAuftrag.StopZeit = DateTime.Now.TimeOfDay;
						_AuftragAutomatischWiederStarten = ZeitstrahlAuftrag;
					}
					else
					{
						_AuftragAutomatischWiederStarten = null;
					}
				}
				else
				{
					_AuftragAutomatischWiederStarten = null;
				}
				StechuhrEinträge.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.Pause)
				{
					Text = constPause,
					StartZeit = DateTime.Now.TimeOfDay
				});
				Speichern();
			}
			else if (Aktion == constPauseStoppen)
			{
				// Closes the latest open pause, then resumes a remembered order as a new entry
				// that starts now.
				var ZeitstrahlPause = StechuhrEinträge.Where(e => e.Typ == ZeitstrahlItem.eTyp.Pause && e.StopZeit == TimeSpan.Zero).LastOrDefault();
				if (ZeitstrahlPause != null)
					ZeitstrahlPause.StopZeit = DateTime.Now.TimeOfDay;

				if (_AuftragAutomatischWiederStarten != null)
				{
					StechuhrEinträge.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.Auftrag)
					{
						AuftragsnummerIntern = _AuftragAutomatischWiederStarten.AuftragsnummerIntern,
						Text = _AuftragAutomatischWiederStarten.Text,
						Beschreibung = _AuftragAutomatischWiederStarten.Beschreibung,
						StartZeit = DateTime.Now.TimeOfDay,
					});
					// Cleared so a later pause end does not resume the same order again.
					_AuftragAutomatischWiederStarten = null;
				}
				Speichern();
			}
		}

		/// <summary>
		/// True when any day or pause entry exists, or any order entry uses time recording.
		/// </summary>
		public bool HatTagesStartOderAufträgeInStundenerfassung()
		{
			//nur wenn außendienststart und ende drin ist kann auch die kilometer berechnet werden
			if (StechuhrEinträge.Where(x => x.Typ == ZeitstrahlItem.eTyp.TagesStartStop || x.Typ == ZeitstrahlItem.eTyp.Pause).Any())
			{
				return true;
			}
			else if (StechuhrEinträge.Where(x => x.Typ == ZeitstrahlItem.eTyp.Auftrag && x.MitZeiterfassung).Any())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The mode without time recording needs no day or pause entries and at least one entry
		/// without MitZeiterfassung; an empty list therefore counts as with time recording.
		/// </summary>
		public bool IstModusOhneZeiterfassung()
		{
			if (StechuhrEinträge.Where(x => x.Typ == ZeitstrahlItem.eTyp.TagesStartStop || x.Typ == ZeitstrahlItem.eTyp.Pause).Any())
			{
				return false;
			}
			else if (StechuhrEinträge.Where(x => !x.MitZeiterfassung).Any())
			{
				return true;
			}

			return false;
		}

		public bool IstModusMitZeiterfassung()
		{
			return !IstModusOhneZeiterfassung();
		}

		/// <summary>
		/// Builds the action sheet from the state of the last entry. Without time recording only a
		/// new order is offered. While no day end exists, the options depend on whether the last
		/// entry is a running or finished order or pause. After the day end only navigation
		/// remains, and navigation always goes first.
		/// </summary>
		public GsActionSheet.GsActionSheetItem[] GetMöglicheAktionen()
		{
			List<GsActionSheet.GsActionSheetItem> items = new List<GsActionSheet.GsActionSheetItem>();

			// Adds home navigation only when an office coordinate exists and is valid; it is
			// called just before the new-order item is added, so it lands ahead of it.
			Action Büro = new Action(() =>
			{
				if (Konstanten.Einstellung.Grundeinstellungen.Bürokoordinate != null && Konstanten.Einstellung.Grundeinstellungen.Bürokoordinate.istOKUndKoordinateVorhanden())
				{
					items.Add(GsActionSheet.GsActionSheetItem.FromString(constNavigationStartenBüro, Konstanten.Icons.Navigation.Farbig));
				}
			});
			if (IstModusOhneZeiterfassung())
			{
				items.Add(GsActionSheet.GsActionSheetItem.FromString(constAuftragScannenUndÖffen, Konstanten.Icons.AktionStarten.Farbig));
			}
			else if (Ende == TimeSpan.Zero)
			{
				ZeitstrahlItem itm = StechuhrEinträge.LastOrDefault();
				if (itm != null)
				{
					switch (itm.Typ)
					{
						case ZeitstrahlItem.eTyp.Auftrag:
							// For a running order, only stopping it or starting a pause makes
							// sense.
							if (itm.StopZeit == TimeSpan.Zero)
							{
								items.Add(GsActionSheet.GsActionSheetItem.FromString("Auftrag " + itm.Text + " stoppen", Konstanten.Icons.Stop.Farbig));
								items.Add(GsActionSheet.GsActionSheetItem.FromString(constPauseStart, Konstanten.Icons.Pause.Farbig));
							}
							else
							{
								Büro();
								items.Add(GsActionSheet.GsActionSheetItem.FromString(constAuftragScannenUndÖffen, Konstanten.Icons.AktionStarten.Farbig));
								items.Add(GsActionSheet.GsActionSheetItem.FromString(constPauseStart, Konstanten.Icons.Pause.Farbig));
								if (StechuhrEinträge.Any() && StechuhrEinträge.First().Typ == ZeitstrahlItem.eTyp.TagesStartStop)
								{
									items.Add(GsActionSheet.GsActionSheetItem.FromString(constTagStoppen, Konstanten.Icons.Stop.Farbig));
								}
							}
							break;

						case ZeitstrahlItem.eTyp.Pause:
							if (itm.StopZeit == TimeSpan.Zero)
							{
								items.Add(GsActionSheet.GsActionSheetItem.FromString(constPauseStoppen, Konstanten.Icons.Start.Farbig));
							}
							else
							{
								// After a finished pause, the latest order is offered for restart
								// under its visible number, which AktionStartenAsync looks up
								// again.
								ZeitstrahlItem ZeitstrahlAuftrag = StechuhrEinträge.Where(x => x.Typ == ZeitstrahlItem.eTyp.Auftrag).LastOrDefault();
								if (ZeitstrahlAuftrag != null)
								{
									items.Add(GsActionSheet.GsActionSheetItem.FromString("Auftrag " + ZeitstrahlAuftrag.GetAuftrag().Auftragsnummer + " starten", Konstanten.Icons.Start.Farbig));
								}
								Büro();
								items.Add(GsActionSheet.GsActionSheetItem.FromString(constAuftragScannenUndÖffen, Konstanten.Icons.AktionStarten.Farbig));
								items.Add(GsActionSheet.GsActionSheetItem.FromString(constPauseStart, Konstanten.Icons.Pause.Farbig));
								if (StechuhrEinträge.Any() && StechuhrEinträge.First().Typ == ZeitstrahlItem.eTyp.TagesStartStop)
								{
									items.Add(GsActionSheet.GsActionSheetItem.FromString(constTagStoppen, Konstanten.Icons.Stop.Farbig));
								}
							}
							break;

						// This covers a day start as the last entry and any other type.
						default:
							Büro();
							items.Add(GsActionSheet.GsActionSheetItem.FromString(constAuftragScannenUndÖffen, Konstanten.Icons.AktionStarten.Farbig));
							items.Add(GsActionSheet.GsActionSheetItem.FromString(constPauseStart, Konstanten.Icons.Pause.Farbig));
							if (StechuhrEinträge.Any() && StechuhrEinträge.First().Typ == ZeitstrahlItem.eTyp.TagesStartStop)
							{
								items.Add(GsActionSheet.GsActionSheetItem.FromString(constTagStoppen, Konstanten.Icons.Stop.Farbig));
							}
							break;
					}
				}
				else
				{
					// For an empty list, the day can begin with a day start or straight with an
					// order.
					items.Add(GsActionSheet.GsActionSheetItem.FromString(constTagStart, Konstanten.Icons.Start.Farbig));
					items.Add(GsActionSheet.GsActionSheetItem.FromString(constAuftragScannenUndÖffen, Konstanten.Icons.AktionStarten.Farbig));
				}
			}

			if (!items.Where(x => x.Text == constNavigationStarten).Any())
			{
				GsActionSheet.GsActionSheetItem navigationStarten = GsActionSheet.GsActionSheetItem.FromString(constNavigationStarten, Konstanten.Icons.Navigation.Farbig);
				items.Insert(0, navigationStarten);
			}

			// A group starts after the last navigation item, after the new-order item and after
			// the day start item. For example, Navigation, Home navigation | New order | Pause,
			// Day end.
			for (int i = 0; i <= items.Count - 1; i++)
			{
				if (i > 0)
				{
					if (items[i - 1].Text.StartsWith("Navigation") && !items[i].Text.StartsWith("Navigation"))
					{
						items[i].BeginGroup = true;
					}
					else if (items[i - 1].Text.StartsWith(constAuftragScannenUndÖffen))
					{
						items[i].BeginGroup = true;
					}
					else if (items[i - 1].Text.StartsWith(constTagStart))
					{
						items[i].BeginGroup = true;
					}
				}
			}

			return items.ToArray();
		}

		/// <summary>
		/// Clears the kilometre total and all entries, then saves the empty list through Reset.
		/// </summary>
		public void ResetKmUndZeiten()
		{
			log.TraceStart();

			ZuverteilendeKM = 0;
			Reset();
		}

		private int _ZuverteilendeKM = 0;

		/// <summary>
		/// A value of -1 marks a failed kilometre calculation.
		/// </summary>
		public int ZuverteilendeKM
		{
			get => _ZuverteilendeKM;
			set => SetProperty(ref _ZuverteilendeKM, value);
		}

		/// <summary>
		/// Snapshot taken by GefahreneKmZwischenSpeichern and put back by
		/// GefahreneKmWiederherstellen.
		/// </summary>
		private int _tmpZuverteilendeKM = 0;
		private Dictionary<string, int> _tmpDictVerteilteKM;

        /// <summary>
        /// Copies into a new dictionary, so later changes to dictVerteilteKM do not reach the
        /// snapshot.
        /// </summary>
        public void GefahreneKmZwischenSpeichern()
		{
			_tmpZuverteilendeKM = ZuverteilendeKM;

			_tmpDictVerteilteKM = new Dictionary<string, int>();
			if (dictVerteilteKM != null)
			{
				foreach (var item in dictVerteilteKM)
				{
					_tmpDictVerteilteKM.Add(item.Key, item.Value);
				}
			}
		}

		/// <summary>
		/// Restores the snapshot and then resets it, so a second restore, or one without a
		/// snapshot, gives zero and an empty map.
		/// </summary>
		public void GefahreneKmWiederherstellen()
		{
			//GefahreneKmZwischenSpeichern kann zwischendurch nicht aufrufen worden zb wegen Absprung
			ZuverteilendeKM = _tmpZuverteilendeKM;

			dictVerteilteKM = new Dictionary<string, int>();
			if (_tmpDictVerteilteKM != null)
			{
				foreach (var item in _tmpDictVerteilteKM)
				{
					dictVerteilteKM.Add(item.Key, item.Value);
				}
			}
			_tmpDictVerteilteKM?.Clear();
			_tmpZuverteilendeKM = 0;
		}

		/// <summary>
		/// Splits the kilometres in two passes. F2 is the road distance from the office to each
		/// used order in list order and back, taken from the route planner. F1 sums the
		/// straight-line distances from the office to each order, and each order gets F2 times its
		/// share of F1. Missing coordinates are fetched from GEORG first; if any order still has
		/// none, the map and the total stay unchanged.
		/// </summary>
		public async Task BerechneGefahreneKilometerAsync()
		{
			log.TraceStart();

			try
			{
				double anzahlKm = 0;
				double GesamtKmBüroundAufträgeF2 = 0;

				Koordinate KoordinateBüroF1 = DATEN.Programmparameter.Grundeinstellungen.Bürokoordinate;
				Koordinate KoordinateBüroF2 = KoordinateBüroF1;
				// Without an office coordinate the method does nothing.
				if (KoordinateBüroF2 != null)
				{
					using (frmProgress FortschrittAnzeige = new frmProgress())
					{
						FortschrittAnzeige.Titel = Konstanten.Texte.Dialoge_Fortschritt_KilometerBerechnen;
						var Aufträge = GetVerwendeteAufträge();

						List<DORRENIX_Auftrag> AufträgeOhneKoordinaten = Aufträge.Where(a => a.Koordinate == null || !a.Koordinate.istOKUndKoordinateVorhanden()).ToList();

						// The debug switch clears the coordinates of all used orders so that every
						// one is fetched again.
						if (AufträgeOhneKoordinaten.Any() || DATEN.Programmparameter.DEBUG.DebugForceAuftragsKoordinateNachladen)
						{
							//Koordinaten einzeln nachladen (nach importsystem feststellen)
							log.Information("Auftragskoordinaten aus GEORG nachladen");

							if (DATEN.Programmparameter.DEBUG.DebugForceAuftragsKoordinateNachladen)
							{
								AufträgeOhneKoordinaten = GetVerwendeteAufträge();
								foreach (var item in AufträgeOhneKoordinaten)
								{
									item.Koordinate = null;
								}
							}

							using (var token = new CancellationTokenSource())
							using (var datenRückTransportGeorg = JallaTia.Data.Datenrücktransport.GEORG_Connect.Connect(new System.Net.Http.HttpClientHandler()))
							{
								FortschrittAnzeige.Titel = Konstanten.Texte.Dialoge_Titel_VerbindeMitGEORG;

								// Without a connection nothing is fetched, and the check after the
								// refresh decides whether to go on.
								if (await datenRückTransportGeorg.IstVerbundenAsync(token))
								{
									foreach (var a in AufträgeOhneKoordinaten)
									{
										if (a.Koordinate == null || !a.Koordinate.istOKUndKoordinateVorhanden())
										{
											// lade die Koordinaten vom Auftrag
											FortschrittAnzeige.Titel = string.Format(Konstanten.Texte.Dialoge_Nachricht_LadeAuftragXKoordinaten, a.Auftragsnummer);
											Koordinate k = await datenRückTransportGeorg.Auftragsverwaltung.GetAuftragKoordinateAsync(a.AuftragsnummerIntern, token);
											if (k != null && k.istOKUndKoordinateVorhanden())
											{
												// Coordinates are converted to ETRS before storing,
												// so all later distances use one system.
												a.Koordinate = k.ConvertKoordinate(Koordinate.KoordSystem.ETRS);
												await a.SpeichernAsync();
											}
										}
									}
								}
							}
						}

						// Refresch
						Aufträge = GetVerwendeteAufträge();
						IRoutenplaner Routenplaner = new GoogleMaps();
						if (Aufträge.Where(a => a.Koordinate == null || !a.Koordinate.istOKUndKoordinateVorhanden()).FirstOrDefault() == null)
						{
							FortschrittAnzeige.Titel = Konstanten.Texte.Dialoge_Fortschritt_KilometerBerechnen;
							StringBuilder Nachverfolgung = new StringBuilder();
							Nachverfolgung.Append("Rountenplaner Büro->");

							// The map is cleared only here, once every order has a coordinate.
							dictVerteilteKM.Clear();
							Dictionary<string, double> dictVerteilungAufAuftrag = new Dictionary<string, double>();

							foreach (var item in Aufträge)
							{
								Nachverfolgung.Append(item.Auftragsnummer + " = ");

								// Each leg starts where the previous one ended; a null distance
								// sets -1 and leaves the map empty.
								double? anzahlKmAktuell = await Routenplaner.BerechneEntfernungAsync(KoordinateBüroF2, item.Koordinate);
								if (anzahlKmAktuell == null)
								{
									ZuverteilendeKM = -1;
									return;
								}
								else
								{
									anzahlKm = (double)anzahlKmAktuell;
									KoordinateBüroF2 = item.Koordinate;
									Nachverfolgung.Append(anzahlKm.ToString() + Konstanten.Texte.Einheit_KM + "  ->");

									GesamtKmBüroundAufträgeF2 += anzahlKm;
								}
							}
							//letzte Tour vom letzten Einsatz wieder zurück ins Büro
							if (anzahlKm > 0)
							{
								Nachverfolgung.Append("Büro = ");
								double? anzahlKmAktuell = await Routenplaner.BerechneEntfernungAsync(KoordinateBüroF2, DATEN.Programmparameter.Grundeinstellungen.Bürokoordinate);
								if (anzahlKmAktuell == null)
								{
									ZuverteilendeKM = -1;
									return;
								}
								else
								{
									anzahlKm = (double)anzahlKmAktuell;
									Nachverfolgung.Append(anzahlKm.ToString() + Konstanten.Texte.Einheit_KM + "  -> ");
									GesamtKmBüroundAufträgeF2 += anzahlKm;
									Nachverfolgung.Append("Gesamt ->" + GesamtKmBüroundAufträgeF2.ToString() + Konstanten.Texte.Einheit_KM);
								}
							}

							//alle koordinaten vom Büro zum auftrag
							Nachverfolgung.Append("Berechne Km Büro zu jedem einzelnenAuftrag. ");

							double GesamtKmBüroundAufträgeF1 = 0.0;
							foreach (var a in Aufträge)
							{
								Nachverfolgung.Append(a.Auftragsnummer + " = ");
								// This straight-line distance in km serves only as a weight.
								anzahlKm = KoordinateBüroF1.GetEntfernungInMeter(a.Koordinate) / 1000d;
								Nachverfolgung.Append(anzahlKm.ToString("F3") + Konstanten.Texte.Einheit_KM + "  -> ");
								GesamtKmBüroundAufträgeF1 += anzahlKm;

								// Keys are visible order numbers, so orders sharing one visible
								// number add up into a single share.
								if (dictVerteilungAufAuftrag.ContainsKey(a.Auftragsnummer))
								{
									dictVerteilungAufAuftrag[a.Auftragsnummer] = dictVerteilungAufAuftrag[a.Auftragsnummer] + anzahlKm;
								}
								else
								{
									dictVerteilungAufAuftrag.Add(a.Auftragsnummer, anzahlKm);
								}
							}

							for (int i = 0; i <= dictVerteilungAufAuftrag.Count - 1; i++)
							{
								// For example, with F1 weights of 25.6 and 74.4 out of 100 and F2
								// at 100 km, the shares give 25.6 and 74.4 km, truncated to 25 and
								// 74.
								double AnteilsfaktorGesamt = 1d / GesamtKmBüroundAufträgeF1 * dictVerteilungAufAuftrag.ElementAt(i).Value;
								double AnteilsfaktorGesamtGefahrenenKm = GesamtKmBüroundAufträgeF2 * AnteilsfaktorGesamt;
								string Key = dictVerteilungAufAuftrag.ElementAt(i).Key;
								dictVerteilungAufAuftrag[Key] = (int)AnteilsfaktorGesamtGefahrenenKm;
							}

							//Rundungsdifferenzen ggf abziehen - weil die stunden vorher auh schon gerundet werden und dort eigentlich die rundungsdifferenzen abgezogen werden sollten
							double verteilteKm = dictVerteilungAufAuftrag.Select(x => x.Value).Sum();
							// Continuing the example, 99 km are distributed and 100 were driven,
							// so the gap of 1 is spread evenly as 0.5 per order, giving 25.5 and
							// 74.5.
							int gefahreneKm = System.Convert.ToInt32(GesamtKmBüroundAufträgeF2);
							if (verteilteKm != gefahreneKm)
							//falls sich runden geringt ohne das eine Km bleibt
							{
								//dann solange addieren bis alle aufgeteilt wurden
								double DurschnittProAuftrag = Math.Round(gefahreneKm - verteilteKm) / dictVerteilungAufAuftrag.Count;
								for (int i = 0; i <= dictVerteilungAufAuftrag.Count - 1; i++)
								{
									string Key = dictVerteilungAufAuftrag.ElementAt(i).Key;
									dictVerteilungAufAuftrag[Key] = dictVerteilungAufAuftrag[Key] + DurschnittProAuftrag;
								}
							}

							foreach (var item in dictVerteilungAufAuftrag)
							{
								// Math.Round rounds half to even, so 25.5 becomes 26 and 74.5
								// becomes 74, and the example adds up to 100.
								dictVerteilteKM.Add(item.Key, (int)Math.Round(item.Value));
							}

							log.Information(Nachverfolgung.ToString());
							Nachverfolgung.AppendLine(" ");
							// The total is the sum of the rounded values, not the raw road
							// kilometres.
							ZuverteilendeKM = dictVerteilteKM.Select(x => x.Value).Sum();
						}
						FortschrittAnzeige.Close();
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception, for example from GEORG or the route planner, also sets -1.
				log.Error(ex, "BerechneGefahreneKilometer");
				ZuverteilendeKM = -1;
			}
		}
	}
}
