/*
 * Holds one address record and renders it as text in several layouts. AdressArt decides which data
 * is read: natürlichePerson1 for one person, both persons for two, and JuristischePerson for a
 * legal person, with ZusätzlicherAnsprechPartner added as a contact line or list entry in several
 * layouts. getAdressKopfAlsString builds the multi-line head through getAp and Herr_Zu_Herrn, and
 * getKompletteAdresseAlsString appends the postal block from Anschrift. AlsText, which ToString
 * returns, and the two DORRENIX_Listen_Bezeichnung methods give one-line forms for lists. The
 * contact lists feed getKommunikationsMittelAlsString.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using System;
using System.Collections.Generic;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Adresse
{
	[System.Serializable]
	[System.Runtime.Serialization.DataContract]
	public class DORRENIX_Adresse
	{
		/// <summary>
		/// AnsprechpartnerInstitution shares the juristischePerson branch only in AlsText. In
		/// getAdressKopfAlsString and in both list methods it matches no case, so the person or
		/// company part stays empty there.
		/// </summary>
		public enum eAdressArt
		{
			einPersonenAdresse = 0,
			zweiPersonenAdresse = 1,
			juristischePerson = 2,
			AnsprechpartnerInstitution = 3
		}

		[System.Serializable]
		[System.Runtime.Serialization.DataContract]
		public class DORRENIX_Adresse_natürlichePerson
		{
			[System.Runtime.Serialization.DataMember]
			public string Anrede { get; set; } = "";
			[System.Runtime.Serialization.DataMember]
			public string Beruf { get; set; } = "";
			[System.Runtime.Serialization.DataMember]
			public string AkademischerTitel { get; set; } = "";
			[System.Runtime.Serialization.DataMember]
			public string Adelstitel { get; set; } = "";
			[System.Runtime.Serialization.DataMember]
			public string Namenszusatz { get; set; } = "";
			[System.Runtime.Serialization.DataMember]
			public string Nachname { get; set; } = "";
			[System.Runtime.Serialization.DataMember]
			public string Vorname { get; set; } = "";
			/// <summary>
			/// Builds the surname part: the optional short title from AkadTitelWennDrOderProf, then
			/// Adelstitel and Namenszusatz each followed by '_', then Nachname, with every '_'
			/// turned into a space. Example: AkademischerTitel 'Prof. Dr.-Ing.', Adelstitel 'von'
			/// and Nachname 'B' build 'Prof. Dr. von_B', which is returned as 'Prof. Dr. von B'.
			/// </summary>
			private string getNachnameFürDruck(ref DORRENIX_Adresse.DORRENIX_Adresse_natürlichePerson ap, bool mitAkadTitel)
			{
				var str = "";
				if (mitAkadTitel)
				{
					if (ap.AkadTitelWennDrOderProf != null)
					{
						if (ap.AkadTitelWennDrOderProf.Length > 0)
							str += ap.AkadTitelWennDrOderProf + " ";
					}
				}
				if (ap.Adelstitel != null)
				{
					if (ap.Adelstitel.Length > 0)
						str = str + ap.Adelstitel + "_";
					if (ap.Namenszusatz != null)
					{
						if (ap.Namenszusatz.Length > 0)
							str = str + ap.Namenszusatz + "_";
					}
				}
				str += ap.Nachname;
				return str.Replace("_", " ");
			}

			/// <summary>
			/// Surname-first form with the short title. AkademischerTitel 'Dr. med.', Nachname 'B'
			/// and Vorname 'A' give 'Dr. B, A'. When Vorname is blank, the comma part is left out.
			/// </summary>
			public string EinzeiligeSchreibweise
			{
				get
				{
					var ap = this;
					var str = getNachnameFürDruck(ref ap, true);
					// Vorname can be null after deserialization sets it so; it then counts as blank.
					if ((this.Vorname?.Trim() ?? "") != string.Empty)
					{
						str = str + ", " + this.Vorname;
					}
					return str;
				}
			}

			/// <summary>
			/// First-name-first form. The surname part is built without the short title, Vorname is
			/// put in front of it, and the full AkademischerTitel goes in front of that. Example:
			/// 'Dr. med.', 'A', 'von' and 'B' give 'Dr. med. A von B'.
			/// </summary>
			public string EinzeiligeSchreibweise2
			{
				get
				{
					var ap = this;
					var str = getNachnameFürDruck(ref ap, false);
					if ((this.Vorname?.Trim() ?? "") != string.Empty)
					{
						str = this.Vorname + " " + str;
					}
					if (!string.IsNullOrWhiteSpace(this.AkademischerTitel))
					{
						str = this.AkademischerTitel + " " + str;
					}
					return str;
				}
			}

			/// <summary>
			/// Reduces AkademischerTitel to 'Prof. Dr.', 'Prof.' or 'Dr.' by a case-insensitive
			/// substring search, or returns empty. The longest pattern is tested first, so 'Prof.
			/// Dr.-Ing.' yields 'Prof. Dr.' rather than 'Prof.', and 'Dipl.-Ing.' yields empty.
			/// </summary>
			public string AkadTitelWennDrOderProf
			{
				get
				{
					if (this.AkademischerTitel.ToLower().IndexOf("Prof. Dr.".ToLower()) >= 0)
						return "Prof. Dr.";
					if (this.AkademischerTitel.ToLower().IndexOf("Prof.".ToLower()) >= 0)
						return "Prof.";
					if (this.AkademischerTitel.ToLower().IndexOf("Dr.".ToLower()) >= 0)
						return "Dr.";
					return string.Empty;
				}
			}
		}
		[System.Serializable]
		[System.Runtime.Serialization.DataContract]
		public class DORRENIX_Adresse_JuristischePerson
		{
			[System.Runtime.Serialization.DataMember]
			public string Anrede { get; set; } = "";
			[System.Runtime.Serialization.DataMember]
			public string Bezeichnung1 { get; set; } = "";
			[System.Runtime.Serialization.DataMember]
			public string Bezeichnung2 { get; set; } = "";
			[System.Runtime.Serialization.DataMember]
			public string Bezeichnung3 { get; set; } = "";

			/// <summary>
			/// Label for this entry. It is Bezeichnung3 if filled, otherwise Bezeichnung2 when that
			/// begins with 'Herr' or 'Frau' (case-sensitive), otherwise the fixed text '[Stamm]'.
			/// </summary>
			public string GetBezeichnung3BeiGruppierung()
			{
				if (string.IsNullOrWhiteSpace(Bezeichnung3))
				{
					if (Bezeichnung2.StartsWith("Herr") || Bezeichnung2.StartsWith("Frau"))
						return Bezeichnung2;
					else
						return "[Stamm]";
				}
				else
				{
					return Bezeichnung3;
				}
			}


			/// <summary>
			/// Returns the first of Bezeichnung2 and Bezeichnung3 that begins with 'Herr' or
			/// 'Frau', or empty. Both list methods use a non-empty result to decide which column
			/// shows the person and which shows the company.
			/// </summary>
			public string GetNatürlichePerson()
			{
				if ((Bezeichnung2.StartsWith("Herr") || Bezeichnung2.StartsWith("Frau")))
				{
					return Bezeichnung2;
				}
				else if ((Bezeichnung3.StartsWith("Herr") || Bezeichnung3.StartsWith("Frau")))
				{
					return Bezeichnung3;
				}
				else
				{
					return string.Empty;
				}

			}
		}
		/// <summary>
		/// The head is trimmed before joining, which drops the line break the two-person head
		/// starts with and the one after its last line. The outer Trim covers an empty head or an
		/// empty address block.
		/// </summary>
		public string getKompletteAdresseAlsString
		{
			get
			{
				return (getAdressKopfAlsString.Trim() + Environment.NewLine + Anschrift.GetFormatierteAnschrift()).Trim();
			}
		}
		/// <summary>
		/// Builds the letter-style head with one name or designation per line. Every '_' in the
		/// result becomes a space at the end, including underscores typed into the stored fields.
		/// </summary>
		public string getAdressKopfAlsString
		{
			get
			{
				string r = string.Empty;
				switch (this.AdressArt)
				{
					case eAdressArt.zweiPersonenAdresse:
						//bestimme natürlichepersonNummer1 die in der Anschrift mit der Frau zuerst geht
						JallaTia.Data.Datenhaltung.DORRENIX_Adresse.DORRENIX_Adresse.DORRENIX_Adresse_natürlichePerson np1;
						JallaTia.Data.Datenhaltung.DORRENIX_Adresse.DORRENIX_Adresse.DORRENIX_Adresse_natürlichePerson np2;
						// The person whose Anrede contains 'frau', in any case, is printed first.
						// If neither Anrede does, the stored order is kept.
						if (this.natürlichePerson1.Anrede.ToLower().IndexOf("frau") >= 0)
						{
							np1 = this.natürlichePerson1;
							np2 = this.natürlichePerson2;
						}
						else if (this.natürlichePerson2.Anrede.ToLower().IndexOf("frau") >= 0)
						{
							np1 = this.natürlichePerson2;
							np2 = this.natürlichePerson1;
						}
						else
						{
							np1 = this.natürlichePerson1;
							np2 = this.natürlichePerson2;
						}

						// The two-person head starts with a line break, which
						// getKompletteAdresseAlsString trims away.
						r = Environment.NewLine;

						// Each person gets one line, with Beruf right after Anrede. Anrede 'Frau',
						// title 'Dr. med.', Vorname 'A' and Nachname 'B' give 'Frau Dr._med._A B',
						// which prints as 'Frau Dr. med. A B'.
						r = r + this.getAp(ref np1, false, true);
						r = r + this.getAp(ref np2, false, true);
						break;
					case eAdressArt.einPersonenAdresse:
						JallaTia.Data.Datenhaltung.DORRENIX_Adresse.DORRENIX_Adresse.DORRENIX_Adresse_natürlichePerson np = this.natürlichePerson1;
						// The single person gets Anrede on a line of its own, the name on the next
						// line, and Beruf, if any, on a third.
						r = this.getAp(ref np, true, false);
						break;
					case eAdressArt.juristischePerson:
						// Prints Anrede, if any, then a line break, then each non-blank
						// Bezeichnung on its own line. A leading 'Herr ' in a Bezeichnung is
						// turned into 'Herrn '.
						if (!string.IsNullOrWhiteSpace(JuristischePerson.Anrede))
						{
							r = this.JuristischePerson.Anrede;
							r = r + " ";
						}

						r = r + Environment.NewLine;

						if (!string.IsNullOrWhiteSpace(JuristischePerson.Bezeichnung1))
							r = r + Herr_Zu_Herrn(JuristischePerson.Bezeichnung1) + Environment.NewLine;
						if (!string.IsNullOrWhiteSpace(JuristischePerson.Bezeichnung2))
							r = r + Herr_Zu_Herrn(JuristischePerson.Bezeichnung2) + Environment.NewLine;
						if (!string.IsNullOrWhiteSpace(JuristischePerson.Bezeichnung3))
							r = r + Herr_Zu_Herrn(JuristischePerson.Bezeichnung3) + Environment.NewLine;
						break;
				}

				// The contact line always starts on a new line. The Replace here is case-sensitive
				// and changes every 'Herr ' in the text, so 'Herr B' becomes 'z.Hd. Herrn B'.
				if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
				{
					if (!r.EndsWith(Environment.NewLine))
						r += Environment.NewLine;
					r = r + "z.Hd. " + this.ZusätzlicherAnsprechPartner.Replace("Herr ", "Herrn ") + Environment.NewLine;
				}

				return r.Replace("_", " ");
			}
		}
		/// <summary>
		/// Lists Telefon and Fax entries, then e-mail addresses, one per line. Entries of type
		/// Mobil and blank numbers or addresses are skipped, and the final Trim drops the last line
		/// break.
		/// </summary>
		public string getKommunikationsMittelAlsString
		{
			get
			{
				string r = string.Empty;
				foreach (var tk in this.Telekommunikation)
				{
					if (!string.IsNullOrWhiteSpace(tk.Nummer))
					{
						switch (tk.Art)
						{
							case DORRENIX_Adresse_TelekommunikationsMittel.eArt.Telefon:
								r = r + "Tel     : " + tk.Nummer + Environment.NewLine;
								break;
							case DORRENIX_Adresse_TelekommunikationsMittel.eArt.Fax:
								r = r + "Fax     : " + tk.Nummer + Environment.NewLine;
								break;
						}
					}
				}
				foreach (var item in this.EmailAdresse)
				{
					if (!string.IsNullOrWhiteSpace(item.EMailAdresse))
					{
						r = r + "E-Mail   : " + item.EMailAdresse + Environment.NewLine;
					}
				}
				return r.Trim();
			}
		}
		/// <summary>
		/// Formats one person. Beruf=true puts a line break after Anrede and Beruf on its own last
		/// line. BerufNachAnrede=true puts Beruf right after Anrede instead. Spaces inside titles
		/// and name parts become '_' and the parts are joined with '_', so the caller's final
		/// Replace turns them into spaces. An empty Vorname leaves '_ ' in its place, which prints
		/// as two spaces.
		/// </summary>
		private string getAp(ref DORRENIX_Adresse.DORRENIX_Adresse_natürlichePerson Ap, bool Beruf, bool BerufNachAnrede)
		{
			// A null Beruf is written back as empty on the person object itself, so this
			// formatting call changes the stored data.
			if (Ap.Beruf == null)
				Ap.Beruf = "";
			string r = string.Empty;
			if (Ap.Anrede.Length > 0)
			{
				r = Ap.Anrede;
				r = r + " ";
				if (Beruf)
					r = r + Environment.NewLine;
			}
			if (BerufNachAnrede)
			{
				if (Ap.Beruf != null)
				{
					if (Ap.Beruf.Length > 0)
						r = r + Ap.Beruf + " ";
				}
			}
			if (Ap.AkademischerTitel != null)
			{
				if (Ap.AkademischerTitel.Length > 0)
					r = r + Ap.AkademischerTitel.Replace(" ", "_") + "_";
			}
			if (Ap.Vorname?.Length > 0)
			{
				r = r + Ap.Vorname + " ";
			}
			else
			{
				r += "_ ";
			}
			if (Ap.Adelstitel != null)
			{
				if (Ap.Adelstitel.Length > 0)
					r = r + Ap.Adelstitel.Replace(" ", "_") + "_";
			}
			if (Ap.Namenszusatz != null)
			{
				if (Ap.Namenszusatz.Length > 0)
					r = r + Ap.Namenszusatz.Replace(" ", "_") + "_";
			}
			r = r + Ap.Nachname + Environment.NewLine;

			if (Beruf)
			{
				if (Ap.Beruf != null)
				{
					if (!string.IsNullOrWhiteSpace(Ap.Beruf))
						r = r + Ap.Beruf + Environment.NewLine;
				}
			}

			return r;
		}
		/// <summary>
		/// The test is case-insensitive. 'herr X' becomes 'Herrn X', because Remove(0, 5) drops
		/// 'herr ' together with its space. Text that already starts with 'Herrn ', or has no such
		/// prefix, is returned unchanged.
		/// </summary>
		private string Herr_Zu_Herrn(string str)
		{
			if (str.ToLower().StartsWith("herr ") & !str.ToLower().StartsWith("herrn "))
			{
				str = "Herrn " + str.Remove(0, 5);
			}
			return str;
		}
		public override string ToString()
		{
			return this.AlsText;
		}
		/// <summary>
		/// First list column. For persons it shows ZusätzlicherAnsprechPartner when set, otherwise
		/// the person names. For a legal person it shows the Herr/Frau line from
		/// GetNatürlichePerson if there is one. Otherwise it shows the company name, joined from
		/// the Bezeichnung fields with ' - ' and skipping fields that contain 'Herr' or 'Frau'.
		/// Example: 'X GmbH', 'Abteilung Y' and 'Frau B' give 'Frau B' here and 'X GmbH - Abteilung
		/// Y' in column 2.
		/// </summary>
		public string DORRENIX_Listen_Bezeichnung1()
		{
			switch (this.AdressArt)
			{
				case eAdressArt.zweiPersonenAdresse:
					if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
					{
						return this.ZusätzlicherAnsprechPartner.Replace("_", " ");
					}
					else
					{
						return this.natürlichePerson1.EinzeiligeSchreibweise + "; " + this.natürlichePerson2.EinzeiligeSchreibweise;
					}

				case eAdressArt.einPersonenAdresse:
					if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
					{
						return this.ZusätzlicherAnsprechPartner.Replace("_", " ");
					}
					else
					{
						return this.natürlichePerson1.EinzeiligeSchreibweise;
					}

				case eAdressArt.juristischePerson:
					string persNatr = this.JuristischePerson.GetNatürlichePerson();
					if (!string.IsNullOrWhiteSpace(persNatr))
					{
						return persNatr;
					}
					else
					{
						string fullNm = this.JuristischePerson.Bezeichnung1;
						if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Bezeichnung2))
						{
							if (!this.JuristischePerson.Bezeichnung2.Contains("Herr") && !this.JuristischePerson.Bezeichnung2.Contains("Frau"))
								fullNm = fullNm + " - " + this.JuristischePerson.Bezeichnung2;
						}
						if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Bezeichnung3))
						{
							if (!this.JuristischePerson.Bezeichnung3.Contains("Herr") && !this.JuristischePerson.Bezeichnung3.Contains("Frau"))
								fullNm = fullNm + " - " + this.JuristischePerson.Bezeichnung3;
						}
						return fullNm;
					}
			}

			return string.Empty;
		}
		/// <summary>
		/// Second list column, the counterpart of DORRENIX_Listen_Bezeichnung1. It shows what that
		/// column left out: the person names when a contact is set, or the company name when a
		/// Herr/Frau line was found. In all other cases it is empty.
		/// </summary>
		public string DORRENIX_Listen_Bezeichnung2()
		{
			switch (this.AdressArt)
			{
				case eAdressArt.einPersonenAdresse:
					if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
					{
						return this.natürlichePerson1.EinzeiligeSchreibweise.Replace("_", " ");
					}

					return string.Empty;

				case eAdressArt.zweiPersonenAdresse:
					if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
					{
						return this.natürlichePerson1.EinzeiligeSchreibweise.Replace("_", " ") + "; " + this.natürlichePerson2.EinzeiligeSchreibweise.Replace("_", " ");
					}
					return string.Empty;

				case eAdressArt.juristischePerson:
					if (!string.IsNullOrWhiteSpace(this.JuristischePerson.GetNatürlichePerson()))
					{
						string fullNm = this.JuristischePerson.Bezeichnung1;
						if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Bezeichnung2))
						{
							if (!this.JuristischePerson.Bezeichnung2.Contains("Herr") && !this.JuristischePerson.Bezeichnung2.Contains("Frau"))
								fullNm = fullNm + " - " + this.JuristischePerson.Bezeichnung2;
						}
						if (!string.IsNullOrWhiteSpace(this.JuristischePerson.Bezeichnung3))
						{
							if (!this.JuristischePerson.Bezeichnung3.Contains("Herr") && !this.JuristischePerson.Bezeichnung3.Contains("Frau"))
								fullNm = fullNm + " - " + this.JuristischePerson.Bezeichnung3;
						}
						return fullNm;
					}
					else
					{
						return string.Empty;
					}
			}

			return string.Empty;
		}

		/// <summary>
		/// One comma-separated line: the person names or the non-blank Bezeichnung fields, then
		/// ZusätzlicherAnsprechPartner. Example: 'X GmbH, Abteilung Y, Frau B'. Underscores are not
		/// replaced here.
		/// </summary>
		public string AlsText
		{
			get
			{
				var result = string.Empty;
				switch (this.AdressArt)
				{
					case eAdressArt.zweiPersonenAdresse:
						result = this.natürlichePerson1.EinzeiligeSchreibweise + "; " + this.natürlichePerson2.EinzeiligeSchreibweise;
						break;
					case eAdressArt.einPersonenAdresse:
						result = this.natürlichePerson1.EinzeiligeSchreibweise;
						break;
					case eAdressArt.juristischePerson:
					case eAdressArt.AnsprechpartnerInstitution:
						result = this.JuristischePerson.Bezeichnung1;
						if (JuristischePerson.Bezeichnung2.Trim() != string.Empty)
						{
							result += ", " + JuristischePerson.Bezeichnung2;
						}
						if (JuristischePerson.Bezeichnung3.Trim() != string.Empty)
						{
							result += ", " + JuristischePerson.Bezeichnung3;
						}
						break;
				}
				if (!string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
				{
					result = result + ", " + this.ZusätzlicherAnsprechPartner;
				}

				return result;
			}
		}
		/// <summary>
		/// Returns the short title plus Vorname, always ending in a space. A null Vorname leaves
		/// just the title and the space.
		/// </summary>
		public string getVornameFürDruck(ref JallaTia.Data.Datenhaltung.DORRENIX_Adresse.DORRENIX_Adresse.DORRENIX_Adresse_natürlichePerson ap, bool mitAkadTitel)
		{
			var str = string.Empty;
			if (mitAkadTitel && ap.AkadTitelWennDrOderProf != null && ap.AkadTitelWennDrOderProf.Length > 0)
				str = str + ap.AkadTitelWennDrOderProf + " ";
			str = str + ap.Vorname + " ";
			return str;
		}

		/// <summary>
		/// This has no initializer and may be null. Every use in this class checks it with
		/// IsNullOrWhiteSpace first.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string ZusätzlicherAnsprechPartner { get; set; }
		[System.Runtime.Serialization.DataMember]
		public string Notizen { get; set; }
		[System.Runtime.Serialization.DataMember]
		public bool IstGruppiert { get; set; }

		/// <summary>
		/// Hands Process.Start a Google Maps search URL built from the one-line address. The
		/// address is escaped with Uri.EscapeDataString and does not include Land.
		/// </summary>
		public void InGoogleZeigen()
		{
			System.Diagnostics.Process.Start("https://maps.google.com/maps?q=" + Uri.EscapeDataString(this.Anschrift.getAnrschriftAlsOneLine()));
		}


		/// <summary>
		/// Legal persons delegate to JuristischePerson. Every other kind returns
		/// ZusätzlicherAnsprechPartner, or '[Stamm]' when none is set.
		/// </summary>
		public string GetBezeichnung3BeiGruppierung()
		{
			if (this.AdressArt == eAdressArt.juristischePerson)
			{
				return this.JuristischePerson.GetBezeichnung3BeiGruppierung();
			}
			else
			{
				if (string.IsNullOrWhiteSpace(this.ZusätzlicherAnsprechPartner))
				{
					return "[Stamm]";
				}
				else
				{
					return this.ZusätzlicherAnsprechPartner;
				}
			}
		}

		[System.Runtime.Serialization.DataMember]
		public int AdressId { get; set; }
		[System.Runtime.Serialization.DataMember]
		public eAdressArt AdressArt { get; set; }
		[System.Runtime.Serialization.DataMember]
		public string Funktion { get; set; }
		/// <summary>
		/// The nested parts and lists start as empty instances, so the rendering members of a new
		/// address can read them without null checks.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public DORRENIX_Adresse.DORRENIX_Adresse_JuristischePerson JuristischePerson { get; set; } = new DORRENIX_Adresse.DORRENIX_Adresse_JuristischePerson();
		[System.Runtime.Serialization.DataMember]
		public DORRENIX_Adresse.DORRENIX_Adresse_natürlichePerson natürlichePerson1 { get; set; } = new DORRENIX_Adresse.DORRENIX_Adresse_natürlichePerson();
		[System.Runtime.Serialization.DataMember]
		public DORRENIX_Adresse.DORRENIX_Adresse_natürlichePerson natürlichePerson2 { get; set; } = new DORRENIX_Adresse.DORRENIX_Adresse_natürlichePerson();
		[System.Runtime.Serialization.DataMember]
		public DORRENIX_Adresse_Anschrift Anschrift { get; set; } = new DORRENIX_Adresse_Anschrift();
		[System.Runtime.Serialization.DataMember]
		public List<DORRENIX_Adresse_TelekommunikationsMittel> Telekommunikation { get; set; } = new List<DORRENIX_Adresse_TelekommunikationsMittel>();
		[System.Runtime.Serialization.DataMember]
		public List<DORRENIX_Adresse_EmailAdresse> EmailAdresse { get; set; } = new List<DORRENIX_Adresse_EmailAdresse>();
		[System.Runtime.Serialization.DataMember]
		public List<DORRENIX_Adresse_Homepage> Homepages { get; set; } = new List<DORRENIX_Adresse_Homepage>();
	}
}
