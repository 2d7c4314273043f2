/*
 * Postal address part of an address record, rendered in three forms. These are a two-line letter
 * block with an optional country line, a single comma-separated line, and a space-separated line
 * used for the map search.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using System;
using System.Text;
using System.Xml.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Adresse
{
	[System.Serializable]
	[System.Runtime.Serialization.DataContract]
	public class DORRENIX_Adresse_Anschrift
	{
		[System.Runtime.Serialization.DataMember]
		public string Straße { get; set; } = "";
		[System.Runtime.Serialization.DataMember]
		public string Hausnummer { get; set; } = "";
		[System.Runtime.Serialization.DataMember]
		public string HausnummerZusatz { get; set; } = "";
		[System.Runtime.Serialization.DataMember]
		public string Land { get; set; } = "";
		[System.Runtime.Serialization.DataMember]
		public string PLZ { get; set; } = "";
		[System.Runtime.Serialization.DataMember]
		public string Ort { get; set; } = "";

		/// <summary>
		/// Hausnummer and its suffix are joined without a space, so '12' and 'a' give '12a'. Land
		/// is added on a third line unless it starts with '.', 'Deutschland' or 'DEU'. An empty
		/// Land adds an empty third line.
		/// </summary>
		public string GetFormatierteAnschrift()
		{
			var result = this.Straße.Trim() + " " + this.Hausnummer + this.HausnummerZusatz.Trim()
				+ Environment.NewLine
				+ this.PLZ.Trim() + " " + this.Ort.Trim();

			if (Land != null)
			{
				if (!Land.StartsWith(".") && !Land.StartsWith("Deutschland") && !Land.StartsWith("DEU"))
					result += Environment.NewLine + Land;
			}
			return result;
		}

		public string GetFormatierteAnschrift2()
		{
			return this.Straße.Trim() + " " + this.Hausnummer + this.HausnummerZusatz.Trim() + ", " + this.PLZ.Trim() + " " + this.Ort.Trim();
		}
		/// <summary>
		/// Blank parts are skipped, a trailing space is left at the end, and Land is not included.
		/// </summary>
		public string getAnrschriftAlsOneLine()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			if (!string.IsNullOrWhiteSpace(this.Straße))
			{
				builder.Append(this.Straße + " ");
			}
			if (!string.IsNullOrWhiteSpace(this.Hausnummer))
			{
				builder.Append(this.Hausnummer + " ");
			}
			if (!string.IsNullOrWhiteSpace(this.HausnummerZusatz))
			{
				builder.Append(this.HausnummerZusatz + " ");
			}
			if (!string.IsNullOrWhiteSpace(this.PLZ))
			{
				builder.Append(this.PLZ + " ");
			}
			if (!string.IsNullOrWhiteSpace(this.Ort))
			{
				builder.Append(this.Ort + " ");
			}

			return builder.ToString();
		}
	}
}
