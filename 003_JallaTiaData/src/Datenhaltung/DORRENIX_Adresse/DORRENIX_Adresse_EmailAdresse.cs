/*
 * E-mail entry of an address: the address with an optional description. GetEinzeiligeSchreibweise
 * shows it in one line as 'Beschreibung: address', and Mailto opens the default mail handler
 * through a mailto URI.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using System;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Adresse
{
	[System.Serializable]
	[System.Runtime.Serialization.DataContract]
	public class DORRENIX_Adresse_EmailAdresse
	{
		[System.Runtime.Serialization.DataMember]
		public string EMailAdresse { get; set; } = "";
		[System.Runtime.Serialization.DataMember]
		public string Beschreibung { get; set; } = "";
		public DORRENIX_Adresse_EmailAdresse()
		{
		}

		public string GetEinzeiligeSchreibweise()
		{
			string r = string.Empty;
			if (!string.IsNullOrWhiteSpace(this.Beschreibung))
			{
				r = this.Beschreibung + ": ";
			}
			r += this.EMailAdresse;
			return r;
		}
		public DORRENIX_Adresse_EmailAdresse(string EmailAdresse, string Beschreibung)
		{
			this.EMailAdresse = EmailAdresse;
			this.Beschreibung = Beschreibung;
		}

		public void Mailto()
		{
			// Nothing is started for an empty address.
			if (this.EMailAdresse.Length > 0)
			{
				System.Diagnostics.Process.Start("mailto:" + this.EMailAdresse);
			}
		}
	}
}
