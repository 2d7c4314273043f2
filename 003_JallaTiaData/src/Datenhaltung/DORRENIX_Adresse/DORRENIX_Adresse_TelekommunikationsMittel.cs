/*
 * Phone, mobile or fax entry of an address, made of a type, a number and an optional description.
 * It offers a one-line form and a test for mobile numbers by prefix.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using System;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Adresse
{
	[System.Serializable]
	[System.Runtime.Serialization.DataContract]
	public class DORRENIX_Adresse_TelekommunikationsMittel
	{
		public enum eArt
		{
			Telefon = 0,
			Mobil = 1,
			Fax = 2
		}

		public DORRENIX_Adresse_TelekommunikationsMittel() { }

		/// <summary>
		/// A blank or null number or description is stored as an empty string. The parameterless
		/// constructor leaves both as null.
		/// </summary>
		public DORRENIX_Adresse_TelekommunikationsMittel(eArt Art, string Nummer, string Beschreibung)
		{
			this.Art = Art;
			if (!string.IsNullOrWhiteSpace(Nummer))
			{
				this.Nummer = Nummer;
			}
			else
			{
				this.Nummer = "";
			}
			if (!string.IsNullOrWhiteSpace(Beschreibung))
			{
				this.Beschreibung = Beschreibung;
			}
			else
			{
				this.Beschreibung = "";
			}
		}
		[System.Runtime.Serialization.DataMember]
		public eArt Art { get; set; }
		[System.Runtime.Serialization.DataMember]
		public string Nummer { get; set; }
		[System.Runtime.Serialization.DataMember]
		public string Beschreibung { get; set; }

		public string GetEinzeiligeSchreibweise()
		{
			string r = string.Empty;
			if (!string.IsNullOrWhiteSpace(this.Beschreibung))
			{
				r = this.Beschreibung + ": ";
			}
			r += this.Nummer;
			return r;
		}
		/// <summary>
		/// Returns the trimmed result of ZiffernFilter as a string, or DBNull.Value when that
		/// result is empty.
		/// </summary>
		private object getAmtNurNummer()
		{
			var str = IXRITRA.Funktionen.Funktionen.ZiffernFilter(this.Nummer.Trim(), false).Trim();
			if (str.Length > 0)
				return str;
			else
				return DBNull.Value;
		}
		/// <summary>
		/// This is a prefix test only. Numbers starting with '01', '00491', '+491', '+49-1' or
		/// '0049-1' count as mobile, while spaced forms such as '+49 1' do not.
		/// </summary>
		public bool istHandyNummer()
		{
			if ((this.Nummer.StartsWith("01") | this.Nummer.StartsWith("00491") | this.Nummer.StartsWith("+491") | this.Nummer.StartsWith("+49-1") | this.Nummer.StartsWith("0049-1")))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		public void Anrufen()
		{
		}
	}
}
