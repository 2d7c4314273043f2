/*
 * Web address of an address record, with an optional description. Aufrufen opens it through
 * Process.Start.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using System;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Adresse
{
	[System.Serializable]
	[System.Runtime.Serialization.DataContract]
	public class  DORRENIX_Adresse_Homepage  
	{
		[System.Runtime.Serialization.DataMember]
		public string Adresse { get; set; } = "";
		[System.Runtime.Serialization.DataMember]
		public string Beschreibung { get; set; } = "";

		public DORRENIX_Adresse_Homepage() { }
		public DORRENIX_Adresse_Homepage(string Adresse) { this.Adresse = Adresse; }
		public DORRENIX_Adresse_Homepage(string Adresse, string Beschreibung) { this.Adresse = Adresse; this.Beschreibung = Beschreibung; }
		public void Aufrufen()
		{
			var adr = this.Adresse;
			if (!adr.StartsWith("http://") && !adr.StartsWith("https://"))
			{
				adr = "http://" + adr;
			}
			System.Diagnostics.Process.Start(adr);
		}

	}
}
