/*
 * Turns order data from a scanned QR code, given as an array of lines, or from a customer-online
 * JSON object into a DORRENIX_Auftrag. FromQrCodeData picks a layout from the version in Lines[1],
 * and for version 1 also from the subtype in Lines[2]. It reads the fields in order through a
 * running index and hands versions 5 and 7 to their own readers. Most order numbers pass through
 * GetKorrekteAuftragsnummer, which widens a short year prefix according to the year length set in
 * DATEN.Programmparameter. Layouts with only a number mark the order as not vollständig, and full
 * layouts mark it vollständig.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;

using JallaTia.Klassen;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;

using static JallaTia.Konstanten;

using JallaTia.Data;
using Serilog;

using Newtonsoft.Json.Linq;
using System.Web;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;

namespace JallaTia.Klassen.QRCode
{
	public class JallaTia_Qr_Code_Auftrag
	{
		static ILogger log { get; } = Serilog.Log.ForContext<JallaTia_Qr_Code_Auftrag>();

		/// <summary>
		/// Lines[0] is not read here. An unknown version returns a fresh empty order rather than
		/// null, and too few lines throw IndexOutOfRangeException in every branch except the catch
		/// inside Version7Lesen.
		/// </summary>
		public static DORRENIX_Auftrag? FromQrCodeData(string[] Lines)
		{
			DORRENIX_Auftrag neuerServerAuftrag = new DORRENIX_Auftrag();

			string Version = Lines[1];

			// && binds tighter than ||, so this reads as (version 1 with subtype 1) or version 3;
			// both share the full layout and differ only in where it starts.
			if (Version == "1" && Lines[2] == "1" || Version == "3")
			{
                int index = -1;

                if (Version == "1" && Lines[2] == "1")
                {
                    // Version 1 subtype 1 starts its fields right after the subtype, at Lines[3].
                    index = 3;
                }
                else if (Version == "3")
                {
                    int ignore = 0;
                    int.TryParse(Lines[2], out ignore); //AufId wird in neuere Versionen nicht einmalig jede Anwendung hochgezählt sondern nur beim anlegen des entsprechenden Auftrags

                    // Version 3 starts at Lines[4], so Lines[3] is skipped without being read.
                    index = 4;
                }

                if (Version == "3")
                {
                    //Version 3 enthält schon AuftragsnummerIntern
                    string Auftragsnummer = Lines[index++];
                    // With a configured year length of 2, "12345" becomes "2012345"; an unusable
                    // number comes back as the string "-1", not as an exception.
                    neuerServerAuftrag!.AuftragsnummerIntern = GetKorrekteAuftragsnummer(Auftragsnummer);

                    neuerServerAuftrag.Vermessungstelle.Bezeichnung = Lines[index++];
                }
                else
                {
                    string s_Jahr_Auftragsnummer = Lines[index++];

                    // The line holds year and running number, e.g. "24017", and is corrected like
                    // the number of version 3.
                    neuerServerAuftrag!.AuftragsnummerIntern = GetKorrekteAuftragsnummer(s_Jahr_Auftragsnummer);

                    neuerServerAuftrag.Vermessungstelle.Bezeichnung = Lines[index++];
                }

				// The order type is followed by its colour as an integer. A colour line that is
				// not a number leaves digits at 0, because TryParse sets its out value to 0 on
				// failure.
				string Art = Lines[index++];

                int.TryParse(Lines[index++], out int digits);
                neuerServerAuftrag.Auftragsarten.Add(new DORRENIX_Auftrag_Auftragsart() { Bezeichnung = Art, Farbe = digits });

				// Expected as "x;y", e.g. "512345,6;5712345,7" gives X 512345.6 and Y 5712345.7.
				// An empty line leaves Koordinate as constructed, and a value without ';' throws
				// IndexOutOfRangeException on x_y[1].
				string s_x_y = Lines[index++];

				if (!string.IsNullOrWhiteSpace(s_x_y))
				{
					string[] x_y = s_x_y.Split(';');
					// A comma is read as the decimal point, whatever the device culture.
					neuerServerAuftrag.Koordinate = new Koordinate(Koordinate.KoordSystem.ETRS,
																   double.Parse(x_y[0].Replace(",", "."), CultureInfo.InvariantCulture),
																   double.Parse(x_y[1].Replace(",", "."), CultureInfo.InvariantCulture));
				}

				// The second info value comes before the first in the code.
				neuerServerAuftrag.AuftragInfo2.Wert = Lines[index++];

				neuerServerAuftrag.AuftragInfo1.Wert = Lines[index++];

				for (int j = index; j < Lines.Count() - 1; j += 2)
				{
					//ImportLines:
					//Beschriftung = Stammdatenname; Wert = Stammdatenwert;
					DORRENIX_Auftrag_Stammdaten_Feld? stammdatenFeld = new DORRENIX_Auftrag_Stammdaten_Feld()
                    {
                        FeldBeschriftung = { Bezeichnung = Lines[j] },
						Wert = Lines[j + 1],
						};

					neuerServerAuftrag.Stammdatenfelder.Add(stammdatenFeld);
				}

				//Zusammenfassen der restlichen Daten
				neuerServerAuftrag.Vollständig = true;

			}
			else if (Version == "1" && Lines[2] == "2")
			{
				// Only the corrected order number is taken from this layout.
				neuerServerAuftrag!.AuftragsnummerIntern = GetKorrekteAuftragsnummer(Lines[3]);
				neuerServerAuftrag.Vollständig = false;
			}
            else if (Version == "4")
            {
                // Version 4 holds the number at Lines[4]; Lines[2] and Lines[3] are not read.
                neuerServerAuftrag!.AuftragsnummerIntern = GetKorrekteAuftragsnummer(Lines[4]);
                neuerServerAuftrag.Vollständig = false;
            }
            else if (Version == "5")
			{
				neuerServerAuftrag = Version5Lesen(Lines);
			}
			else if (Version == "6")
			{
				// Unlike the other layouts, the number is stored unchanged. The running number
				// must be a valid integer, or int.Parse throws FormatException.
				neuerServerAuftrag.AuftragsnummerIntern = Lines[4];
				neuerServerAuftrag.LaufendeNrDerAuftragsnummer = int.Parse(Lines[5]);
				neuerServerAuftrag.Vollständig = false;
			}
            else if(Version == "7")
            {
                neuerServerAuftrag = Version7Lesen(Lines);
            }

            return neuerServerAuftrag;
		}

		public bool Vollständig { get; set; } = false;

		/// <summary>
		/// Returns the number with a four-digit year in front, or the string "-1" when it cannot be
		/// read; callers must check for that marker. Its logs tag each exit with #1 to #8.
		/// </summary>
		public static string GetKorrekteAuftragsnummer(string Auftragsnummer, bool FreieNummer = false)
		{
			string r = "";

            log.Debug($"GetKorrekteAuftragsnummer({Auftragsnummer},{FreieNummer}");

            if (FreieNummer)
            {
                // A free number skips every check, so "17" becomes "190017".
                return "1900" + Auftragsnummer;
            }

            int Länge = 2;
            var c = DATEN.Programmparameter.Grundeinstellungen.Auftragsnummerierung.AuftragsnummernJahrLänge;
            // Only 2, 4 and 0 are mapped. Any other configured value keeps the default of 2.
            switch (c)
            {
                case 2:
                    Länge = 2;
                    break;
                case 4:
                    Länge = 4;
                    break;
                case 0:
                    Länge = 0;
                    break;
            }

            // At least one character must follow the year part, so with length 2 the input "24"
            // gives "-1".
            if (Auftragsnummer.Length > Länge)
            {
                if (Länge == 4)
                {
                    // With a four-digit year the input is returned unchanged if its first four
                    // characters parse as a number. "2012345" stays as it is, and "AB12345" gives
                    // "-1".
                    if (int.TryParse(Auftragsnummer.Substring(0, 4), out int ignore))
					{
                        log.Debug($"#1");

                        log.Debug($"Rückgabe {Auftragsnummer}");

                        return Auftragsnummer;
                    }
                    else
					{
                        log.Debug($"#2");

                        log.Debug($"Rückgabe {-1}");

                        return "-1";
                    }
                }
                else if (Länge == 2)
                {
                    int Jahr = 0;

                    // "12345" splits into Jahr 12 and rest "345" and gives "2012345". Years from
                    // 77 up get "19", so "85012" gives "1985012". PadLeft restores a leading zero,
                    // so "05123" gives "2005123".
                    if (int.TryParse(Auftragsnummer.Substring(0, 2), out Jahr))
                    {
                        Auftragsnummer = Auftragsnummer.Remove(0, Länge);

                        // The rest must hold at least two characters, so "241" leaves "1" and
                        // returns "-1".
                        if (Auftragsnummer.Length >= 2)
                        {
                            if (Jahr >= 77)
                            {
                                r = "19" + Jahr.ToString().PadLeft(2, '0') + Auftragsnummer;

                                log.Debug($"#3");

                                log.Debug($"Rückgabe {r}");

                                return r;
                            }
                            else
                            {
                                r = "20" + Jahr.ToString().PadLeft(2, '0') + Auftragsnummer;

                                log.Debug($"#4");

                                log.Debug($"Rückgabe {r}");

                                return r;
                            }
                        }
                        else
                        {
                            log.Debug($"#5");

                            log.Debug($"Rückgabe {-1}");

                            return "-1";
                        }
                    }
                    else
                    {
                        log.Debug($"#6");

                        log.Debug($"Rückgabe {-1}");

                        return "-1";
                    }
                }
                else
                {
                    log.Debug($"#7");

                    // With a year length of 0 the current year is put in front of the whole input.
                    r = DateTime.Now.Year.ToString() + Auftragsnummer;

                    log.Debug($"Rückgabe {r}");

                    return r;
                }
            }
            else
            {
                log.Debug($"#8");

                log.Debug($"Rückgabe {-1}");

                return "-1";
            }
        }

        /// <summary>
        /// Reads the version 7 layout: AufId from Lines[2], which becomes 0 if not numeric. The
        /// order number is taken as is from Lines[4], and the running number comes from Lines[5]
        /// through int.Parse. The order type follows with a transparent colour.
        /// </summary>
        static DORRENIX_Auftrag Version7Lesen(string[] Lines)
        {
            DORRENIX_Auftrag neuerServerAuftrag = new DORRENIX_Auftrag();

            int index = -1;

            int aufId = 0;
            int.TryParse(Lines[2], out aufId);

            neuerServerAuftrag.AufId = aufId;

            index = 4;

            string Auftragsnummer = Lines[index++];
            neuerServerAuftrag.AuftragsnummerIntern = Auftragsnummer;

            neuerServerAuftrag.LaufendeNrDerAuftragsnummer = int.Parse(Lines[index++]);

            string Art = Lines[index++];
            neuerServerAuftrag.Auftragsarten.Add(new DORRENIX_Auftrag_Auftragsart() { Bezeichnung = Art, Farbe = System.Drawing.Color.Transparent.ToArgb() });

            // The coordinate and info lines are optional here. Missing lines, or a coordinate
            // without ';', raise IndexOutOfRangeException, which is caught, and everything read so
            // far is kept.
            try
            {
                string s_x_y = Lines[index++];

                if (!string.IsNullOrWhiteSpace(s_x_y))
                {
                    string[] x_y = s_x_y.Split(';');
                    neuerServerAuftrag.Koordinate = new Koordinate(Koordinate.KoordSystem.ETRS,
                                                                   double.Parse(x_y[0].Replace(",", "."), CultureInfo.InvariantCulture),
                                                                   double.Parse(x_y[1].Replace(",", "."), CultureInfo.InvariantCulture));
                }

                neuerServerAuftrag.AuftragInfo2.Wert = Lines[index++];
                neuerServerAuftrag.AuftragInfo1.Wert = Lines[index++];
            }
            catch (IndexOutOfRangeException)
            {
            }

            index = 2;

            // The loop adds every line from Lines[2] to the end, including those already read
            // above, as a value-only field without a label.
            for (int j = index; j < Lines.Count(); j++)
            {
                DORRENIX_Auftrag_Stammdaten_Feld? stammdatenFeld = new DORRENIX_Auftrag_Stammdaten_Feld()
                {
					Wert = Lines[j],
                };

                neuerServerAuftrag.Stammdatenfelder.Add(stammdatenFeld);

                index++;
            }

            //Zusammenfassen der restlichen Daten
            neuerServerAuftrag.Vollständig = true;

            // Called last, once every field of the order is set.
            neuerServerAuftrag.After_DeserializeObject();

            return neuerServerAuftrag;
        }

        /// <summary>
        /// Same layout as version 7, with three differences: the order number goes through
        /// GetKorrekteAuftragsnummer, Lines[5] holds the survey office instead of a running number,
        /// and AufId is not stored. There is no catch here, so every line up to the second info
        /// value must exist.
        /// </summary>
        private static DORRENIX_Auftrag Version5Lesen(string[] Lines)
		{
			DORRENIX_Auftrag neuerServerAuftrag = new DORRENIX_Auftrag();

			int index = -1;

			int ignore = 0;
            int.TryParse(Lines[2], out ignore); //AufId wird in neuere Versionen nicht einmalig jede Anwendung hochgezählt sondern nur beim anlegen des entsprechenden Auftrags

			index = 4;

			string Auftragsnummer = Lines[index++];
            neuerServerAuftrag.AuftragsnummerIntern = GetKorrekteAuftragsnummer(Auftragsnummer);

            neuerServerAuftrag.Vermessungstelle.Bezeichnung = Lines[index++];

            string Art = Lines[index++];
            neuerServerAuftrag.Auftragsarten.Add(new DORRENIX_Auftrag_Auftragsart() { Bezeichnung = Art, Farbe = System.Drawing.Color.Transparent.ToArgb() });

            string s_x_y = Lines[index++];

            if (!string.IsNullOrWhiteSpace(s_x_y))
            {
                string[] x_y = s_x_y.Split(';');
                neuerServerAuftrag.Koordinate = new Koordinate(Koordinate.KoordSystem.ETRS,
                                                               double.Parse(x_y[0].Replace(",", "."), CultureInfo.InvariantCulture),
                                                               double.Parse(x_y[1].Replace(",", "."), CultureInfo.InvariantCulture));
            }

            neuerServerAuftrag.AuftragInfo2.Wert = Lines[index++];
            neuerServerAuftrag.AuftragInfo1.Wert = Lines[index++];

			index = 2;

            for (int j = index; j < Lines.Count(); j++)
            {
				DORRENIX_Auftrag_Stammdaten_Feld? stammdatenFeld = new DORRENIX_Auftrag_Stammdaten_Feld()
                {
					Wert = Lines[j],
				};

                neuerServerAuftrag.Stammdatenfelder.Add(stammdatenFeld);

                index++;
            }

            //Zusammenfassen der restlichen Daten
            neuerServerAuftrag.Vollständig = true;

			neuerServerAuftrag.After_DeserializeObject();

			return neuerServerAuftrag;
		}

		/// <summary>
		/// The version is read before the error check. A non-null Error value returns null, and
		/// only version 1 is mapped; any other version returns null as well.
		/// </summary>
		public static DORRENIX_Auftrag? FromKundenOnlineJson(JObject data)
		{
			DORRENIX_Auftrag? r = null;

			int version = (int)data["Version"];

			if (data.ContainsKey("Error"))
			{
				if((string?)data["Error"] != null)
				{
					return null;
				}
			}

			if (version == 1)
			{
				r = FromKundenOnlineJsonV1(data);
			}

			return r;
		}

		public static DORRENIX_Auftrag FromKundenOnlineJsonV1(JObject data)
		{
            DORRENIX_Auftrag r = new DORRENIX_Auftrag();

            var Kundendaten = data["Auftrag"];

			r.AuftragsnummerIntern = (string)Kundendaten["AuftragsnummerIntern"];


			// The order types are a comma-separated list. Blank entries are skipped and the others
			// trimmed, so "A, B,," gives "A" and "B".
			foreach (var Art in ((string)Kundendaten["Auftragsart"]).Split(','))
			{
				if (!string.IsNullOrWhiteSpace(Art))
				{
					DORRENIX_Auftrag_Auftragsart auftragsart = new DORRENIX_Auftrag_Auftragsart() { Bezeichnung = Art.Trim() };

					r.Auftragsarten.Add(auftragsart);
				}
			}

			// Five master-data fields are always added in a fixed order. The owner is never taken
			// from the JSON and is set to the "no information" text.
			DORRENIX_Auftrag_Stammdaten_Feld? stA1 = new DORRENIX_Auftrag_Stammdaten_Feld();
			DORRENIX_Auftrag_Stammdaten_Feld? stA2 = new DORRENIX_Auftrag_Stammdaten_Feld();
			DORRENIX_Auftrag_Stammdaten_Feld? stA3 = new DORRENIX_Auftrag_Stammdaten_Feld();
			DORRENIX_Auftrag_Stammdaten_Feld? stA4 = new DORRENIX_Auftrag_Stammdaten_Feld();
			DORRENIX_Auftrag_Stammdaten_Feld? stA5 = new DORRENIX_Auftrag_Stammdaten_Feld();

			stA1.FeldBeschriftung.Bezeichnung = "Lage";
			stA1.Wert = (string)Kundendaten["Lage"];

			stA2.FeldBeschriftung.Bezeichnung = "Gemarkung";
			stA2.Wert = (string)Kundendaten["Gemarkung"];

			stA3.FeldBeschriftung.Bezeichnung = "Flur";
			stA3.Wert = (string)Kundendaten["Flur"];

			stA4.FeldBeschriftung.Bezeichnung = "Flurstück";
			stA4.Wert = (string)Kundendaten["Flurstück"];

			stA5.FeldBeschriftung.Bezeichnung = "Eigentümer";
			stA5.Wert = Konstanten.Texte.Keine_Angabe;

			r.Stammdatenfelder.Add(stA1);
			r.Stammdatenfelder.Add(stA2);
			r.Stammdatenfelder.Add(stA3);
			r.Stammdatenfelder.Add(stA4);
			r.Stammdatenfelder.Add(stA5);

			// DateTime.Parse without a provider reads the date in the device's current culture.
			r.Auftragsdatum = DateTime.Parse((string)Kundendaten["Datum"]);
			// Replaces the whole survey office object with a new one that carries only its name.
			r.Vermessungstelle = new DORRENIX_Programmparameter_Vermessungsstelle { Bezeichnung = (string)Kundendaten["Vermessungsstelle"] };

			r.AuftragInfo1.FeldBeschriftung.Bezeichnung = (string)Kundendaten["AufInfo1Beschriftung"];
			r.AuftragInfo2.FeldBeschriftung.Bezeichnung = (string)Kundendaten["AufInfo2Beschriftung"];

			r.AuftragInfo1.Wert = (string)Kundendaten["AufInfo1"];
			r.AuftragInfo2.Wert = (string)Kundendaten["AufInfo2"];

			// The coordinate is set only when exactly two comma-separated parts exist.
			string[] xY = ((string)Kundendaten["KoordinateDezimal"]).Split(',');

			if (xY != null && xY.Length == 2)
			{
				// Parsed with the invariant culture, so the parts need point decimals: "7.1,51.2"
				// gives X 7.1 and Y 51.2. The parts are stored as ETRS values.
				r.Koordinate = new Koordinate(Koordinate.KoordSystem.ETRS,
																double.Parse(xY[0], CultureInfo.InvariantCulture),
																double.Parse(xY[1], CultureInfo.InvariantCulture));
			}

			return r;
		}
	}
}
